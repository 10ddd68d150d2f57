/*
 * Draws a link as a WPF Path whose geometry holds a single PathFigure. initVisual builds the shape
 * and attaches the figure, setStart moves the figure's start point, and callers add the route
 * through getPathFigure.
 */
using System;
using NodeLinkChart.Layout;
using NodeLinkChart.Model;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows;

namespace NodeLinkChart.Visual
{
    public class BasePathLinkVisual : BareLinkVisual
    {
        private Path _lineVisual;
        private PathFigure _figure;

        public BasePathLinkVisual(NodeLinkChart.Model.INodeLinkElement element, string parentNodeKey, ISimpleNodeVisual source, ISimpleNodeVisual target)
            : base(element, parentNodeKey, source, target)
        {
        }


        protected override Shape initVisual()
        {
            _lineVisual = new Path();
            _lineVisual.Data = new PathGeometry();
            ((PathGeometry)_lineVisual.Data).Figures = new PathFigureCollection();
            // An existing figure is reused, but its segments are replaced below, so each call
            // starts from an empty route.
            if (_figure == null)
            {
                _figure = new PathFigure();
            }
            ((PathGeometry)_lineVisual.Data).Figures.Add(_figure);
            _figure.Segments = new PathSegmentCollection();
            _lineVisual.Stroke = new SolidColorBrush(Colors.White);
            _lineVisual.StrokeThickness = 1.0;
            _lineVisual.StrokeLineJoin = PenLineJoin.Round;
            return _lineVisual;
        }

        public override bool setStart(double x, double y)
        {
            // NaN coordinates leave the start point unchanged and report false; setStart needs
            // initVisual to have created the figure first.
            if (Double.IsNaN(x) || Double.IsNaN(y))
                return false;
            _figure.StartPoint = new Point(x, y);
            return true;
        }

        /// <summary>
        /// The end point is not stored; this override always reports false.
        /// </summary>
        public override bool setEnd(double x, double y)
        {
            return false;
        }

        /// <summary>
        /// Returns null until initVisual has run, since the figure is created there.
        /// </summary>
        public PathFigure getPathFigure()
        {
            return _figure;
        }

        public override void cleanUp()
        {
            base.cleanUp();
        }

        

    }
}
