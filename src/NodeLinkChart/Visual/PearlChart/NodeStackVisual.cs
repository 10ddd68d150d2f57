/*
 * Draws three stacked, bracket-shaped strokes that point in one of four directions. A static set
 * of frozen geometries, one per direction, is built once and shared by every instance. Each
 * instance keeps three Paths that all use the current direction's geometry. Setting PointTo swaps
 * that geometry, shifts the paths 3 pixels apart along the pointing axis, orders them in z and
 * resizes the canvas; PointNowhere's null geometry hides them instead. Colors are gray levels per
 * path, optionally mapped through a ColorManager, with gradient fills aligned to the direction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using CommonWPF;

namespace NodeLinkChart.Visual.PearlChart
{
    internal class NodeStackVisual : Canvas
    {
        #region constants

        /// <summary>
        /// Pixel step between consecutive paths along the pointing direction.
        /// </summary>
        const double defaultOffset = 3;

        #endregion

        #region static initialization

        /// <summary>
        /// Indexed by the PointDirection value cast to int, so each direction used must map to 0
        /// through 4. The PointNowhere slot stays null.
        /// </summary>
        static PathGeometry[] edges;
        static double edgeWidth;
        static double edgeLength;

        static NodeStackVisual()
        {
            edgeWidth = 5;
            NodeStackVisual.edgeLength = 37;

            edges = new PathGeometry[5];

            //right
            double length = NodeStackVisual.edgeLength; //possible join partners don't go beyond the end of the whole figure
            // With length 37 and width 5, the straight middle part computed next is 37 - 5 - 5 =
            // 27 long.
            double width = edgeWidth;

            Size cornerSize = new Size(width, width);
            double edgeLength = length - width - width; //the whole figure size should be equal to "length"

            PathSegmentCollection segmentsCollection = new PathSegmentCollection();
            
            // Right geometry: from (0,0) an arc to (5,5), a line down to (5,32), then an arc to
            // (0,37). The result is a bracket 5 wide and 37 tall that bulges to the right.
            segmentsCollection.Add(
                    new ArcSegment(new Point(width, width), cornerSize, Math.PI / 2, false, SweepDirection.Clockwise, true));

            segmentsCollection.Add(
                    new LineSegment(new Point(width, edgeLength + width), true));

            segmentsCollection.Add(
                    new ArcSegment(new Point(0, length), cornerSize, Math.PI / 2, false, SweepDirection.Clockwise, true));

            // Frozen so the shared static geometry cannot be changed and can serve the paths of
            // every instance.
            segmentsCollection.Freeze();

            // The figure is left open, so the stroke draws only the bracket while the fill still
            // covers the enclosed area.
            PathFigure right = new PathFigure(new Point(0, 0), segmentsCollection, false);
            right.Freeze();

            PathFigureCollection pathFigures = new PathFigureCollection();
            pathFigures.Add(right);
            pathFigures.Freeze();

            edges[(int)PointDirection.PointRight] = new PathGeometry(pathFigures);
            edges[(int)PointDirection.PointRight].Freeze();

            //down
            segmentsCollection = new PathSegmentCollection();

            segmentsCollection.Add(
                    new ArcSegment(new Point(width, 0), cornerSize, Math.PI / 2, false, SweepDirection.Clockwise, true));
            segmentsCollection.Add(
                    new LineSegment(new Point(edgeLength + width, 0), true));
            segmentsCollection.Add(
                    new ArcSegment(new Point(length, width), cornerSize, Math.PI / 2, false, SweepDirection.Clockwise, true));

            segmentsCollection.Freeze();

            // Down geometry: from (0,5) an arc up to (5,0), a line to (32,0), then an arc to
            // (37,5). This is the same bracket laid 37 wide and 5 tall.
            right = new PathFigure(new Point(0, width), segmentsCollection, false);
            right.Freeze();

            pathFigures = new PathFigureCollection();
            pathFigures.Add(right);
            pathFigures.Freeze();

            edges[(int)PointDirection.PointDown] = new PathGeometry(pathFigures);
            edges[(int)PointDirection.PointDown].Freeze();

            //left
            segmentsCollection = new PathSegmentCollection();


            // Left geometry mirrors right, going from (5,37) through (0,32) and (0,5) to (5,0).
            segmentsCollection.Add(
                    new ArcSegment(new Point(0, edgeLength + width), cornerSize, Math.PI / 2, false, SweepDirection.Clockwise, true));
            segmentsCollection.Add(
                    new LineSegment(new Point(0, width), true));
            segmentsCollection.Add(
                    new ArcSegment(new Point(width, 0), cornerSize, Math.PI / 2, false, SweepDirection.Clockwise, true));

            segmentsCollection.Freeze();

            right = new PathFigure(new Point(width, length), segmentsCollection, false);
            right.Freeze();

            pathFigures = new PathFigureCollection();
            pathFigures.Add(right);
            pathFigures.Freeze();

            edges[(int)PointDirection.PointLeft] = new PathGeometry(pathFigures);
            edges[(int)PointDirection.PointLeft].Freeze();

            //up
            segmentsCollection = new PathSegmentCollection();

            // Up geometry mirrors down, going from (37,0) through (32,5) and (5,5) to (0,0).
            segmentsCollection.Add(
                    new ArcSegment(new Point(length - width, width), cornerSize, Math.PI / 2, false, SweepDirection.Clockwise, true));
            segmentsCollection.Add(
                    new LineSegment(new Point(width, width), true));
            segmentsCollection.Add(
                    new ArcSegment(new Point(0, 0), cornerSize, Math.PI / 2, false, SweepDirection.Clockwise, true));

            right = new PathFigure(new Point(length, 0), segmentsCollection, false);
            right.Freeze();

            pathFigures = new PathFigureCollection();
            pathFigures.Add(right);
            pathFigures.Freeze();


            edges[(int)PointDirection.PointUp] = new PathGeometry(pathFigures);
            edges[(int)PointDirection.PointUp].Freeze();

            //none
            edges[(int)PointDirection.PointNowhere] = null;
        }

        #endregion

        #region construction

        public NodeStackVisual()
        {
            // Three paths give three stacked brackets. The offsets, sizes and z-order below all
            // derive from this length.
            _paths = new Path[3]; //the number of stack icons

            // Must run before the loop, which adds the array's elements as children.
            createEdges();

            for (int i = 0; i < _paths.Length; i++)
            {
                Children.Add(_paths[i]);
            }
        }

        #endregion

        #region creation of paths

        /// <summary>
        /// Creates paths.
        /// </summary>
        void createEdges()
        {
            for (int i = 0; i < _paths.Length; i++)
            {
                Path p = new Path();
                _paths[i] = p;

                // Uses the geometry for the field's starting value, because PointTo has not been
                // set yet. Stretch.None keeps the geometry at its own scale.
                p.Data = edges[(int)_pointTo];
                p.StrokeThickness = 1;

                p.Stretch = Stretch.None;
                p.Width = 15;
                p.Height = 15;

            }
            // Also creates each path's LinearGradientBrush, which updateFill later casts and
            // edits.
            updatePathColors();
        }

        void updatePathColors()
        {
            updatePathColors(null);
        }

        void updatePathColors(ColorManager colorManager)
        {
            for (int i = 0; i < _paths.Length; i++)
            {
                Path p = _paths[i];

                //pearl stripes

                byte stripesComponent = (byte)Math.Max(120 - i * 20, 0);
                // For paths 0, 1 and 2 the stroke gray level is 120, 100 and 80, so each deeper
                // path is darker.
                Color stripesColor = Color.FromRgb(stripesComponent, stripesComponent, stripesComponent);

                if (colorManager != null)
                    stripesColor = colorManager.GetMidForegroundColor(stripesColor);

                p.Stroke = new SolidColorBrush(stripesColor);

                //background
                byte backgroundComponent = (byte)Math.Max(stripesComponent - 40, 0); //slightly darker

                // Background levels are 40 below the stroke: 80, 60 and 40 for paths 0 to 2.
                Color bkgColor = Color.FromRgb(backgroundComponent, backgroundComponent, backgroundComponent);
                Color blackColor = Colors.Black;

                if (colorManager != null)
                {
                    bkgColor = colorManager.GetBackgroundColor(bkgColor);
                    blackColor = colorManager.GetBackgroundColor(blackColor);
                }


                // The gradient runs from black to the background gray. The angle given here is
                // replaced by the start and end points that updateFill sets.
                p.Fill = new LinearGradientBrush(Colors.Black, bkgColor, 0);
                
            }

            // The brushes were just replaced, so their gradient axis is realigned to the current
            // direction.
            updateFill(_pointTo);
        }

        private void onPointToChanged(PointDirection _pointTo, PointDirection value)
        {
            // For PointNowhere the paths are hidden and keep their previous geometry, positions
            // and sizes.
            if (edges[(int)value] == null)
            {
                setPathsVisibility(Visibility.Hidden);
                return;
            }
            else
                setPathsVisibility(Visibility.Visible);


            updateFill(value);

            //update the offset between edges for diffrent direction

            //set the offset to the edges

            double horizontalOffset = 0;
            double verticalOffset = 0;

            switch (value)
            {
                case PointDirection.PointRight:
                    horizontalOffset = defaultOffset;
                    break;
                case PointDirection.PointDown:
                    verticalOffset = defaultOffset;
                    break;
                case PointDirection.PointLeft:
                    horizontalOffset = -defaultOffset;
                                        
                    break;
                case PointDirection.PointUp:
                    verticalOffset = -defaultOffset;
                    break;
            }

            // Right and left brackets are tall and narrow, while up and down brackets are wide and
            // short.
            bool verticalEdge = value == PointDirection.PointRight||value==PointDirection.PointLeft;

            // With three paths the stack depth is 3 * 3 + 5 = 14. A right or left stack is
            // therefore 14 wide and 37 tall, and an up or down stack is 37 wide and 14 tall.
            double offset = _paths.Length*defaultOffset + edgeWidth ;
            double width = verticalEdge ? offset : edgeLength;
            double height = verticalEdge ? edgeLength : offset;

            double ewidth = verticalEdge ? edgeWidth : edgeLength;
            double eheight = verticalEdge ? edgeLength : edgeWidth;
            

            for (int i = 0; i < _paths.Length; i++)
            {
                Path p = _paths[i];

                //set path
                p.Data = edges[(int)value];

                // Positive offsets step outward starting from path 0. Negative offsets reverse the
                // order so positions stay non-negative: for PointLeft the left edges are 6, 3 and
                // 0 for paths 0 to 2, and for PointRight they are 0, 3 and 6.
                if (horizontalOffset >= 0)
                {
                    Canvas.SetLeft(p, i * horizontalOffset);
                }
                else
                {
                    Canvas.SetLeft(p, (_paths.Length - 1 - i) * -horizontalOffset);
                }

                if (verticalOffset >= 0)
                {
                    Canvas.SetTop(p, i * verticalOffset);
                }
                else
                {
                    Canvas.SetTop(p, (_paths.Length - 1 - i) * -verticalOffset);
                }

                // Z-index values of 3, 2 and 1 put path 0, the lightest, on top.
                Panel.SetZIndex(_paths[i], _paths.Length - i);

                p.Width = ewidth;
                p.Height = eheight;
                p.InvalidateVisual();
            }

            // A Canvas does not size itself to its children, so the stack's extent is set
            // explicitly and measured again.
            Width = width;
            Height = height;

            InvalidateVisual();
            Measure(new Size(width, height));
        }

        #endregion

        /// <summary>
        /// Sets each gradient's axis in relative coordinates, so black lies on the side away from
        /// the pointing direction; for PointRight the axis runs from (0,0) to (1,0). Any other
        /// value leaves both points at (0,0).
        /// </summary>
        private void updateFill(PointDirection value)
        {
            Point from = new Point(0, 0);
            Point to = new Point(0, 0);

            switch (value)
            {
                case PointDirection.PointRight:
                    to.X = 1;
                    break;
                case PointDirection.PointDown:
                    to.Y = 1;
                    break;
                case PointDirection.PointLeft:
                    from.X = 1;
                    break;
                case PointDirection.PointUp:
                    from.Y = 1;
                    break;

                default:
                    break;
            }

            for (int i = 0; i < _paths.Length; i++)
            {
                Path p = _paths[i];
                // The cast relies on updatePathColors having given every path a
                // LinearGradientBrush fill.
                LinearGradientBrush fill = (LinearGradientBrush)p.Fill;
                fill.StartPoint = from;
                fill.EndPoint = to;
            }
        }

        private void setPathsVisibility(Visibility vis)
        {
            // Tolerates a call made before the paths array exists.
            if (_paths == null)
                return;
            for (int i = 0; i < _paths.Length; i++)
            {
                _paths[i].Visibility = vis;
            }
        }

        #region Public methods

        public PointDirection PointTo
        {
            get { return _pointTo; }
            set
            {
                // Setting the same direction again does nothing.
                if (_pointTo != value)
                {
                    // Called before the field is updated, so the old direction is passed in
                    // alongside the new one.
                    onPointToChanged(_pointTo, value);

                    _pointTo = value;
                    
                }
            }
        }

        /// <summary>
        /// Reapplies stroke and fill with colors mapped through the given manager, then realigns
        /// the gradients to the current direction.
        /// </summary>
        internal void updateColors(ColorManager colorManager)
        {
            updatePathColors(colorManager);
        }
        #endregion

        #region fields

        private PointDirection _pointTo;
        private Path[] _paths;

        #endregion
    }
}
