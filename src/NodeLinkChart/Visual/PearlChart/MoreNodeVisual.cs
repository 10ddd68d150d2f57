/*
 * Small button-like node that shows either a stacked-node image or a direction arrow. Two 400 ms
 * storyboards cross-fade between them by swapping the opacities of the arrow and the stack.
 * Setting PointTo picks one of the shared frozen arrow geometries, resizes the arrow to a long or
 * short shape, recolours it and passes the direction on to the stack. fadeInButton and
 * fadeOutButton start the fades and record which side is showing, and updateTooltip fills the
 * hidden-node count into ToolTipLabel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using CommonWPF;

namespace NodeLinkChart.Visual.PearlChart
{
    public class MoreNodeVisual : BareNodeVisual, IMoreNodeVisual, ISimpleNodeVisual, ISimpleNodeLinkElementVisual
    {
        #region Figures

        /// <summary>
        /// Indexed by (int)PointDirection, so each direction value must cast into 0..4. The
        /// PointNowhere slot is null, meaning no arrow.
        /// </summary>
        private static readonly PathGeometry[] arrows;

        #endregion

        #region Fields

        private readonly Canvas _canvas = new Canvas();
        private Path _arrow;
        private NodeStackVisual _stack;

        /// <summary>
        /// Starts at PointNowhere, so the first arrow has no geometry and a plain gray fill until
        /// PointTo changes.
        /// </summary>
        private PointDirection _pointTo = PointDirection.PointNowhere;
        private ScrollDirection _scrollTo = ScrollDirection.ScrollTowardsEnd;

        private Storyboard _arrowFadeInStoryboard;
        private Storyboard _arrowFadeOutStoryboard;

        /// <summary>
        /// Set as soon as a fade starts, not when it finishes.
        /// </summary>
        private bool _moreButtonShowing = false;

        #endregion

        static MoreNodeVisual()
        {
            // Each shape is a bar 3 units wide and 16 long, with a tip 3 units beyond one long
            // side. Freezing makes each geometry read-only, so every instance can share it.
            arrows = new PathGeometry[5];

            #region Base

            {
                int a = 16;
                int b = 3;
                int c = 3;
                PathSegmentCollection coll = new PathSegmentCollection();
                coll.Add(new LineSegment(new Point(b, a), true));
                coll.Add(new LineSegment(new Point(0, a), true));
                coll.Add(new LineSegment(new Point(0, 0), true));
                coll.Add(new LineSegment(new Point(b, 0), true));
                coll.Freeze();
                // Trace: the figure starts at the tip (6, 8), then runs to (3, 16), (0, 16), (0,
                // 0) and (3, 0), and closes back to the tip. Stretch.Fill later scales these
                // proportions to the arrow's width and height.
                PathFigure pfig = new PathFigure(new Point(b + c, a / 2), coll, true);
                pfig.Freeze();
                PathFigureCollection pfigcoll = new PathFigureCollection();
                pfigcoll.Add(pfig);
                pfigcoll.Freeze();
                arrows[(int)PointDirection.PointRight] = new PathGeometry(pfigcoll);
                arrows[(int)PointDirection.PointRight].Freeze();
            }
            {
                int a = 16;
                int b = 3;
                int c = 3;
                PathSegmentCollection coll = new PathSegmentCollection();
                coll.Add(new LineSegment(new Point(a, c), true));
                coll.Add(new LineSegment(new Point(a, b + c), true));
                coll.Add(new LineSegment(new Point(0, b + c), true));
                coll.Add(new LineSegment(new Point(0, c), true));
                coll.Freeze();
                // The tip is at (8, 0), with the bar spanning y 3..6 under it.
                PathFigure pfig = new PathFigure(new Point(a / 2, 0), coll, true);
                pfig.Freeze();
                PathFigureCollection pfigcoll = new PathFigureCollection();
                pfigcoll.Add(pfig);
                pfigcoll.Freeze();
                arrows[(int)PointDirection.PointDown] = new PathGeometry(pfigcoll);
                arrows[(int)PointDirection.PointDown].Freeze();
            }

            {
                int a = 16;
                int b = 3;
                int c = 3;
                PathSegmentCollection coll = new PathSegmentCollection();
                coll.Add(new LineSegment(new Point(c, a), true));
                coll.Add(new LineSegment(new Point(b + c, a), true));
                coll.Add(new LineSegment(new Point(b + c, 0), true));
                coll.Add(new LineSegment(new Point(c, 0), true));
                coll.Freeze();
                // The tip is at (0, 8), with the bar at x 3..6, mirroring the shape stored under
                // PointRight.
                PathFigure pfig = new PathFigure(new Point(0, a / 2), coll, true);
                pfig.Freeze();
                PathFigureCollection pfigcoll = new PathFigureCollection();
                pfigcoll.Add(pfig);
                pfigcoll.Freeze();
                arrows[(int)PointDirection.PointLeft] = new PathGeometry(pfigcoll);
                arrows[(int)PointDirection.PointLeft].Freeze();
            }
            {
                int a = 16;
                int b = 3;
                int c = 3;
                PathSegmentCollection coll = new PathSegmentCollection();
                coll.Add(new LineSegment(new Point(a, b), true));
                coll.Add(new LineSegment(new Point(a, 0), true));
                coll.Add(new LineSegment(new Point(0, 0), true));
                coll.Add(new LineSegment(new Point(0, b), true));
                coll.Freeze();
                // The tip is at (8, 6), with the bar at y 0..3, mirroring the shape stored under
                // PointDown.
                PathFigure pfig = new PathFigure(new Point(a / 2, b + c), coll, true);
                pfig.Freeze();
                PathFigureCollection pfigcoll = new PathFigureCollection();
                pfigcoll.Add(pfig);
                pfigcoll.Freeze();
                arrows[(int)PointDirection.PointUp] = new PathGeometry(pfigcoll);
                arrows[(int)PointDirection.PointUp].Freeze();
            }

            arrows[(int)PointDirection.PointNowhere] = null;
            #endregion
        }

        public MoreNodeVisual(string parentNodeKey, ScrollDirection scrollTo, INodeRenderProvider nodeRenderProvider)
            : base(null, parentNodeKey, nodeRenderProvider)
        {
            Content = _canvas;
            FontSize = 9;
            FontFamily = new FontFamily();
            Hidden = true;
            _scrollTo = scrollTo;


            _arrow = createArrow();
            _canvas.Children.Add(_arrow);
            // The arrow starts invisible and the stack sits above it (z-index 2 over 1), so the
            // stack is what shows until fadeInButton runs.
            _arrow.Opacity = 0;
            _stack = new NodeStackVisual();
            // The stack starts pointing right even though _pointTo is PointNowhere. The two only
            // line up after the first PointTo change.
            _stack.PointTo = PointDirection.PointRight;
            _canvas.Children.Add(_stack);
            Canvas.SetTop(_arrow, 2);
            Canvas.SetLeft(_arrow, 2);
            Panel.SetZIndex(_arrow, 1);
            Canvas.SetTop(_stack, 2);
            Canvas.SetLeft(_stack, 2);
            Panel.SetZIndex(_stack, 2);

            {
                double arrowFadeTime = 400;
                DoubleAnimation arrowFadeIn = new DoubleAnimation(1, new Duration(System.TimeSpan.FromMilliseconds(arrowFadeTime)));
                DoubleAnimation nodeFadeOut = new DoubleAnimation(0, new Duration(System.TimeSpan.FromMilliseconds(arrowFadeTime)));

                // Fade-in: the arrow's opacity goes to 1 and the stack's to 0 over the same 400
                // ms, so the arrow replaces the stack. The animations set only a target value, so
                // a fade started midway continues from the current opacity.
                _arrowFadeInStoryboard = new Storyboard();
                _arrowFadeInStoryboard.Children.Add(arrowFadeIn);
                _arrowFadeInStoryboard.Children.Add(nodeFadeOut);

                Storyboard.SetTarget(arrowFadeIn, _arrow);
                Storyboard.SetTargetProperty(arrowFadeIn, new PropertyPath(UIElement.OpacityProperty));
                Storyboard.SetTarget(nodeFadeOut, _stack);
                Storyboard.SetTargetProperty(nodeFadeOut, new PropertyPath(UIElement.OpacityProperty));
            }

            {
                double nodeFadeTime = 400;
                DoubleAnimation nodeFadeIn = new DoubleAnimation(1, new Duration(System.TimeSpan.FromMilliseconds(nodeFadeTime)));
                DoubleAnimation arrowFadeOut = new DoubleAnimation(0, new Duration(System.TimeSpan.FromMilliseconds(nodeFadeTime)));

                // Reverse of the fade-in: the arrow goes to 0 and the stack back to 1.
                _arrowFadeOutStoryboard = new Storyboard();
                _arrowFadeOutStoryboard.Children.Add(arrowFadeOut);
                _arrowFadeOutStoryboard.Children.Add(nodeFadeIn);

                Storyboard.SetTarget(arrowFadeOut, _arrow);
                Storyboard.SetTargetProperty(arrowFadeOut, new PropertyPath(UIElement.OpacityProperty));
                Storyboard.SetTarget(nodeFadeIn, _stack);
                Storyboard.SetTargetProperty(nodeFadeIn, new PropertyPath(UIElement.OpacityProperty));
            }
        }
        public string ToolTipLabel
        {
            get;
            set;
        }
        public void updateTooltip(int hidden_node_count)
        {
            // ToolTipLabel must be set first, or Replace throws on null. For example, "{~nhidden}
            // more" with 4 becomes "4 more".
            ToolTip = ToolTipLabel.Replace("{~nhidden}", "" + hidden_node_count);
        }

        private void onScrollToChanged(ScrollDirection _scrollTo, ScrollDirection value)
        {
        }

        /// <summary>
        /// Runs before PointTo stores the new value, so it works only from value, not from the
        /// field.
        /// </summary>
        private void onPointToChanged(PointDirection _pointTo, PointDirection value)
        {
            if (arrows[(int)value] == null)
            {
                _arrow.Visibility = Visibility.Hidden;
            }
            else
            {
                _arrow.Visibility = Visibility.Visible;
                _arrow.Data = arrows[(int)value];
            }
            // Right and left arrows become 12 wide by 37 tall, down and up become 37 wide by 12
            // tall, and PointNowhere keeps 12 by 12. The top and left offsets shift each shape by
            // a pixel within the canvas.
            const double shortSide = 12;
            double width = shortSide;
            double height = shortSide;
            const double longSide = 37;
            switch (value)
            {
                case PointDirection.PointRight:
                    Canvas.SetTop(_arrow, 2);
                    Canvas.SetLeft(_arrow, 3);
                    height = longSide;
                    break;
                case PointDirection.PointDown:
                    Canvas.SetTop(_arrow, 2);
                    Canvas.SetLeft(_arrow, 2);
                    width = longSide;
                    break;
                case PointDirection.PointLeft:
                    Canvas.SetTop(_arrow, 2);
                    Canvas.SetLeft(_arrow, 2);
                    height = longSide;
                    break;
                case PointDirection.PointUp:
                    Canvas.SetTop(_arrow, 1);
                    Canvas.SetLeft(_arrow, 2);
                    width = longSide;
                    break;
                case PointDirection.PointNowhere:
                    break;
            }
            _arrow.Width = width;
            _arrow.Height = height;
            _arrow.Fill = createArrowFill(value);
            _stack.PointTo = value;
            _arrow.InvalidateVisual();
            // Remeasures at the new arrow size so that layout picks up the changed shape.
            Measure(new Size(width, height));
        }
        protected override Size MeasureOverride(Size constraint)
        {
            // The base measure still runs, but the size reported is the arrow's alone, so the
            // stack never enlarges the node.
            base.MeasureOverride(constraint);
            return _arrow.DesiredSize;
        }
        private Path createArrow()
        {
            // Built with the geometry for the current _pointTo, which is null at construction. The
            // 15 by 15 size is replaced by onPointToChanged on the first direction change.
            var path = new Path()
            {
                Data = arrows[(int)_pointTo],
                Fill = createArrowFill(_pointTo),
                Stretch = Stretch.Fill,
                Stroke = new SolidColorBrush(Colors.LightGray),
                StrokeThickness = 1,
                Width = 15,
                Height = 15,
            };
            return path;
        }

        private Brush createArrowFill(PointDirection value)
        {
            if (value == PointDirection.PointNowhere)
            {
                return new SolidColorBrush(Colors.Gray);
            }

            // The angle argument is superseded by the StartPoint and EndPoint set below. These run
            // from the dark colour to the light one in relative brush coordinates.
            var linearGradientBrush = new LinearGradientBrush(Color.FromRgb(60, 60, 65),
                                                              Color.FromRgb(138, 138, 146), System.Math.PI / 2);
            double x1 = 0, y1 = 0;
            double x2 = 0, y2 = 0;

            // Each case puts the end point, and so the lighter colour, on the side the named
            // direction faces. For example, PointRight runs from (0,0) to (1,0), and PointLeft
            // from (1,0) to (0,0).
            switch (value)
            {
                case PointDirection.PointLeft:
                    x1 = 1;
                    break;
                case PointDirection.PointUp:
                    y1 = 1;
                    break;
                case PointDirection.PointRight:
                    x2 = 1;
                    break;
                case PointDirection.PointDown:
                    y2 = 1;
                    break;
            }
            linearGradientBrush.StartPoint = new Point(x1, y1);
            linearGradientBrush.EndPoint = new Point(x2, y2);
            return linearGradientBrush;
        }
        public void fadeInButton()
        {
            // Starting this while the other fade is running takes over both opacities from that
            // fade.
            _arrowFadeInStoryboard.Begin();
            _moreButtonShowing = true;
        }
        public void fadeOutButton()
        {
            _arrowFadeOutStoryboard.Begin();
            _moreButtonShowing = false;
        }
        public bool IsMoreButtonShowing()
        {
            return _moreButtonShowing;
        }


        public override bool IsSimple
        {
            get { return true; }
        }
        public override void updateColors(ColorManager colorManager)
        {
            if (colorManager != null)
            {
                // When printing, the flat gray fill of PointNowhere replaces the gradient, while
                // the arrow keeps its direction and shape.
                _arrow.Fill = createArrowFill(colorManager.IsPrinting ? PointDirection.PointNowhere : _pointTo);
                _arrow.Stroke = new SolidColorBrush(colorManager.GetForegroundColor(Colors.LightGray));
            }
            else
            {
                _arrow.Fill = createArrowFill(_pointTo);
                _arrow.Stroke = new SolidColorBrush(Colors.LightGray);
            }
            // The stack recolours itself with the same manager, which may be null.
            _stack.updateColors(colorManager);
        }

        public PointDirection PointTo
        {
            get
            {
                return _pointTo;
            }
            set
            {
                // Equal values are ignored, so assigning the same direction again does not redo
                // the geometry, size or fill.
                if (_pointTo != value)
                {
                    onPointToChanged(_pointTo, value);
                    _pointTo = value;
                }
            }
        }
        public ScrollDirection ScrollTo
        {
            get
            {
                return _scrollTo;
            }
            set
            {
                if (_scrollTo != value)
                {
                    // The change handler is empty, so a new ScrollTo only updates the stored
                    // value.
                    onScrollToChanged(_scrollTo, value);
                    _scrollTo = value;
                }
            }
        }
    }
}
