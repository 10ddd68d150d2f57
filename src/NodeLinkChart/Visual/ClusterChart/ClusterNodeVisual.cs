/*
 * Draws a cluster node as a small rounded center square with a plus or minus glyph, a bold title
 * and a canvas of leaf visuals, one leaf per out-link of the node model, each tied to the center
 * by a link visual. updateStructure builds up to MAX_LEAVES leaves up front; the
 * ILayoutLeafProvider members (ResetProvider, then repeated GetNextLeaf calls) walk the out-links
 * in order and can create further leaves on demand while tracking the largest leaf size. arrange
 * passes positioning to ClusterNodeLayout, or places the center and title by side when the node is
 * collapsed, and rescales the leaves when the width changes. applySubProperties pushes per-leaf
 * and per-link visual models down and seeds the alert color, which also draws on out-links that
 * have no leaf yet. Clicks on the border or on the adorner controls either uncollapse the node or
 * raise ExpandNode, and the collapse methods add fade and move animations to storyboards supplied
 * by the caller.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Common.models;
using Common.utilities;
using NodeLinkChart.Adorners;
using NodeLinkChart.Layout;
using NodeLinkChart.Layout.ClusterChart;
using NodeLinkChart.Model;
using NodeLinkChart.Model.ClusterChart;
using CommonWPF;


namespace NodeLinkChart.Visual.ClusterChart {
    public class ClusterNodeVisual : BaseNodeVisual, IComplexNodeVisual, ISimpleNodeVisual, ISimpleNodeLinkElementVisual, NodeLinkChart.Layout.ILayoutLeafProvider {

        /// <summary>
        /// Caps only the leaves that updateStructure creates eagerly; GetNextLeaf can still add
        /// leaves past this count when asked to create them.
        /// </summary>
        private static int MAX_LEAVES = 10;
        /// <summary>
        /// Static, so a "nodesize" value read in applyProperties changes the radius for every
        /// instance, including the _collapsedSize initializer of instances built afterwards. With
        /// the default 7 the center square is 14x14 and the collapsed size is 24x19.
        /// </summary>
        private static double _centerRadius = 7;
        /// <summary>
        /// Vertical gap between the center square and the node's edge, used by arrangeCollapsed and
        /// by the collapse animation targets.
        /// </summary>
        private const double _topBottomBuffer = 5;
        /// <summary>
        /// Horizontal gap between the center square or title and the node's edge, used the same way
        /// as _topBottomBuffer.
        /// </summary>
        private const double _leftRightBuffer = 10;
        /// <summary>
        /// Leaf visuals in out-link order: updateStructure and GetNextLeaf both append, and
        /// GetNextLeaf only creates the leaf for the index just past the end, so entry i belongs to
        /// out-link i.
        /// </summary>
        private List<ISimpleNodeVisual> _clusterLeafVisuals = new List<ISimpleNodeVisual>();
        /// <summary>
        /// Link visuals kept parallel to _clusterLeafVisuals; entry i joins this node to leaf i.
        /// </summary>
        private List<ISimpleLinkVisual> _clusterLinkVisuals = new List<ISimpleLinkVisual>();
        private ClusterNodeLayout _layout;
        /// <summary>
        /// Set by applySubProperties and kept so that leaves created later by GetNextLeaf get the
        /// same models; furtherActiveAlertConsiderations does nothing while this is still null.
        /// </summary>
        private Dictionary<String, BaseVisualModel> _subModelMap;
        private Dictionary<String, BaseVisualModel> _subLinkModelMap;
        private BaseVisualModel _subDefaultModel;
        private BaseVisualModel _subDefaultLinkModel;
        /// <summary>
        /// Arguments of the last expanded arrange; _lastSide picks the target positions in
        /// prelayoutCollapseAnimate.
        /// </summary>
        private Size _lastSize;
        private NodeLinkChart.Layout.OutCodes _lastSide;
        private double _lastR;
        private double _lastTheta;

        /// <summary>
        /// Stored from the constructor argument; none of the methods here read it.
        /// </summary>
        protected IRenderContextProvider RenderProvider { get; private set; }
        

        /// <summary>
        /// Root canvas assigned to Content; holds the center canvas, the title decorator, the leaf
        /// canvas and, while faded out, the cover rectangle.
        /// </summary>
        private Canvas _content;

        // children
        private Canvas _leafContent;

        /// <summary>
        /// Holds the adorned border with the plus and minus glyphs on top; its top-left is placed
        /// at LinkJoint minus the radius so the square is centred on the joint.
        /// </summary>
        private Canvas _clusterCenter;
        private Polygon _plus;
        private Polygon _minus;
        /// <summary>
        /// Transparent rectangle sized to the whole node at z-index 1; FadeOut adds it and FadeIn
        /// removes it. A Transparent fill is hit-testable in WPF, so while present it takes mouse
        /// input over the node.
        /// </summary>
        private Rectangle _coverRect;
        private Border _clusterBorder;

        // options
        private bool _maxSizeDirty = true;
        /// <summary>
        /// Scale last pushed to the leaves; arrange recomputes it from the width and only pushes a
        /// new value when it differs by more than one percent.
        /// </summary>
        private double _leafSizeFactor = 1.0;   // be sure to keep in sync with leaves!

        /// <summary>
        /// True when "nodechildstrategy" is cluster_wide; selects the wide leaf aspect ratio and
        /// the one-third width share in calcLeafSizeFactor.
        /// </summary>
        private bool _wideChildren;
        /// <summary>
        /// Size reported while collapsed: the center square plus 10 in width and 5 in height.
        /// </summary>
        private Size _collapsedSize = new Size(2 * _centerRadius + 10, 2 * _centerRadius + 5);
        /// <summary>
        /// Set by FadeOut and cleared by FadeIn. While set the tooltip is hidden and arrange keeps
        /// the minus glyph visible; ExpandNode is raised with its negation as the requested state.
        /// </summary>
        private bool _isExpanded;

        /// <summary>
        /// Set by updateStructure and cleared after applySubProperties has recomputed the alert
        /// color once for that structure.
        /// </summary>
        private bool _newStructure;

        /// <summary>
        /// Wraps titleLabel so its adorner controls have an adorner layer; the collapsed layout and
        /// collapse animations position this decorator directly.
        /// </summary>
        private AdornerDecorator _titleDecorator;

        /// <summary>
        /// Raised from the border or the expand control when the node is not collapsed, carrying
        /// this visual, its Side and the negated _isExpanded.
        /// </summary>
        public event EventHandler<ExpandNodeEventArgs> ExpandNode;
        public event EventHandler<LeafNodeClickedEventArgs> LeafNodeClicked;
        public event EventHandler<LeafNodeClickedEventArgs> LeafNodeShowContextMenu;

        /// <summary>
        /// updateStructure fills _content, _leafContent and _clusterCenter, so those must already
        /// exist when it runs here; initializeVisual is where they are created.
        /// </summary>
        public ClusterNodeVisual(INodeModel element, String parentNodeKey,
                                 IRenderContextProvider renderProvider, INodeRenderProvider nodeRenderProvider)
            : base(element, parentNodeKey, nodeRenderProvider) {
            AllowHilight = true;
            RenderProvider = renderProvider;
            _layout = new ClusterNodeLayout();
            _tooltip.Placement = PlacementMode.Bottom;
            updateStructure();
        }

        /// <summary>
        /// While expanded the tooltip is hidden. When the content is a plain string and legends
        /// exist, the text is placed above a vertical, left-aligned legend list in a new stack
        /// panel that becomes the content.
        /// </summary>
        protected override void OnTooltipOpened(object sender, RoutedEventArgs e) {
            base.OnTooltipOpened(sender, e);
            if (_isExpanded) {
                _tooltip.Visibility = Visibility.Hidden;
            } else {
                _tooltip.Visibility = System.Windows.Visibility.Visible;
            }
            if (_tooltip.Content is String && Legends != null) {
                // arrange legends nicely
                TextBlock tt = new TextBlock();
                tt.Text = _tooltip.Content as string;
                Legends.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                Legends.Orientation = Orientation.Vertical;
                StackPanel p = new StackPanel();
                p.Children.Add(tt);
                p.Children.Add(Legends);
                _tooltip.Content = p;
            }
        }

        /// <summary>
        /// Square of side 2 * radius (14x14 by default) with a 2-pixel dark gray border and rounded
        /// corners; the Tag marks the border as belonging to this visual type.
        /// </summary>
        protected override System.Windows.Controls.Border createBorder() {
            return new Border() {
                BorderThickness = new Thickness(2),
                BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.DarkGray),
                CornerRadius = new CornerRadius(4),
                Background = new SolidColorBrush(System.Windows.Media.Colors.Gray),
                Width = _centerRadius * 2,
                Height = _centerRadius * 2,
                Tag = typeof(ClusterNodeVisual)
            };
        }

        /// <summary>
        /// Takes the base title label and only switches it to bold.
        /// </summary>
        protected override ParsingRichTextBlock createTitleLabel() {
            ParsingRichTextBlock _titleLabel = base.createTitleLabel();
            _titleLabel.FontWeight = System.Windows.FontWeights.Bold;
            return _titleLabel;
        }

      

        /// <summary>
        /// The cluster supplies no subtitle label.
        /// </summary>
        protected override ParsingRichTextBlock createSubtitleLabel() {
            return null;
        }

        /// <summary>
        /// The cluster supplies no grid; its content is the canvas built in initializeVisual.
        /// </summary>
        protected override Grid createGrid() {
            return null;
        }

        public bool NeedsRelativeLocation {
            get {
                return true;
            }
        }

        public bool HasLinkJoint {
            get { return true; }
        }

        /// <summary>
        /// Point in this visual's own coordinates where links attach: the layout's center point
        /// when expanded, or the point computed by arrangeCollapsed.
        /// </summary>
        public Point LinkJoint { get; private set; }

        public NodeLinkChart.Layout.OutCodes Side { get; private set; }

        private Size _cachedSize;
        private double _cachedR;
        private double _cachedTheta;
        /// <summary>
        /// Records the side and arguments first so the collapse animations and IsCollapsed paths
        /// can use them. When collapsed it only places the center and title; otherwise it sizes
        /// itself and the cover, rescales leaves if needed, runs the layout, places the center
        /// square and updates the glyphs.
        /// </summary>
        public void arrange(Size arrangeSize, NodeLinkChart.Layout.OutCodes side, double r, double theta) {
            Side = side;
            _cachedSize = arrangeSize;
            _cachedR = r;
            _cachedTheta = theta;
            if (Collapsed) {
                arrangeCollapsed(arrangeSize, side, r, theta);
                return;
            }
            Width = arrangeSize.Width;
            Height = arrangeSize.Height;
            _coverRect.Width = arrangeSize.Width;
            _coverRect.Height = arrangeSize.Height;

            double factor = calcLeafSizeFactor(arrangeSize);
            // Tolerance band of one percent: a factor of 1.005 against 1.0 gives a ratio inside
            // .99 to 1.01, so no resize; 1.02 falls outside and every leaf is resized.
            if (factor / _leafSizeFactor > 1.01 || factor / _leafSizeFactor < .99) {
                _leafSizeFactor = calcLeafSizeFactor(arrangeSize);
                resizeLeaves();
            }
            // This visual is passed in both of the first two positions; the distance passed is
            // 1.42 times the radius, 9.94 with the default 7.
            _layout.layoutNode(this, this, _centerRadius * 1.42, _titleDecorator,
                               arrangeSize, side, r, theta,
                               _wideChildren);

            LinkJoint = _layout.CenterPoint;
            
            // position centerpiece
            Canvas.SetTop(_clusterCenter, LinkJoint.Y - _centerRadius);
            Canvas.SetLeft(_clusterCenter, LinkJoint.X - _centerRadius);

            // Example: 12 out-links with 8 placed by the layout shows both plus and minus. With
            // all placed, the minus shows only while _isExpanded and the plus keeps its current
            // state.
            if (_layout.VisibleNodeCount < ((INodeModel)getElement()).getOutLinks().Count) {
                // show plus and minus
                _plus.Visibility = Visibility.Visible;
                _minus.Visibility = Visibility.Visible;
            } else if (_isExpanded) {
                _minus.Visibility = Visibility.Visible;
            } else {
                _minus.Visibility = Visibility.Collapsed;
            }
            // No leaf placed at all overrides the branches above: only the minus glyph is shown.
            if (_layout.VisibleNodeCount == 0) {
                _plus.Visibility = Visibility.Collapsed;
                _minus.Visibility = Visibility.Visible;
            }

            // Measures again when the rendered size lags the Width and Height just set, so the
            // next pass uses the new size.
            if (ActualHeight != Height || ActualWidth != Width) {
                Measure(arrangeSize);
            }

            _lastSize = arrangeSize;
            _lastSide = side;
            _lastR = r;
            _lastTheta = theta;
        }

        /// <summary>
        /// Places the center and title next to the edge given by side without running the layout.
        /// Example for Top with a 24x40 size and radius 7: the joint is (12, 28) and the title sits
        /// centred above the square. Side values with no case leave the joint at (0, 0).
        /// </summary>
        private void arrangeCollapsed(Size arrangeSize, NodeLinkChart.Layout.OutCodes side, double r, double theta) {

            double x = 0, y = 0;
            switch (side) {
                case NodeLinkChart.Layout.OutCodes.Top:
                    x = arrangeSize.Width / 2;
                    y = arrangeSize.Height - _centerRadius - _topBottomBuffer;
                    Canvas.SetLeft(_titleDecorator, x - titleLabel.DesiredSize.Width / 2);
                    Canvas.SetTop(_titleDecorator, y - _centerRadius - titleLabel.DesiredSize.Height);
                    break;
                case NodeLinkChart.Layout.OutCodes.Left:
                    // Left: the square hugs the right edge, 10 from it, and the title is
                    // right-aligned above it.
                    x = arrangeSize.Width - _centerRadius - _leftRightBuffer;
                    y = arrangeSize.Height / 2;
                    Canvas.SetLeft(_titleDecorator, arrangeSize.Width - titleLabel.DesiredSize.Width - _leftRightBuffer);
                    Canvas.SetTop(_titleDecorator, y - _centerRadius - titleLabel.DesiredSize.Height);
                    break;
                case NodeLinkChart.Layout.OutCodes.Right:
                    // Right: the square hugs the left edge, 10 from it, and the title starts at
                    // the same buffer above it.
                    x = _centerRadius + _leftRightBuffer;
                    y = arrangeSize.Height / 2;
                    Canvas.SetLeft(_titleDecorator, _leftRightBuffer);
                    Canvas.SetTop(_titleDecorator, y - _centerRadius - titleLabel.DesiredSize.Height);
                    break;
                case NodeLinkChart.Layout.OutCodes.Bottom:
                    x = arrangeSize.Width / 2;
                    // Bottom and None: the title is at the top and the square sits below it, with
                    // its centre at radius + title height + 5.
                    y = _centerRadius + titleLabel.DesiredSize.Height + _topBottomBuffer;
                    Canvas.SetLeft(_titleDecorator, x - titleLabel.DesiredSize.Width / 2);
                    Canvas.SetTop(_titleDecorator, 0);
                    break;
                case NodeLinkChart.Layout.OutCodes.None:
                    x = arrangeSize.Width / 2;
                    y = _centerRadius + titleLabel.DesiredSize.Height + _topBottomBuffer;
                    Canvas.SetLeft(_titleDecorator, x - titleLabel.DesiredSize.Width / 2);
                    Canvas.SetTop(_titleDecorator, 0);
                    break;
            }
            LinkJoint = new Point(x, y);
            // The center canvas is placed so the square is centred on the joint.
            Canvas.SetTop(_clusterCenter, LinkJoint.Y - _centerRadius);
            Canvas.SetLeft(_clusterCenter, LinkJoint.X - _centerRadius);

            Width = arrangeSize.Width;
            Height = arrangeSize.Height;
            _coverRect.Width = arrangeSize.Width;
            _coverRect.Height = arrangeSize.Height;
        }

        /// <summary>
        /// Leaves get a quarter of the node width, or a third when wide. If
        /// ClusterLeafVisual.MaxSize.Width were 75 and the node 300 wide, the factor would be 300 *
        /// 0.25 / 75 = 1.0.
        /// </summary>
        private double calcLeafSizeFactor(Size arrangeSize) {
            if (_wideChildren) {
                // take 1/3 of the space
                return arrangeSize.Width * .33 / ClusterLeafVisual.MaxSizeWide.Width;
            }
            return arrangeSize.Width * .25 / ClusterLeafVisual.MaxSize.Width;
        }


        /// <summary>
        /// Pushes the current factor to each ClusterLeafVisual, lets it recompute its size and
        /// rebuilds _maxLeafSize from those leaves only; leaves of any other type are skipped and
        /// do not count toward the maximum.
        /// </summary>
        private void resizeLeaves() {
            double maxW = 0, maxH = 0;
            foreach (ISimpleNodeVisual visual in _clusterLeafVisuals) {
                ClusterLeafVisual clLeaf = visual as ClusterLeafVisual;
                if (clLeaf != null) {
                    clLeaf.SizeFactor = _leafSizeFactor;
                    clLeaf.updateSize();
                    maxW = Math.Max(maxW, visual.getNodeSize().Width);
                    maxH = Math.Max(maxH, visual.getNodeSize().Height);
                }
            }
            _maxLeafSize = new Size(maxW, maxH);
        }

        /// <summary>
        /// Arrange without polar placement: r is 1 and theta is 0.
        /// </summary>
        public void arrange(Size arrangeSize, NodeLinkChart.Layout.OutCodes side) {
            arrange(arrangeSize, side, 1, 0);
        }

        /// <summary>
        /// Stores the models for later leaves, then gives each existing leaf and link the model
        /// that getVisualModel chooses for its element, with the defaults as fallback.
        /// </summary>
        public void applySubProperties(Dictionary<string, BaseVisualModel> modelmap, Dictionary<string, BaseVisualModel> linkModelMap, BaseVisualModel defaultModel, BaseVisualModel defaultLinkModel) {
            _subModelMap = modelmap;
            _subLinkModelMap = linkModelMap;
            _subDefaultModel = defaultModel;
            _subDefaultLinkModel = defaultLinkModel;

            foreach (ISimpleNodeVisual leaf in _clusterLeafVisuals) {
                // simple visual should set active alert itself
                leaf.applyProperties(BaseChartVisualModel.getVisualModel(leaf.getElement(), _subModelMap, _subDefaultModel));
            }
            foreach (ISimpleLinkVisual link in _clusterLinkVisuals) {
                link.applyProperties(BaseChartVisualModel.getVisualModel(link.getElement(), _subLinkModelMap, _subDefaultLinkModel));
            }

            // The alert color is recomputed from the children only once per structure, and only
            // when a default node model exists and the node has out-links.
            if (_subDefaultModel != null && ((INodeModel)getElement()).getOutLinks().Count>0 && _newStructure) {
                //Groups must have a model for this to work
                updateActiveAlertFromChildren();
                _newStructure = false;
            }

        }

        /// <summary>
        /// Marks this visual as compound, holding its own leaves and links.
        /// </summary>
        public override bool IsSimple {
            get { return false; }
        }

        /// <summary>
        /// After the base properties, reads the cluster's own settings: center size, title text and
        /// the child layout strategy.
        /// </summary>
        public override void applyProperties(BaseVisualModel model) {
            base.applyProperties(model);

            double cRadius;
            // "nodesize" is a diameter; the radius is half of it. Example: 20 gives radius 10, a
            // 20x20 border and 14x14 glyphs, since the glyphs are inset 3 on each side.
            if (model.getPropertyValue("nodesize", out cRadius)) {
                _centerRadius = cRadius / 2;
                if (_plus != null) {
                    _plus.Width = (_centerRadius - 3) * 2;
                    _plus.Height = (_centerRadius - 3) * 2;
                }
                if (_minus != null) {
                    _minus.Width = (_centerRadius - 3) * 2;
                    _minus.Height = (_centerRadius - 3) * 2;
                }
                if (border != null) {
                    border.Width = _centerRadius * 2;
                    border.Height = _centerRadius * 2;
                }

            }

            string strlabel;
            // The label text goes through ReplaceText with this element and LookupTable, which
            // also fills ttips with the text formats that setTitle applies.
            if (model.getPropertyValue("nodelabel", out strlabel)) {
                var ttips = new List<TextFormat>();
                string adjustedText = model.Model.MainModel.ReplaceText(strlabel.ToString(), getElement(), LookupTable, true, ttips);
                setTitle(adjustedText, ttips);
            }
            // visual properties
            ChildLayoutStrategies childStrat = ChildLayoutStrategies.intermediate;

            // The strategy only changes anything when the property is present; the intermediate
            // default is not applied otherwise.
            if (model.getPropertyValue("nodechildstrategy", out childStrat)) {

                _wideChildren = ChildLayoutStrategies.cluster_wide == childStrat;

                // Every leaf comes from createLeaf as a ClusterLeafVisual, so the cast in this
                // loop holds.
                foreach (ClusterLeafVisual leaf in _clusterLeafVisuals) {
                    leaf.WideAspectRatio = _wideChildren;
                }
            }

        }

        /// <summary>
        /// Detaches the handlers added in initializeVisual and createLeaf, cleans up every leaf and
        /// link, and empties the leaf canvas and both lists.
        /// </summary>
        public override void cleanUp() {
            base.cleanUp();

            //Clean up events from border
            border.MouseEnter -= new MouseEventHandler(border_MouseEnter);
            border.MouseLeftButtonUp -= new MouseButtonEventHandler(border_MouseLeftButtonUp);

			// The control containers are the ones attached to the border and the title in
			// initializeVisual; either may be missing, hence the null checks.
			var controlContainer = AdornerBehaviour.GetControl(border) as ClusterControlsVisual;
			if (controlContainer != null)
			{
				controlContainer.OnControlClicked -= OnControlClicked;
			}

			controlContainer = AdornerBehaviour.GetControl(titleLabel) as ClusterControlsVisual;
			if (controlContainer != null)
			{
				controlContainer.OnControlClicked -= OnControlClicked;
			}

            //Clean up any events for child visuals
            foreach (ISimpleNodeVisual nodeVisual in _clusterLeafVisuals) {
                // Removes the same three mouse handlers that createLeaf attached.
                nodeVisual.getVisual().MouseLeftButtonDown -= node_MouseLeftButtonDown;
                nodeVisual.getVisual().MouseLeftButtonUp -= node_MouseLeftButtonUp;
                nodeVisual.getVisual().PreviewMouseRightButtonDown -= clust_PreviewMouseRightButtonDown;
                nodeVisual.cleanUp();
                //Clear out the bindings to prevent memory grabbing
                BindingOperations.ClearAllBindings(nodeVisual.getVisual());
            }

            foreach (ISimpleLinkVisual link in _clusterLinkVisuals) {
                link.cleanUp();
            }

            // Runs after the loops above, because those loops need the lists still filled.
            _leafContent.Children.Clear();
            _clusterLeafVisuals.Clear();
            _clusterLinkVisuals.Clear();
        }

        /// <summary>
        /// initShape runs first because the center canvas takes the glyphs as children. The border
        /// is wrapped in an AdornerDecorator so its controls have an adorner layer, and the center
        /// and cover sit at z-index 1 above the leaf canvas. _content starts empty; updateStructure
        /// fills it.
        /// </summary>
        protected override void initializeVisual() {
            initShape();


            AdornerDecorator _adorned = new AdornerDecorator();
            _adorned.Child = border;
            _clusterCenter = new Canvas();
            _clusterCenter.Children.Add(_adorned);
            _clusterCenter.Children.Add(_plus);
            _clusterCenter.Children.Add(_minus);
            Panel.SetZIndex(_clusterCenter, 1);
            _coverRect = new Rectangle();
            _coverRect.Fill = System.Windows.Media.Brushes.Transparent;
            _coverRect.StrokeThickness = 0;
            Panel.SetZIndex(_coverRect, 1);
            _content = new Canvas();
            _leafContent = new Canvas();
            Content = _content;


            // A click on the border uncollapses the node or raises ExpandNode.
            border.MouseLeftButtonUp += new MouseButtonEventHandler(border_MouseLeftButtonUp);
            // mouse enter event rather than hover
            border.MouseEnter += new MouseEventHandler(border_MouseEnter);

           
            // The collapse control shows when IsCollapsible is true and Collapsed is false; the
            // expand control shows when the node is Clickable or Collapsed. Both controls take
            // their colors from the border's Background and BorderBrush.
            ClusterControlsVisual borderControl = new ClusterControlsVisual(border);
            MultiBinding mbcollapsible = new MultiBinding();
            Binding b = new Binding("IsCollapsible");
            b.Source = this;
            mbcollapsible.Bindings.Add(b);
            b = new Binding("Collapsed");
            b.Source = this;
            b.Converter = new NotConverter();
            mbcollapsible.Bindings.Add(b);
            mbcollapsible.Converter = new AndConverter();
            borderControl.SetBinding(ClusterControlsVisual.ShowCollapseControlProperty, mbcollapsible);
            Binding backgroundBinding = new Binding("Background");
            backgroundBinding.Source = border;
            borderControl.SetBinding(ClusterControlsVisual.ControlBackgroundProperty, backgroundBinding);
            Binding borderBrushBinding = new Binding("BorderBrush");
            borderBrushBinding.Source = border;
            borderControl.SetBinding(ClusterControlsVisual.ControlBorderColorProperty, borderBrushBinding);
            MultiBinding mbexpanddvisibility = new MultiBinding();
            b = new Binding("Clickable");
            b.Source = this;
            mbexpanddvisibility.Bindings.Add(b);
            b = new Binding("Collapsed");
            b.Source = this;
            mbexpanddvisibility.Bindings.Add(b);            
            mbexpanddvisibility.Converter = new OrConverter();
            borderControl.SetBinding(ClusterControlsVisual.ShowExpandControlProperty, mbexpanddvisibility);
                        

            // Handle the OnControlClicked event
            borderControl.OnControlClicked += OnControlClicked;


            // The border's controls sit inside it at the middle right; the title's controls, set
            // up next with the same bindings, sit outside it horizontally.
            AdornerBehaviour.SetControl(border, borderControl);
            AdornerBehaviour.SetAdornerPlacement(border, AdornerPlacement.In);
            AdornerBehaviour.SetAdornerPosition(border, AdornerPosition.MiddleRight);

            ClusterControlsVisual titleControl = new ClusterControlsVisual(titleLabel);            
            titleControl.SetBinding(ClusterControlsVisual.ShowCollapseControlProperty, mbcollapsible);
            titleControl.SetBinding(ClusterControlsVisual.ControlBackgroundProperty, backgroundBinding);
            titleControl.SetBinding(ClusterControlsVisual.ControlBorderColorProperty, borderBrushBinding); 
            titleControl.SetBinding(ClusterControlsVisual.ShowExpandControlProperty, mbexpanddvisibility);

			// Handle the OnControlClicked event
			titleControl.OnControlClicked += OnControlClicked;

            AdornerBehaviour.SetControl(titleLabel, titleControl);
            AdornerBehaviour.SetAdornerPlacement(titleLabel, AdornerPlacement.OutHorizontally);
            AdornerBehaviour.SetAdornerPosition(titleLabel, AdornerPosition.MiddleRight);

            titleLabel.MouseEnter += new MouseEventHandler(titleLabel_MouseEnter);
        }

        /// <summary>
        /// Expand first uncollapses a collapsed node; only an uncollapsed node raises ExpandNode,
        /// asking for the opposite of _isExpanded. Collapse is ignored unless IsCollapsible.
        /// </summary>
        private void OnControlClicked(object sender, ControlEvents e) {
            

            switch (e.EventType)
            {

                case ControlEventType.Expand:
                    if (Collapsed)
                    {
                        Collapsed = false;
                    }
                    else if (ExpandNode != null) {
                        ExpandNode(this, new ExpandNodeEventArgs(this, Side, !_isExpanded));
                    }
                    break;

                case ControlEventType.Collapse:
                    if (IsCollapsible) {
                        Collapsed = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Adorners appear on entering the border only when ShowNodeControls is set; clearAdorners
        /// hides them again.
        /// </summary>
        void border_MouseEnter(object sender, MouseEventArgs e)
        {
            if (ShowNodeControls)
            {
                AdornerBehaviour.SetShowAdorner(border, true);
            }
        }

        void titleLabel_MouseEnter(object sender, MouseEventArgs e)
        {
            if (ShowNodeControls)
            {
                AdornerBehaviour.SetShowAdorner(titleLabel, true);
            }
        }

        /// <summary>
        /// Hides the adorners on both the border and the title, under the same ShowNodeControls
        /// condition that shows them.
        /// </summary>
        public override void clearAdorners()
        {
            if (ShowNodeControls)
            {
                AdornerBehaviour.SetShowAdorner(border, false);
                AdornerBehaviour.SetShowAdorner(titleLabel, false);
            }
        }

        /// <summary>
        /// Over 500 ms fades _clusterBorder's brush to transparent and the legend opacity to 0.
        /// </summary>
        void ClusterNodeVisual_MouseLeave(object sender, MouseEventArgs e) {
            ColorAnimation colorChange = new ColorAnimation(System.Windows.Media.Colors.Transparent, new Duration(new TimeSpan(0, 0, 0, 0, 500)));
            DoubleAnimation hideText = new DoubleAnimation(0, new Duration(new TimeSpan(0, 0, 0, 0, 500)));
            Storyboard mouseOutActions = new Storyboard();
            mouseOutActions.Children.Add(colorChange);
            mouseOutActions.Children.Add(hideText);
            Storyboard.SetTarget(colorChange, _clusterBorder);
            Storyboard.SetTargetProperty(colorChange, new PropertyPath("BorderBrush.Color"));
            Storyboard.SetTarget(hideText, Legends);
            Storyboard.SetTargetProperty(hideText, new PropertyPath("Opacity"));
            mouseOutActions.Begin();
        }

        /// <summary>
        /// Reverse of the mouse-leave animation: the border brush goes to light gray and the legend
        /// opacity to 1 over 500 ms, and the opacity is also set to 1 directly.
        /// </summary>
        void ClusterNodeVisual_MouseEnter(object sender, MouseEventArgs e) {
            ColorAnimation colorChange = new ColorAnimation(System.Windows.Media.Colors.LightGray, new Duration(new TimeSpan(0, 0, 0, 0, 500)));
            DoubleAnimation hideText = new DoubleAnimation(1, new Duration(new TimeSpan(0, 0, 0, 0, 500)));
            Storyboard mouseOverActions = new Storyboard();
            mouseOverActions.Children.Add(colorChange);
            mouseOverActions.Children.Add(hideText);
            Storyboard.SetTarget(colorChange, _clusterBorder);
            Storyboard.SetTargetProperty(colorChange, new PropertyPath("BorderBrush.Color"));
            Storyboard.SetTarget(hideText, Legends);
            Storyboard.SetTargetProperty(hideText, new PropertyPath("Opacity"));
            mouseOverActions.Begin();
            Legends.Opacity = 1;
        }

        /// <summary>
        /// Same decision as the Expand control: uncollapse first, otherwise ask for the opposite of
        /// _isExpanded.
        /// </summary>
        void border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (Collapsed) {
                Collapsed = false;
            } else if (ExpandNode != null) {
                ExpandNode(this, new ExpandNodeEventArgs(this, Side, !_isExpanded));
            }
        }

        // initialize plus and minus polys
        private void initShape() {
            // plus
            PointCollection plus2Vertices = new PointCollection();
            // The plus is a 12-vertex cross on a 3x3 grid. Stretch.Uniform scales it to (radius -
            // 3) * 2; at radius 7 that is 8x8 placed at (3, 3), leaving 3 pixels on each side of
            // the 14-pixel square.
            plus2Vertices.Add(new Point(1, 1));
            plus2Vertices.Add(new Point(1, 0));
            plus2Vertices.Add(new Point(2, 0));
            plus2Vertices.Add(new Point(2, 1));
            plus2Vertices.Add(new Point(3, 1));
            plus2Vertices.Add(new Point(3, 2));
            plus2Vertices.Add(new Point(2, 2));
            plus2Vertices.Add(new Point(2, 3));
            plus2Vertices.Add(new Point(1, 3));
            plus2Vertices.Add(new Point(1, 2));
            plus2Vertices.Add(new Point(0, 2));
            plus2Vertices.Add(new Point(0, 1));

            _plus = new Polygon();
            _plus.Points = plus2Vertices;
            _plus.Fill = new SolidColorBrush(System.Windows.Media.Colors.Black);
            _plus.Stretch = Stretch.Uniform;
            _plus.Stroke = System.Windows.Media.Brushes.Transparent;
            _plus.HorizontalAlignment = HorizontalAlignment.Stretch;
            _plus.VerticalAlignment = VerticalAlignment.Stretch;
            _plus.Height = (_centerRadius - 3) * 2;
            _plus.Width = (_centerRadius - 3) * 2;
            _plus.Visibility = Visibility.Visible;
            Canvas.SetTop(_plus, 3);
            Canvas.SetLeft(_plus, 3);
            // The glyphs lie on top of the border inside the center canvas; with hit testing off,
            // clicks reach the border underneath.
            _plus.IsHitTestVisible = false;

            // minus
            PointCollection minus2Vertices = new PointCollection();

            // The minus is a 3x1 bar on the same grid, sized and inset like the plus, and starts
            // hidden.
            minus2Vertices.Add(new Point(0, 1));
            minus2Vertices.Add(new Point(3, 1));
            minus2Vertices.Add(new Point(3, 2));
            minus2Vertices.Add(new Point(0, 2));

            _minus = new Polygon();
            _minus.Points = minus2Vertices;
            _minus.Fill = new SolidColorBrush(System.Windows.Media.Colors.Black);
            _minus.Stretch = Stretch.Uniform;
            _minus.Stroke = System.Windows.Media.Brushes.Transparent;
            _minus.HorizontalAlignment = HorizontalAlignment.Stretch;
            _minus.VerticalAlignment = VerticalAlignment.Stretch;
            _minus.Height = (_centerRadius - 3) * 2;
            _minus.Width = (_centerRadius - 3) * 2;
            _minus.Visibility = Visibility.Collapsed;
            Canvas.SetTop(_minus, 3);
            Canvas.SetLeft(_minus, 3);
            _minus.IsHitTestVisible = false;
        }

        /// <summary>
        /// Rebuilds the content from scratch: the center and title always go in once an element
        /// exists, and the leaf canvas is added only when the node has out-links.
        /// </summary>
        private void updateStructure() {
            _content.Children.Clear();
            _clusterLeafVisuals.Clear();
            _leafContent.Children.Clear();
            if (getElement() == null) {
                return;
            }

            _content.Children.Add(_clusterCenter);
            _titleDecorator = new AdornerDecorator();
            _titleDecorator.Child = titleLabel;
            _content.Children.Add(_titleDecorator);

            // With no out-links the node is not Clickable, which also hides the expand control
            // through the binding set up in initializeVisual.
            if (((INodeModel)getElement()).getOutLinks().Count == 0) {
                Clickable = false;
                return;
            }
            Clickable = true;

            int i = 0;
            foreach (LinkModel link in ((INodeModel)getElement()).getOutLinks()) {
                ISimpleNodeVisual leafvis;
                ISimpleLinkVisual linkvis;
                createLeaf(link, out leafvis, out linkvis);
                _clusterLeafVisuals.Add(leafvis);
                _clusterLinkVisuals.Add(linkvis);
                i++;
                // Example: 25 out-links create 10 leaves here; the other 15 are only created when
                // GetNextLeaf is called with createIfNeeded.
                if(i>=MAX_LEAVES){
                    break;
                }
            }
            // All link visuals go in before all leaf visuals so the leaves draw over the lines;
            // GetNextLeaf keeps this order when it inserts.
            foreach (ISimpleLinkVisual linkVis in _clusterLinkVisuals){
                _leafContent.Children.Add(linkVis.getVisual());
            }
            foreach (ISimpleNodeVisual nodeVis in _clusterLeafVisuals){
                _leafContent.Children.Add(nodeVis.getVisual());
            }
            _content.Children.Add(_leafContent);

            // The maximum leaf size is recomputed on the next measure, and the alert color on the
            // next applySubProperties.
            _maxSizeDirty = true;
            _newStructure = true;
        }

        /// <summary>
        /// Builds the leaf for the link's target node with the current aspect and scale, wires the
        /// click and context-menu handlers, registers it for alert tracking and binds its font
        /// family and language. The link visual joins this node to the new leaf.
        /// </summary>
        private void createLeaf(ILinkModel link, out ISimpleNodeVisual leaf, out ISimpleLinkVisual linkVis) {
            ClusterLeafVisual cleaf = new ClusterLeafVisual(link.getTargetNode(), getKey(), NodeRenderProvider);
            cleaf.WideAspectRatio = _wideChildren;
            cleaf.SizeFactor = _leafSizeFactor;
            cleaf.MouseLeftButtonDown += node_MouseLeftButtonDown;
            cleaf.MouseLeftButtonUp += node_MouseLeftButtonUp;
            cleaf.PreviewMouseRightButtonDown += clust_PreviewMouseRightButtonDown;
            attachAlertChild(cleaf);
            BaseChartVisual.bindRenderProvider(null, cleaf, Control.FontFamilyProperty, FrameworkElement.LanguageProperty);

            leaf = cleaf;
            linkVis = new BaseLinkVisual(link, getKey(), this, cleaf);
        }

        /// <summary>
        /// The preview right-button event raises LeafNodeShowContextMenu with the leaf that was
        /// pressed; senders that are not leaf visuals are ignored.
        /// </summary>
        void clust_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            ISimpleNodeVisual leaf = sender as ISimpleNodeVisual;
            if (leaf == null) {
                return;
            }
            if (LeafNodeShowContextMenu != null) {
                LeafNodeShowContextMenu(this, new LeafNodeClickedEventArgs(leaf));
            }
        }

        /// <summary>
        /// Leaf that received the last left-button press; a click only counts when the release
        /// happens on the same leaf.
        /// </summary>
        private Object lastDown;

        void node_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            lastDown = sender;
        }

        /// <summary>
        /// Example: press on leaf A and release on leaf B; B differs from A, the press is forgotten
        /// and no LeafNodeClicked is raised.
        /// </summary>
        void node_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {

            if (lastDown != sender) {
                lastDown = null;
                return;
            }
            lastDown = null;

            ISimpleNodeVisual leaf = sender as ISimpleNodeVisual;
            if (leaf == null) {
                return;
            }
            if (LeafNodeClicked != null) {
                LeafNodeClicked(this, new LeafNodeClickedEventArgs(leaf));
            }
        }


        /// <summary>
        /// Extends the alert color to out-links beyond the attached children, taking out-link
        /// indexes from the attached count onward; this assumes the attached children are the first
        /// out-links in order. The lowest priority number wins.
        /// </summary>
        protected override void furtherActiveAlertConsiderations(ref Color? newColor, ref int? highestPriority, List<ISimpleNodeVisual> attachedAlertChildren) {
            if (_subModelMap == null) {
                return;
            }

            if (attachedAlertChildren.Count < ((INodeModel)getElement()).getOutLinks().Count) {
                // check unattached children
                for (int i = attachedAlertChildren.Count; i < ((INodeModel)getElement()).getOutLinks().Count; i++) {
                    INodeModel child = ((INodeModel)getElement()).getOutLinks()[i].getTargetNode();
                    // Children with no visual model, no categorical glow ramp, no data value or no
                    // color from the ramp are skipped.
                    BaseVisualModel childVis = BaseChartVisualModel.getVisualModel(child, _subModelMap, _subDefaultModel);
                    if (childVis == null) {
                        continue;
                    }
                    string tableName = null;
                    string t;
                    if (childVis.getPropertyValue("nodetable", out t)) {
                        tableName = t.ToString();
                    }
                    RootModel rModel = childVis.Model.MainModel;
                    NLElementDataProvider dataProv = new NLElementDataProvider(tableName, rModel);
                    IColorRampModel ramp = null;
                    string rampName;
                    if (childVis.getPropertyValue("alertglowcolorramp", out rampName)) {
                        ColorRampModels rModels = childVis.Model.MainModel.ColorRamps;
                        IColorRampModel possibleRamp;
                        if (rModels.ColorRamps.TryGetValue(rampName, out possibleRamp)) {
                            if (possibleRamp.IsCategorical) {
                                ramp = possibleRamp;
                            }
                        }
                    }
                    if (ramp == null) {
                        continue;
                    }
                    
                    // When "alertglowcolorvalue" is absent or its column does not exist, val stays
                    // null and the empty check below skips the child; a failed read skips it at
                    // once.
                    string val = null;
                    string col;
                    if (childVis.getPropertyValue("alertglowcolorvalue", out col) && dataProv.ColumnExists(child, col) &&
                        !dataProv.GetDataValue(child, col, ref val)) {
                        continue;
                    }
                    if (val == null || val.Length == 0) {
                        continue;
                    }
                    Color? glowColor = chooseColor(ramp, null, val);
                    int? loopInt = null;
                    if (!glowColor.HasValue) {
                        continue;
                    }
                    
                    if (ramp is CategoricalColorRampModel) {
                        loopInt = ((CategoricalColorRampModel)ramp).GetPointPriority(val);
                    }
                    // will not go through with color if color is more important and is present
                    if (newColor.HasValue) {
                        if (!loopInt.HasValue) {
                            continue;
                        }
                        if (highestPriority.HasValue && loopInt >= highestPriority) {
                            continue;
                        }
                    }
                    highestPriority = loopInt;
                    newColor = glowColor;
                }
            }
        }


        /// <summary>
        /// Only acts while _isExpanded; clears it, removes the cover and animates opacity 0 to 1.
        /// FillBehavior.Stop returns the opacity to its local value when done, so the local value
        /// is set to 1 before the animation starts.
        /// </summary>
        public void FadeIn(double aniTime) {
            if (!_isExpanded) {
                return;
            }
            _isExpanded = false;
            _content.Children.Remove(_coverRect);
            DoubleAnimation animation = new DoubleAnimation() {
                From = 0,
                To = 1,
                Duration = new Duration(TimeSpan.FromSeconds(aniTime)),
                FillBehavior = FillBehavior.Stop
            };
            _content.Opacity = 1;
            _content.BeginAnimation(Canvas.OpacityProperty, animation);
        }

        /// <summary>
        /// Mirror of FadeIn: only acts while not _isExpanded, adds the cover and animates to 0; the
        /// local opacity is set to 0 so the content stays hidden after the animation stops.
        /// </summary>
        public void FadeOut(double aniTime) {
            if (_isExpanded) {
                return;
            }
            _isExpanded = true;
            _content.Children.Add(_coverRect);
            DoubleAnimation animation = new DoubleAnimation() {
                From = 1,
                To = 0,
                Duration = new Duration(TimeSpan.FromSeconds(aniTime)),
                FillBehavior = FillBehavior.Stop
            };
            _content.Opacity = 0;
            _content.BeginAnimation(Canvas.OpacityProperty, animation);
        }


        /// <summary>
        /// When marked dirty, rebuilds _maxLeafSize from all leaves, whatever their type, then
        /// clears the flag.
        /// </summary>
        protected override Size MeasureOverride(Size constraint) {
            Size s = base.MeasureOverride(constraint);
            if (_maxSizeDirty) {
                double maxW = 0, maxH = 0;
                foreach (ISimpleNodeVisual child in _clusterLeafVisuals) {
                    maxW = Math.Max(child.getNodeSize().Width, maxW);
                    maxH = Math.Max(child.getNodeSize().Height, maxH);
                }
                _maxLeafSize = new Size(maxW, maxH);
                _maxSizeDirty = false;
            }
            return s;
        }

        #region NodeLinkChart.Layout.ILayoutLeafProvider Members

        /// <summary>
        /// Leaf under the provider cursor, or null once the cursor has passed the created leaves.
        /// </summary>
        public ISimpleNodeVisual CurrentLeaf {
            get {
                if (_curLeafId < _clusterLeafVisuals.Count) {
                    return _clusterLeafVisuals[_curLeafId];
                }
                return null;
            }
        }

        /// <summary>
        /// Puts the cursor before the first out-link; with no out-links the provider is already at
        /// its end.
        /// </summary>
        public void ResetProvider() {
            _curLeafId = -1;
            if (((INodeModel)getElement()).getOutLinks().Count < 1) {
                _atEnd = true;
                return;
            }
            _atEnd = false;
        }

        private int _curLeafId;
        private bool _atEnd;
        private Size _maxLeafSize;

        /// <summary>
        /// Advances the cursor one out-link. _atEnd is set on reaching the last out-link index, so
        /// with 3 out-links calls return indexes 0, 1 and 2 and the fourth returns null. An
        /// existing leaf is returned as is; otherwise a new one is created and inserted, or nothing
        /// is returned.
        /// </summary>
        public ISimpleNodeVisual GetNextLeaf(bool createIfNeeded, out bool maxSizeChanged) {
            maxSizeChanged = false;
            if (_atEnd) {
                return null;
            }
            _curLeafId++;
            _atEnd = _curLeafId >= ((INodeModel)getElement()).getOutLinks().Count - 1;
            if (_curLeafId < _clusterLeafVisuals.Count) {
                return _clusterLeafVisuals[_curLeafId];
            }
            // Without creation the cursor is stepped back and the end flag cleared, so a later
            // call retries the same out-link.
            if (!createIfNeeded) {
                _curLeafId--;
                _atEnd = false;
                return null;
            }
            ISimpleNodeVisual newLeaf;
            ISimpleLinkVisual newLink;
            createLeaf(((INodeModel)getElement()).getOutLinks()[_curLeafId], out newLeaf, out newLink);
            if (_subModelMap != null) {
                newLeaf.applyProperties(BaseChartVisualModel.getVisualModel(
                    newLeaf.getElement(), _subModelMap, _subDefaultModel));
            }
            // do not want recursive leaf layout 
            ClusterLeafVisual cLeaf = newLeaf as ClusterLeafVisual;
            if (cLeaf != null) {
                cLeaf.updateSize();
            }
            if (_subLinkModelMap != null) {
                newLink.applyProperties(BaseChartVisualModel.getVisualModel(
                    newLink.getElement(), _subLinkModelMap, _subDefaultLinkModel));
            }
            _clusterLeafVisuals.Add(newLeaf);
            _clusterLinkVisuals.Add(newLink);
            // With n links and n leaves after the appends, the link goes to index n - 1, right
            // after the existing links, and the leaf to index 2n - 1, the end. Example: 10 of each
            // become 11, the link lands at 10 and the leaf at 21.
            int cIndex = _clusterLinkVisuals.Count;
            _leafContent.Children.Insert(cIndex - 1, newLink.getVisual());
            cIndex += _clusterLeafVisuals.Count;
            _leafContent.Children.Insert(cIndex - 1, newLeaf.getVisual());
            // hack to get at least shown
            newLeaf.getVisual().Measure(new Size(Width, Height));
            // Width and height grow independently, and maxSizeChanged tells the caller that either
            // one grew.
            if (newLeaf.getNodeSize().Width > _maxLeafSize.Width) {
                _maxLeafSize.Width = newLeaf.getNodeSize().Width;
                maxSizeChanged = true;
            }
            if (newLeaf.getNodeSize().Height > _maxLeafSize.Height) {
                _maxLeafSize.Height = newLeaf.getNodeSize().Height;
                maxSizeChanged = true;
            }
            return newLeaf;
        }

        /// <summary>
        /// When the maximum is dirty, Measure is invoked so MeasureOverride can rebuild it before
        /// it is returned.
        /// </summary>
        public Size MaxNodeSize {
            get {
                if (_maxSizeDirty) {
                    Measure(new Size(Width, Height));
                }
                return _maxLeafSize;
            }
        }

        #endregion

        #region INodeVisual Members

        /// <summary>
        /// Counts every out-link, including ones that have no leaf yet.
        /// </summary>
        public int NodeCount {
            get { return ((INodeModel)getElement()).getOutLinks().Count; }
        }

        #endregion

        #region ISimpleNodeLinkElementVisual members

        /// <summary>
        /// Returns the live link list, not a copy.
        /// </summary>
        public List<ISimpleLinkVisual> Links {
            get { return _clusterLinkVisuals; }
        }

        #endregion

        #region alert system
        /// <summary>
        /// Without an active alert color the border has no effect; with one it gets a glow in that
        /// color.
        /// </summary>
        protected override void updateAlertVisuals() {
            if (border != null) {
                if (!ActiveAlertColor.HasValue) {
                    border.Effect = null;
                } else {
                    border.Effect = createGlow(ActiveAlertColor ?? System.Windows.Media.Colors.White, 15.0, 2.0, this);
                }
            }
        }
        #endregion

        #region Collapsed members

        /// <summary>
        /// Fixed size taken from the radius in effect when this instance was created.
        /// </summary>
        public override Size CollapsedSize {
            get { return _collapsedSize; }
        }

        /// <summary>
        /// Collapsed shows only the plus. Expanded shows only the minus when the layout placed no
        /// leaf, and only the plus otherwise.
        /// </summary>
        protected override void onCollapsedChanged(bool collapsed) {
            base.onCollapsedChanged(collapsed);
            if (collapsed) {
                _plus.Visibility = Visibility.Visible;
                _minus.Visibility = Visibility.Collapsed;
            } else {
                if (_layout.VisibleNodeCount == 0) {
                    _plus.Visibility = Visibility.Collapsed;
                    _minus.Visibility = Visibility.Visible;
                } else {
                    _plus.Visibility = Visibility.Visible;
                    _minus.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// When collapsing, the leaves fade out over .3 seconds, or at once if there are no
        /// out-links or everything is collapsing, and the center and title then move toward the
        /// edge given by _lastSide. When expanding, they move at once toward the middle of a
        /// zoneDim square.
        /// </summary>
        public override void prelayoutCollapseAnimate(System.Windows.Media.Animation.Storyboard collapseBoard, 
                                                      System.Windows.Duration mainAnimTime, double zoneDim,
                                                      bool collapseAll, ref double timeToCompleteSec) {
            if (Collapsed) {
                _leafContent.Visibility = Visibility.Visible;
                // Starting the move animations at this time makes them wait until the leaves have
                // faded.
                timeToCompleteSec = (NodeCount == 0) || collapseAll ? 0 : .3;
                DoubleAnimation leafAnim = fadeOutLeaves(timeToCompleteSec, true);
                Storyboard.SetTargetProperty(leafAnim, new PropertyPath(Canvas.OpacityProperty));
                Storyboard.SetTarget(leafAnim, _leafContent);
                collapseBoard.Children.Add(leafAnim);

                double left = Canvas.GetLeft(_clusterCenter);
                double top = Canvas.GetTop(_clusterCenter);

                // For Left the square goes to Width - 2 * radius - 10, or to 0 when collapsing
                // all; every other side moves it to radius. Example: Width 200 and radius 7 give
                // 176.
                DoubleAnimation oAnim = new DoubleAnimation() {
                    From = left,
                    To = _lastSide == NodeLinkChart.Layout.OutCodes.Left ? (collapseAll ? 0 : Width - (2 * _centerRadius) - _leftRightBuffer) : _centerRadius,
                    Duration = mainAnimTime,
                    FillBehavior = FillBehavior.HoldEnd,
                    BeginTime = TimeSpan.FromSeconds(timeToCompleteSec)
                };
                // The first branch is taken when the side's underlying value is 0; Bottom goes to
                // 5 + 2 * radius and the rest go to half the radius.
                DoubleAnimation lAnim = new DoubleAnimation() {
                    From = top,
                    To = (int)_lastSide == 0 ? (collapseAll ? 0 : Height - (2 * _centerRadius) - _topBottomBuffer) :
                            _lastSide == NodeLinkChart.Layout.OutCodes.Bottom ? _topBottomBuffer + (2 * _centerRadius) :
                            _centerRadius / 2,
                    Duration = mainAnimTime,
                    FillBehavior = FillBehavior.HoldEnd,
                    BeginTime = TimeSpan.FromSeconds(timeToCompleteSec)
                };
                Storyboard.SetTargetProperty(oAnim, new PropertyPath(Canvas.LeftProperty));
                Storyboard.SetTarget(oAnim, _clusterCenter);
                collapseBoard.Children.Add(oAnim);
                Storyboard.SetTargetProperty(lAnim, new PropertyPath(Canvas.TopProperty));
                Storyboard.SetTarget(lAnim, _clusterCenter);
                collapseBoard.Children.Add(lAnim);

                left = Canvas.GetLeft(_titleDecorator);
                top = Canvas.GetTop(_titleDecorator);
                // The title follows the square: right-aligned near the right edge for Left, at
                // radius for Right, otherwise centred at two radii from the left.
                DoubleAnimation oAnimT = new DoubleAnimation() {
                    From = left,
                    To = _lastSide == NodeLinkChart.Layout.OutCodes.Left ? (collapseAll ? -_titleDecorator.DesiredSize.Width + _leftRightBuffer :
                                                                                      Width - _titleDecorator.DesiredSize.Width - _leftRightBuffer) :
                            _lastSide == NodeLinkChart.Layout.OutCodes.Right ? _centerRadius :
                            -_titleDecorator.DesiredSize.Width / 2 + (2 * _centerRadius),
                    Duration = mainAnimTime,
                    FillBehavior = FillBehavior.HoldEnd,
                    BeginTime = TimeSpan.FromSeconds(timeToCompleteSec)
                };
                DoubleAnimation lAnimT = new DoubleAnimation() {
                    From = top,
                    To = (int)_lastSide == 0 ? (collapseAll ? -_titleDecorator.DesiredSize.Height : Height - (2 * _centerRadius) - _topBottomBuffer - _titleDecorator.DesiredSize.Height) :
                            _lastSide == NodeLinkChart.Layout.OutCodes.Bottom ? 0 : -_titleDecorator.DesiredSize.Height + _centerRadius / 2,
                    Duration = mainAnimTime,
                    FillBehavior = FillBehavior.HoldEnd,
                    BeginTime = TimeSpan.FromSeconds(timeToCompleteSec)
                };
                Storyboard.SetTargetProperty(oAnimT, new PropertyPath(Canvas.LeftProperty));
                Storyboard.SetTarget(oAnimT, _titleDecorator);
                collapseBoard.Children.Add(oAnimT);
                Storyboard.SetTargetProperty(lAnimT, new PropertyPath(Canvas.TopProperty));
                Storyboard.SetTarget(lAnimT, _titleDecorator);
                collapseBoard.Children.Add(lAnimT);
            } else {
                // expand to centerpoint
                double left = Canvas.GetLeft(_clusterCenter);
                double top = Canvas.GetTop(_clusterCenter);
                // Example: zoneDim 100 and radius 7 move the square to left 43 and top 50, and the
                // title to left 50 minus half its width, top 0.
                DoubleAnimation oAnim = new DoubleAnimation() {
                    From = left,
                    To = zoneDim / 2 - _centerRadius,
                    Duration = mainAnimTime,
                    FillBehavior = FillBehavior.HoldEnd,
                    BeginTime = TimeSpan.FromSeconds(0)
                };
                DoubleAnimation lAnim = new DoubleAnimation() {
                    From = top,
                    To = zoneDim / 2,
                    Duration = mainAnimTime,
                    FillBehavior = FillBehavior.HoldEnd,
                    BeginTime = TimeSpan.FromSeconds(0)
                };
                Storyboard.SetTargetProperty(oAnim, new PropertyPath(Canvas.LeftProperty));
                Storyboard.SetTarget(oAnim, _clusterCenter);
                collapseBoard.Children.Add(oAnim);
                Storyboard.SetTargetProperty(lAnim, new PropertyPath(Canvas.TopProperty));
                Storyboard.SetTarget(lAnim, _clusterCenter);
                collapseBoard.Children.Add(lAnim);

                left = Canvas.GetLeft(_titleDecorator);
                top = Canvas.GetTop(_titleDecorator);
                DoubleAnimation oAnimT = new DoubleAnimation() {
                    From = left,
                    To = zoneDim / 2 - _titleDecorator.DesiredSize.Width / 2,
                    Duration = mainAnimTime,
                    FillBehavior = FillBehavior.HoldEnd,
                    BeginTime = TimeSpan.FromSeconds(0)
                };
                DoubleAnimation lAnimT = new DoubleAnimation() {
                    From = top,
                    To = 0,
                    Duration = mainAnimTime,
                    FillBehavior = FillBehavior.HoldEnd,
                    BeginTime = TimeSpan.FromSeconds(0)
                };
                Storyboard.SetTargetProperty(oAnimT, new PropertyPath(Canvas.LeftProperty));
                Storyboard.SetTarget(oAnimT, _titleDecorator);
                collapseBoard.Children.Add(oAnimT);
                Storyboard.SetTargetProperty(lAnimT, new PropertyPath(Canvas.TopProperty));
                Storyboard.SetTarget(lAnimT, _titleDecorator);
                collapseBoard.Children.Add(lAnimT);
            }
        }

        /// <summary>
        /// After layout, an uncollapsed node with out-links fades its leaves in over .3 seconds; it
        /// returns whether it added that animation.
        /// </summary>
        public override bool postlayoutCollapseAnimate(Storyboard postCollapse) {
            if (Collapsed || (NodeCount == 0)) {
                return false;
            }

            _leafContent.Visibility = Visibility.Visible;
            double timeToCompleteSec = .3;
            DoubleAnimation leafAnim = fadeOutLeaves(timeToCompleteSec, false);
            Storyboard.SetTargetProperty(leafAnim, new PropertyPath(Canvas.OpacityProperty));
            Storyboard.SetTarget(leafAnim, _leafContent);
            postCollapse.Children.Add(leafAnim);
            return true;
        }

        /// <summary>
        /// Builds a fade between 1 and 0 in the requested direction. The local opacity is set to
        /// the end state that Collapsed implies, since FillBehavior.Stop returns the canvas to that
        /// value when the animation ends.
        /// </summary>
        private DoubleAnimation fadeOutLeaves(double aniTime, bool fadeOut) {
            DoubleAnimation ani = new DoubleAnimation() {
                From = fadeOut ? 1 : 0,
                To = fadeOut ? 0 : 1,
                Duration = new Duration(TimeSpan.FromSeconds(aniTime)),
                FillBehavior = FillBehavior.Stop,

            };
            if (Collapsed) {
                _leafContent.Opacity = 0;
            } else {
                _leafContent.Opacity = 1;
            }
            ani.Completed += new EventHandler(leavesDoneFading);
            return ani;
        }

        /// <summary>
        /// When the fade finishes on a collapsed node, the leaf canvas is collapsed as well as
        /// transparent.
        /// </summary>
        private void leavesDoneFading(object sender, EventArgs args) {
            if (Collapsed) {
                _leafContent.Visibility = System.Windows.Visibility.Collapsed;
            }
            ((AnimationClock)sender).Completed -= leavesDoneFading;
        }
        #endregion
    }
}
