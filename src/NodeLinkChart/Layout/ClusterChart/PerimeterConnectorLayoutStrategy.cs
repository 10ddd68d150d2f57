using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System;
using Common.configuration;
using NodeLinkChart.Visual;
using System.Windows.Media.Animation;
using NodeLinkChart.Visual.ClusterChart;
using NodeLinkChart.configuration;
using CommonWPF.Visuals;
using NodeLinkChart.Model;
using Common.models;
using NodeLinkChart.configuration.ClusterChart;
using NodeLinkChart.Layout.ClusterChart;

namespace NodeLinkChart.Layout.ClusterChart {
    /// <summary>
    /// Routes a connector out of the source along the origin-to-sourcePoint direction, then turns
    /// to reach the target, rounding each corner.
    /// </summary>
    public static class PerimeterConnectorLayoutStrategy {
        public static void layoutConnector(BasePathLinkVisual connector, FrameworkElement connectorParent,
                                                FrameworkElement sourceVis, Point sourcePoint,
                                                FrameworkElement targetVis, Point targetPoint,
                                                Point originPoint, double width, double height) {
            PathFigure path = connector.getPathFigure();
            path.Segments.Clear();

            // All points are translated into the connector parent's coordinates so the path
            // segments share one space.
            Point sourceOrigin = sourceVis.TranslatePoint(originPoint, connectorParent);
            Point sourcePointTrans = sourceVis.TranslatePoint(sourcePoint, connectorParent);

            Point targetPointTrans = targetVis.TranslatePoint(targetPoint, connectorParent);

            path.StartPoint = sourceOrigin;

            Point directionPt = new Point(sourcePointTrans.X - sourceOrigin.X,
                                            sourcePointTrans.Y - sourceOrigin.Y);

            LineSegment linePath;
            double x = 0, m = 0, por = 0;
            Point linePt;
            bool goodToDown = false, needVerticalMeet = false, alreadyHorizontal = false;
            // A near-zero X direction cannot be projected to the target's X, so the line must meet
            // the target vertically.
            if (Math.Abs(directionPt.X) < 0.0001) {
                needVerticalMeet = true;
            }
            else {
                x = targetPointTrans.X;
                // Parameter along the direction vector at the target's X; e.g. origin X 10,
                // direction X 20, target X 50 gives m = 2.
                m = (x - sourceOrigin.X) / directionPt.X; //percentage of the way this is along the vector
                por = sourceOrigin.Y + m * directionPt.Y;
            }
            if (Math.Abs(directionPt.Y) < 0.0001)
                alreadyHorizontal = true;
            // If the projected Y lies above the target or below the bottom margin (height - 10),
            // clamp it: going up stops at the target's Y, going down stops at the bottom margin
            // and adds a horizontal run there.
            if (needVerticalMeet || por < targetPointTrans.Y || por > (height - 10)) {
                if (!alreadyHorizontal) {
                    if (directionPt.Y < 0)
                        por = targetPointTrans.Y;
                    else {
                        por = height - 10;
                        goodToDown = true;
                    }
                    m = (por - sourceOrigin.Y) / directionPt.Y;
                    x = sourceOrigin.X + m * directionPt.X;
                }
                else if (needVerticalMeet) {
                    x = targetPointTrans.X;
                    por = targetPointTrans.Y;
                }
            }
            linePt = new Point(x, por);
            linePath = new LineSegment();
            linePath.Point = linePt;
            path.Segments.Add(linePath);

            // Two corners: down to the margin line, across to below the target, then up to it.
            if (goodToDown) {
                Point linePt2 = new Point(targetPointTrans.X, height - 10);
                ConnectLinePoints(path, sourceOrigin, linePt, linePt2, 30, false);
                ConnectLinePoints(path, linePt, linePt2, targetPointTrans, 30, false);
            }
            else {
                ConnectLinePoints(path, sourceOrigin, linePt, targetPointTrans, 30, false);
            }
        }

        /// <summary>
        /// Replaces the sharp corner at p2 with a quadratic curve. The last segment in the figure
        /// must be a LineSegment ending at p2, since its end is moved back to roundedP1.
        /// </summary>
        private static void ConnectLinePoints(PathFigure pathFigure, Point p1, Point p2, Point p3,
                                                double roundness, bool usePercentage) {
            Point roundedP1, roundedP2;

            // connect the (p1,p2) and (p2,p3) lines curving them at the point p2
            // this means that we go from p1 to p2 drawing a line and then we draw a curve
            // from p2 to p3 with p2 being the control point for the curve

            if (usePercentage) {
                roundedP1 = GetPointAtDistancePercent(p1, p2, roundness, false);
                roundedP2 = GetPointAtDistancePercent(p2, p3, roundness, true);
            }
            else {
                roundedP1 = GetPointAtDistance(p1, p2, roundness, false);
                roundedP2 = GetPointAtDistance(p2, p3, roundness, true);
            }

            int idx = pathFigure.Segments.Count - 1;

            //set the end of p1 line to be rounded
            ((LineSegment)pathFigure.Segments[idx]).Point = roundedP1;

            // this is the quadratic curve that goes between the two rounded ends of
            //      the lines that will pass through p2 and will give us a nice rounded
            // edge or connection
            var curve = new System.Windows.Media.QuadraticBezierSegment() {
                Point1 = p2,
                Point2 = roundedP2
            };
            pathFigure.Segments.Add(curve);
            // this line, goes from the end of the curve to the end point
            var lastLine = new System.Windows.Media.LineSegment() { Point = p3 };
            pathFigure.Segments.Add(lastLine);
        }

        /// <summary>
        /// Point at a fixed distance from p1 (firstPoint) or from p2 otherwise. If the segment is
        /// shorter than distance, dist is clamped so the point never passes the far end; with 30 on
        /// a 20-long segment firstPoint lands at p2 and the other at p1. Coincident points divide
        /// by zero.
        /// </summary>
        private static Point GetPointAtDistance(Point p1, Point p2, double distance, bool firstPoint) {
            // this function returns a point that is located at a given distance between the two 
            // passed in points

            // get the distance between two points
            double dist = Math.Sqrt(Math.Pow((p2.X - p1.X), 2) + Math.Pow((p2.Y - p1.Y), 2));

            if (distance > dist)
                dist = distance;

            // get the percentage 
            double percent = firstPoint ? distance / dist : (dist - distance) / dist;

            // get the point
            Point pointAtDist = new Point(p1.X + (percent * (p2.X - p1.X)), p1.Y + (percent * (p2.Y - p1.Y)));
            return pointAtDist;
        }

        private static Point GetPointAtDistancePercent(Point p1, Point p2, double distancePercent, 
                                                        bool firstPoint) {
            // roundness 30 gives 0.3 from p1, or 0.7 when firstPoint is false.
            double percent = firstPoint ? (distancePercent / 100.0) : ((100.0 - distancePercent) / 100.0);

            // get the point
            Point pointAtDist = new Point(p1.X + (percent * (p2.X - p1.X)), p1.Y + (percent * (p2.Y - p1.Y)));
            return pointAtDist;
        }
    }
}
