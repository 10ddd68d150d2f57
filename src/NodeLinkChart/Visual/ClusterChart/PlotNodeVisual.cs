/*
 * Draws one chart node that holds a plot of child leaves: a scatterplot, a stacked histogram or a
 * grid, inside a bordered canvas with two axes, side titles, gridlines and a bold title. The
 * constructor builds the visual tree, creates axes and connector shapes to suit
 * ChildLayoutStrategy, makes one leaf visual per outgoing link and wires the mouse and collapse
 * controls. applyProperties and applySubProperties copy style values from visual models and
 * rebuild axis labels from data tables, and set a dirty flag. The next arrange then lets the plot
 * layout place the leaves, sizes every part and redraws the gridlines. Collapsing and expanding
 * are animated through storyboards built by the prelayout and postlayout methods. For histograms,
 * moving the mouse over the plot area slides a band over the hovered column and fills legend
 * subtitles from the leaves in that column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Controls;
using NodeLinkChart.Layout;
using NodeLinkChart.Model;
using System.Data;
using Common.utilities;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Data;
using NodeLinkChart.Model.ClusterChart;
using NodeLinkChart.Layout.ClusterChart;
using System.Windows.Media.Animation;
using CommonWPF;
using CommonWPF.Visuals;
using System.Windows.Shapes;
using NodeLinkChart.Adorners;
using System.Windows.Input;


namespace NodeLinkChart.Visual.ClusterChart
{
    public class PlotNodeVisual : TitledBareNodeVisual, IComplexNodeVisual, IAnnotationHandler
    {
		/// <summary>
		/// Passed to the plot layout's resizePlot on every full arrange; the "minnormleafsize"
		/// style property replaces it.
		/// </summary>
		private double _minNormalizedSize = 0.2;
		/// <summary>
		/// Backing field for ShowLabel; the property setter also switches titleLabel between
		/// Visible and Collapsed.
		/// </summary>
		private bool _showLabel = true;
		private Color _titleColor = Colors.White;

        /// <summary>
        /// Padding used by the collapsed layout and the collapse animations; _leftRightBuffer is
        /// also the highlight band's width until arrange sets it to the bucket size.
        /// </summary>
        private const double _topBottomBuffer = 5.0;
        private const double _leftRightBuffer = 10.0;

		/// <summary>
		/// Root canvas set as Content. Its children, in z order, are the plot area, the border, the
		/// title decorator, both side titles and both axes.
		/// </summary>
		private Canvas _canvas;
		private System.Windows.Controls.Label _xsideTitle;
		private System.Windows.Controls.Label _ysideTitle;
		private GeometryGroup _datalines;
		/// <summary>
		/// Child of the plot area that receives the gridlines; every full arrange clears it and
		/// fills it again.
		/// </summary>
		private Canvas _gridlines;
		private GeometryGroup _axislines;
		/// <summary>
		/// Rounded frame around the plot area. Its StrokeThickness offsets the plot area, the axes
		/// and the link joint. In the collapsed state it shrinks to a 14 by 14 square, which the
		/// corner radius of 6 rounds almost to a circle.
		/// </summary>
		private System.Windows.Shapes.Rectangle _border;
		/// <summary>
		/// Holds the leaf visuals, the connector shape, the gridlines, annotations and, for
		/// histograms, the highlight band.
		/// </summary>
		private Canvas _plotArea;
		private IRenderContextProvider _renderProvider;
		/// <summary>
		/// Set only when a model supplies "axisconfig". It is still null when strategyInit runs in
		/// the constructor, so the axes first receive a null Definition.
		/// </summary>
		private AxisDefinition _axisdef;
		/// <summary>
		/// Wraps titleLabel so the collapse/expand adorner has a layer to draw in; arrange and the
		/// collapse animations move this wrapper, not the label.
		/// </summary>
		private AdornerDecorator _titleDecorator;
		/// <summary>
		/// Built by the factory from ChildLayoutStrategy and may be null; strategyInit, arrange and
		/// cleanUp each check for null before using it.
		/// </summary>
		private IPlotLayoutStrategy _plotLayout;

		#region construction
		/// <summary>
		/// True at first and again after applySubProperties. arrange calls updateData only while it
		/// is true and then clears it, so leaf data is laid out again only after a style change.
		/// </summary>
		private bool dirtyLayoutStructure = true;
		/// <summary>
		/// Order matters here: strategyInit must create XAxis and YAxis before they are added to
		/// the canvas and before fadeOutAxes animates them. For plot and histo, strategyInit casts
		/// the layout to a scatterplot or stacked-histo strategy, so the factory must return the
		/// matching type.
		/// </summary>
		public PlotNodeVisual(ChildLayoutStrategies layoutStrategy, INodeLinkElement element, string parentNodeKey, IRenderContextProvider renderProvider, INodeRenderProvider nodeRenderProvider)
			: base(element, parentNodeKey, nodeRenderProvider)
		{
			// Default only; strategyInit turns gridlines off again for the histo and grid
			// strategies.
			ShowGridLines = true;

			HasLinkJoint = true;

			_renderProvider = renderProvider;
			ChildLayoutStrategy = layoutStrategy;

			// setup the plot layout strategy as defined by the data model
			_plotLayout = PlotLayoutFactory.createLayoutStrategy(ChildLayoutStrategy);

			this._canvas = new Canvas();
			// setup the plot area
			_border = new System.Windows.Shapes.Rectangle();
			_border.StrokeThickness = 1.0;
			_border.Stroke = Brushes.White;
			_border.RadiusX = 6;
			_border.RadiusY = 6;
			_border.Fill = Brushes.Transparent;
			// Not hit-test visible, so the mouse passes through the frame to the plot area and its
			// leaves.
			_border.IsHitTestVisible = false;

			_plotArea = new System.Windows.Controls.Canvas();
			_plotArea.Background = Brushes.PaleTurquoise;
			// Runs before the axes are used below. It also registers this node as the layout's
			// annotation handler.
			strategyInit(_plotLayout, _plotArea);
			// Empty rather than null, so arrange's Length checks work and reserve no space until
			// buildAxisLabels sets a non-empty title.
			XSideTitle = "";
			YSideTitle = "";

			AxisLabelSize = 9.0;
			AxisTitleSize = 11.0;
			InitialLabelState = Visibility.Visible;
			RotateXLabels = true;

			// The y title is turned by -90 degrees through LayoutTransform, so its DesiredSize
			// already has width and height swapped. arrange depends on that when it takes width
			// from the plot and centres the title vertically.
			Point flip = new Point(0.5, 0.5);
			RotateTransform rotation = new RotateTransform( -90);
			_xsideTitle = new System.Windows.Controls.Label();
			_xsideTitle.FontSize = AxisTitleSize;
			_xsideTitle.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
			_xsideTitle.Padding = new Thickness(0);
			_xsideTitle.Margin = new Thickness(0);

			_ysideTitle = new System.Windows.Controls.Label();
			_ysideTitle.FontSize = AxisTitleSize;
			_ysideTitle.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			_ysideTitle.RenderTransformOrigin = flip;
			_ysideTitle.LayoutTransform = rotation;
			_ysideTitle.Padding = new Thickness(0);
			_ysideTitle.Margin = new Thickness(0);

			_gridlines = new Canvas();
			_gridlines.IsHitTestVisible = false;


			_axislines = new GeometryGroup();
			_datalines = new GeometryGroup();

			// Leaves stay in out-link order. Buckets stores positions in this list, so the order
			// must not change once arrange has built Buckets.
			LeafVisuals = new List<ISimpleNodeVisual>();

			ISimpleNodeVisual child;
			// Each link target goes through the factory, and a null result is skipped. LeafVisuals
			// can therefore be shorter than the out-link list.
			foreach (LinkModel outLink in ((INodeModel)element).getOutLinks())
			{
				child = PlotLayoutFactory.createLayoutLeaves(ChildLayoutStrategy, outLink.getTargetNode(), getKey(), NodeRenderProvider);
				if (child != null)
				{
					LeafVisuals.Add(child);
					addLeaf(child);
				}
			}
			// Added after the connector and the leaves, so gridlines draw on top of them; they
			// ignore hit tests and do not block the mouse.
			_plotArea.Children.Add(_gridlines);
			this.Content = _canvas;

			_canvas.Children.Add(_plotArea);
			_canvas.Children.Add(_border);

			// titleLabel lives inside the decorator so AdornerBehaviour can attach the
			// collapse/expand controls to it.
			_titleDecorator = new AdornerDecorator();
			_titleDecorator.Child = titleLabel;
			_canvas.Children.Add(_titleDecorator);

			_canvas.Children.Add(_xsideTitle);
			_canvas.Children.Add(_ysideTitle);
			_canvas.Children.Add(XAxis);
			_canvas.Children.Add(YAxis);

			// Entering shows the axes at full opacity; leaving starts the delayed fade again.
			this.MouseEnter += new MouseEventHandler(PlotNodeVisual_mouseEnter);
			this.MouseLeave += new MouseEventHandler(PlotNodeVisual_mouseLeave);

			// The axes and side titles fade from 1 to 0 over one second, starting one second after
			// construction.
			fadeOutAxes(new TimeSpan(0, 0, 1), new Duration(TimeSpan.FromSeconds(1.0)));

			_tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Left;
			// Does nothing unless the strategy is histo; it needs _plotArea to exist already.
			initHighlightBorder();

			Clickable = false;

			// for collapse/expand controls
			var multiCollapse = new MultiBinding()
			{
				Bindings =
				{
					new Binding("IsCollapsible") { Source = this },
					new Binding("Collapsed") { Source = this, Converter = new NotConverter() }
				},
				Converter = new AndConverter() // this gets rid of the +/- when hierarchy is first loaded
			};

			// The expand control shows whenever the node is collapsed. The collapse control needs
			// IsCollapsible and not Collapsed together, through the AND of the two bindings above.
			var expandBinding = new Binding("Collapsed") { Source = this };

			// The controls attach to titleLabel as an adorner placed outside it, to the right and
			// centred vertically.
			var clusterControls = new ClusterControlsVisual(titleLabel);
			clusterControls.SetBinding(ClusterControlsVisual.ShowCollapseControlProperty, multiCollapse);
			clusterControls.SetBinding(ClusterControlsVisual.ShowExpandControlProperty, expandBinding);
			clusterControls.OnControlClicked += OnControlClicked;
			AdornerBehaviour.SetControl(titleLabel, clusterControls);
			AdornerBehaviour.SetAdornerPlacement(titleLabel, AdornerPlacement.OutHorizontally);
			AdornerBehaviour.SetAdornerPosition(titleLabel, AdornerPosition.MiddleRight);
			// Hovering the title shows the adorner when ShowNodeControls is set; clearAdorners
			// hides it again.
			titleLabel.MouseEnter += titleLabel_MouseEnter;
			// end collapse/expand controls
		}

		/// <summary>
		/// Both branches check IsCollapsible first, so the controls cannot change a node that is
		/// not collapsible; any other event type is ignored.
		/// </summary>
		void OnControlClicked(object sender, ControlEvents e)
		{
			switch (e.EventType)
			{
				case ControlEventType.Expand:

					if (IsCollapsible)
						Collapsed = false;
					break;
				case ControlEventType.Collapse:

					if (IsCollapsible)
						Collapsed = true;
					break;
			}
		}

		void titleLabel_MouseEnter(object sender, MouseEventArgs e)
		{
			if (ShowNodeControls) AdornerBehaviour.SetShowAdorner(titleLabel, true);
		}

		/// <summary>
		/// Hides the title's control adorner; like the hover handler, it acts only while
		/// ShowNodeControls is set.
		/// </summary>
		public override void clearAdorners()
		{
			if (ShowNodeControls) AdornerBehaviour.SetShowAdorner(titleLabel, false);
		}

        // for displaying legends
        protected override void OnTooltipOpened(object sender, RoutedEventArgs e)
        {
            // When the base leaves plain string content and legends exist, the string is moved
            // into a TextBlock and stacked above the legend panel. The content is then a panel, so
            // this check fails on that content afterwards.
            base.OnTooltipOpened(sender, e);

            if (_tooltip.Content is string && Legends != null)
            {
                TextBlock blkContent = new TextBlock();
                blkContent.Text = _tooltip.Content as string;

                StackPanel panel = new StackPanel();
                panel.Children.Add(blkContent);
                panel.Children.Add(Legends);

                _tooltip.Content = panel;
            }
        }

		/// <summary>
		/// Virtual so a subclass can host leaves somewhere other than the plot area.
		/// </summary>
		protected virtual void addLeaf(ISimpleNodeVisual leaf)
		{
			_plotArea.Children.Add(leaf.getVisual());
		}

		/// <summary>
		/// Picks axis types by strategy. Plot uses a categorical x, a linear y and a white Polyline
		/// that the scatterplot layout draws through its points. Histo uses the same axes with a
		/// Line given to the stacked-histo layout as ZeroLine. Grid uses two categorical axes and
		/// no connector. Any other strategy leaves XAxis and YAxis unset.
		/// </summary>
		protected virtual void strategyInit(IPlotLayoutStrategy plotLayout, Canvas plotArea)
		{
			Shape connector;
			switch (ChildLayoutStrategy)
			{
				case ChildLayoutStrategies.plot:
					XAxis = new XAxisVisual(AxisType.Categorical);
					YAxis = new YAxisVisual(AxisType.Linear);
					XAxis.Definition = _axisdef;
					YAxis.Definition = _axisdef;
					connector = new Polyline();
					connector.Stroke = new SolidColorBrush(Colors.White);
					plotArea.Children.Add(connector);
					if (plotLayout != null)
					{
						((ScatterplotNodeLayoutStrategy)plotLayout).ConnectLine = (Polyline)connector;
					}
					break;
				case ChildLayoutStrategies.histo:
					XAxis = new XAxisVisual(AxisType.Categorical);
					YAxis = new YAxisVisual(AxisType.Linear);
					XAxis.Definition = _axisdef;
					YAxis.Definition = _axisdef;
					connector = new Line();
					connector.Stroke = new SolidColorBrush(Colors.White);
					plotArea.Children.Add(connector);
					if (plotLayout != null)
					{
						((StackedHistoLayoutStrategy)plotLayout).ZeroLine = (Line)connector;
					}
					ShowGridLines = false;
					break;
				case ChildLayoutStrategies.grid:
					XAxis = new XAxisVisual(AxisType.Categorical);
					YAxis = new YAxisVisual(AxisType.Categorical);
					XAxis.Definition = _axisdef;
					YAxis.Definition = _axisdef;
					ShowGridLines = false;
					break;
			}
			// Registers this node so the layout can call addAnnotation, which puts notes into the
			// plot area.
			if (_plotLayout != null)
			{
				_plotLayout.AnnotationHandler = this;
			}
		}

		/// <summary>
		/// Histo only. It makes a yellow band whose height is bound to the plot area's
		/// ActualHeight; arrange later sets its width to one column. Z-index 999 keeps it above the
		/// leaves, and ClipToBounds stops it drawing past the plot edge. The plot-area mouse
		/// handlers that move it are hooked here too.
		/// </summary>
		private void initHighlightBorder()
		{
			if (ChildLayoutStrategy == ChildLayoutStrategies.histo)
			{
				HighlightBorder = new System.Windows.Shapes.Rectangle();
				HighlightBorder.IsHitTestVisible = false;
				HighlightBorder.Stroke = Brushes.Yellow;
				HighlightBorder.StrokeThickness = 1.0;
				HighlightBorder.Visibility = Visibility.Collapsed;
				Binding heightBinding = new Binding("ActualHeight") { Source = _plotArea };
				HighlightBorder.SetBinding(FrameworkElement.HeightProperty, heightBinding);
				HighlightBorder.Width = _leftRightBuffer;
				_plotArea.Children.Add(HighlightBorder);
				_plotArea.ClipToBounds = true;
				Panel.SetZIndex(HighlightBorder, 999);
				_plotArea.MouseMove += new MouseEventHandler(PlotArea_MouseMove);
				_plotArea.MouseEnter += new MouseEventHandler(PlotArea_MouseEnter);
				_plotArea.MouseLeave += new MouseEventHandler(PlotArea_MouseLeave);
				_tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Left;
			}
		}

		/// <summary>
		/// Finds the column under the pointer and moves the band there. With BucketSize 40 and X =
		/// 95, bucket = 2 and left = 81. The band is set at 81 minus the stroke (1), which is 80.
		/// Legends are updated only when that column is a key in Buckets.
		/// </summary>
		private void PlotArea_MouseMove(object sender, MouseEventArgs e)
		{
			Canvas plotArea = sender as Canvas;
			if (plotArea == null) return;

			Point position = e.GetPosition(plotArea);
			// The owning node is found by walking up from the sender, and the band, axis and
			// buckets are read from it.
			PlotNodeVisual plotNode = WPFUtils.TryFindParent<PlotNodeVisual>(plotArea);
			if (plotNode == null || plotNode.XAxis == null) return;

			int bucket = (int)(position.X / plotNode.XAxis.BucketSize);
			double left = bucket * plotNode.XAxis.BucketSize + 1.0;
			Canvas.SetLeft(plotNode.HighlightBorder, left - plotNode.HighlightBorder.StrokeThickness);
			Canvas.SetTop(plotNode.HighlightBorder, 0);
			if (!plotNode.Buckets.ContainsKey(bucket)) return;

			if (plotNode.Legends != null)
			{
				// Hit-tests the pointer to find the stacked leaf directly under it; its colour
				// decides which legend item is highlighted.
				HitTestResult hit = VisualTreeHelper.HitTest(plotArea, position);
				StackedHistoLeafVisual hoveredLeaf = null;
				if (hit != null)
				{
					hoveredLeaf = WPFUtils.TryFindParent<StackedHistoLeafVisual>(hit.VisualHit);
				}

				// Only categorical ramp legends are updated. Each item is first reset, then gets a
				// subtitle from the first leaf in the hovered column whose ramp id and colour both
				// match it.
				foreach (UserControl legend in plotNode.Legends.Children)
				{
					CategoricalRampVisual ramp = legend as CategoricalRampVisual;
					if (ramp == null) continue;

					if (Legends.CategoricalRampModel.ShowValues)
					{
						// Bucket keys run from 0 to the label count minus one, so this index
						// matches a categorical label.
						ramp.Title.Content = plotNode.XAxis.CategoricalLabels[bucket];
					}
					foreach (CategoricalLegendItemVisual item in ramp.Legend.Children)
					{
						item.IsHighlighted = false;
						item.LegendItemSubTitle = null;
						item.Visibility = Visibility.Visible;
						foreach (int index in plotNode.Buckets[bucket])
						{
							// The stored index is a position in LeafVisuals, recorded when arrange
							// built Buckets.
							StackedHistoLeafVisual leaf = plotNode.LeafVisuals[index] as StackedHistoLeafVisual;
							if (leaf.BackgroundColorRamp.RampId == ramp.RampId && leaf.BackgroundColor == item.LegendItemColor)
							{
								if (_axisdef != null && _axisdef.HasYAxisDDKK)
								{
									// The value is formatted with the axis definition's YAxisDDKK
									// when it has one; otherwise the default number format is
									// used.
									item.LegendItemSubTitle = StringUtils.FormatNumber(leaf.NodeTrueSize, true, _axisdef.YAxisDDKK, true);
								}
								else
								{
									item.LegendItemSubTitle = StringUtils.FormatNumber(leaf.NodeTrueSize, true);
								}
								break;
							}
						}
						if (hoveredLeaf != null && hoveredLeaf.BackgroundColor == item.LegendItemColor)
						{
							item.IsHighlighted = true;
						}
						// When values are shown, items with no leaf in this column are collapsed,
						// so the legend lists only what the column holds.
						if (Legends.CategoricalRampModel.ShowValues && item.LegendItemSubTitle == null)
						{
							item.Visibility = Visibility.Collapsed;
						}
					}
				}
			}
		}

		private void PlotArea_MouseEnter(object sender, MouseEventArgs e)
		{
			if (HighlightBorder != null)
			{
				HighlightBorder.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Hides the band and clears each ramp's title. Item subtitles and highlights keep the
		/// values from the last mouse move.
		/// </summary>
		private void PlotArea_MouseLeave(object sender, MouseEventArgs e)
		{
			if (HighlightBorder != null)
			{
				HighlightBorder.Visibility = Visibility.Collapsed;
			}
			if (Legends != null)
			{
				foreach (UserControl legend in Legends.Children)
				{
					CategoricalRampVisual ramp = legend as CategoricalRampVisual;
					if (ramp != null)
					{
						ramp.Title.Content = null;
					}
				}
			}
		}
		#endregion

		#region properties
		/// <summary>
		/// Raised by the right-button handler with the leaf that was clicked.
		/// </summary>
		public event EventHandler<LeafNodeClickedEventArgs> LeafNodeShowContextMenu;
		/// <summary>
		/// Filled from the "background" style and used to paint the plot area.
		/// </summary>
		public Color Fill
        {
			get;
			set;
        }
        /// <summary>
        /// Assigned only in strategyInit; stays null for strategies it does not handle.
        /// </summary>
        protected XAxisVisual XAxis
        {
            get;
            private set;
        }
        protected YAxisVisual YAxis
        {
            get;
            private set;
        }

        /*
         * highlight object to differentiate categoraical buckets on the stackedhisto plot
         */
        private System.Windows.Shapes.Rectangle HighlightBorder
        {
            get;
            set;
        }
        /// <summary>
        /// Maps a column index (0 to label count minus one) to the LeafVisuals positions of the
        /// leaves whose X falls in that column. Built once, on the first full histo arrange where
        /// it is null.
        /// </summary>
        private SortedDictionary<int, List<int>> Buckets
        {
            get;
            set;
        }

        #region NodeModelMapping
        /// impacts how this node will show leaf visuals (eg. circles, histo, etc)
        public ChildLayoutStrategies ChildLayoutStrategy
        {
            get;
            private set;
        }
        /// <summary>
        /// Setting it also shows or collapses titleLabel at once.
        /// </summary>
        public bool ShowLabel
        {
            get
            {
                return _showLabel;
            }
            set { _showLabel = value; titleLabel.Visibility = ((_showLabel == true) ? Visibility.Visible : Visibility.Collapsed); }
        }

        protected List<ISimpleNodeVisual> LeafVisuals { get; private set; }
        /// <summary>
        /// Read on every full arrange to decide whether gridlines are drawn.
        /// </summary>
        public bool ShowGridLines { get; set; }

        #region axes ATTRIBUTES
        /// <summary>
        /// Empty until buildAxisLabels receives a non-empty title; arrange reserves space for the
        /// title only when this is non-empty.
        /// </summary>
        protected string XSideTitle
        {
            get;
            private set;
        }
        protected string YSideTitle
        {
            get;
            private set;
        }
        protected double AxisLabelSize
        {
            get;
            private set;
        }
        /// <summary>
        /// Font size given to both side-title labels in the constructor.
        /// </summary>
        protected double AxisTitleSize
        {
            get;
            private set;
        }
        protected bool RotateXLabels
        {
            get;
            private set;
        }
        /// <summary>
        /// Visibility the side titles receive in buildAxisLabels when their text is set.
        /// </summary>
        protected Visibility InitialLabelState
        {
            get;
            private set;
        }

        #endregion axes attributes
        #endregion NodeModelMapping
        #endregion properties
        #region layout
        #region overridden properties
        /// <summary>
        /// False because this node hosts child leaves and lays them out itself.
        /// </summary>
        public override bool IsSimple
        {
            get
            {
                return false;
            }
        }
        public bool NeedsRelativeLocation { get { return false; } }
        /// <summary>
        /// Set true in the constructor, so links attach at LinkJoint.
        /// </summary>
        public bool HasLinkJoint
        {
            get;
            protected set;
        }
        /// <summary>
        /// Point where links attach, in this node's own coordinates; arrange and arrangeCollapsed
        /// recompute it for the current Side.
        /// </summary>
        public Point LinkJoint
        {
            get;
            protected set;
        }
        public OutCodes Side
        {
            get;
            private set;
        }
        #endregion overridden properties
        #region size arrange
        /// <summary>
        /// r and theta are ignored; only the size and side are passed on.
        /// </summary>
        public void arrange(Size arrangeSize, OutCodes side, double r, double theta)
        {
            this.arrange(arrangeSize, side);
        }
        
        private Size _cachedSize;
        /// <summary>
        /// Collapsed nodes go to arrangeCollapsed. Otherwise 90% of the size minus a fixed 30 px
        /// strip forms the bordered plot. For 300 by 200 with no side titles and stroke 1, the node
        /// is 240 by 150 and the plot is 238 by 148. XAxis then gets area (1, 150, 238, 30) and
        /// YAxis gets (240, 1, 30, 148). The remaining 10% holds the title and side titles.
        /// </summary>
        public virtual void arrange(Size arrangeSize, OutCodes side)
        {
            //calculate the size of axes and arrange accordingly. eg, genoTop.dy=20px; calculate plotArea.dy=277-31-20=226px; genoBottom.dy=31px
            Side = side;
            _cachedSize = arrangeSize;
            
            if (Collapsed)
            {
                arrangeCollapsed(arrangeSize, side);
                
            }
            else
            {
                // for external labels
                double plotProportion = 0.9;
                double fixedHeight = 30.0;
                double fixedWidth = 30.0;

                // important measurements for all hosting coordinate systems
                /*        y
				 *        ^
				 *        |
				 *        |
				 *        |
				 *        +----------> x
				 */
                // first get the width and height of our _plotarea. which is our node
                // the size of a leaf node (includes axes and axis-labels [eg. "20%", "25%"... for X/Y axis])
                double nodeWidth = arrangeSize.Width * plotProportion - fixedWidth;
                double nodeHeight = arrangeSize.Height * plotProportion - fixedHeight;

                // x-axis title that spans the length of the x-axis below the label
                // this gets mapped to x-right ordinates coor, minus x-plot ordinates.
                double xSideTitleWidth = 0;
                // A side title takes its DesiredSize from the last measure pass, out of the plot
                // height (x title) or width (y title).
                if (XSideTitle.Length > 0)
                {
                    nodeHeight -= _xsideTitle.DesiredSize.Height;
                    xSideTitleWidth = _xsideTitle.DesiredSize.Width;
                }

                double ySideTitleHeight = 0;
                if (YSideTitle.Length > 0)
                {
                    nodeWidth -= _ysideTitle.DesiredSize.Width;
                    ySideTitleHeight = _ysideTitle.DesiredSize.Height;
                }

                double plotWidth = nodeWidth - _border.StrokeThickness * 2;
                double plotHeight = nodeHeight - _border.StrokeThickness * 2;

                // set dimensions so we never get null errors. esp during hierarchical nodes
                // eg. +-------+ -> +--+-+ 
                {
                    // Values below zero become 1, so later sizes and divisions never see a
                    // negative size when a node is squeezed very small.
                    if (nodeWidth < 0) nodeWidth = 1;
                    if (nodeHeight < 0) nodeHeight = 1;
                    if (plotWidth < 0) plotWidth = 1;
                    if (plotHeight < 0) plotHeight = 1;
                }

                this.Width = arrangeSize.Width;
                this.Height = arrangeSize.Height;
                _canvas.Width = arrangeSize.Width;
                _canvas.Height = arrangeSize.Height;

                // A plot under 20 px in either direction hides the plot area, side titles and
                // axes, and leaves the axis areas unchanged.
                bool tooSmall = (plotWidth < 20) || (plotHeight < 20);

                _border.Width = nodeWidth;
                _border.Height = nodeHeight;
                _plotArea.Width = plotWidth;
                _plotArea.Height = plotHeight;

                if (!tooSmall)
                {
                    // need to differentiate between plot proportions. as some may share the same axis.
                    XAxis.AxisArea = new Rect(_border.StrokeThickness, nodeHeight, plotWidth, fixedHeight);
                    YAxis.AxisArea = new Rect(nodeWidth, _border.StrokeThickness, fixedWidth, plotHeight);
                }

                // dimensions of the outlink origin
                double titleHeight = titleLabel.DesiredSize.Height + 1.0;
                Point linkJoint = new Point();

                // The joint sits on the border edge named by the case. Bottom puts it at the top
                // centre, Top at the bottom centre, Left at the right edge middle and Right at the
                // left edge middle; None keeps (0, 0). With node 240 by 150 and titleHeight 21,
                // Bottom gives (120, 22) and Left gives (240, 96).
                switch (side)
                {
                    case OutCodes.Bottom:
                        linkJoint.X = nodeWidth / 2;
                        linkJoint.Y = titleHeight + _border.StrokeThickness;
                        break;
                    case OutCodes.Left:
                        linkJoint.X = nodeWidth;
                        linkJoint.Y = titleHeight + nodeHeight / 2;
                        break;
                    case OutCodes.Right:
                        linkJoint.X = _border.StrokeThickness;
                        linkJoint.Y = titleHeight + nodeHeight / 2;
                        break;
                    case OutCodes.Top:
                        linkJoint.X = nodeWidth / 2;
                        linkJoint.Y = titleHeight + nodeHeight + _border.StrokeThickness; 
                        break;
                    default:
                        break;
                }

                LinkJoint = linkJoint;

                if (tooSmall)
                {
                    _plotArea.Visibility = System.Windows.Visibility.Collapsed;
                    _xsideTitle.Visibility = System.Windows.Visibility.Collapsed;
                    _ysideTitle.Visibility = System.Windows.Visibility.Collapsed;
                    XAxis.Visibility = System.Windows.Visibility.Collapsed;
                    YAxis.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    _plotArea.Visibility = System.Windows.Visibility.Visible;
                    _xsideTitle.Visibility = System.Windows.Visibility.Visible;
                    _ysideTitle.Visibility = System.Windows.Visibility.Visible;
                    XAxis.Visibility = System.Windows.Visibility.Visible;
                    YAxis.Visibility = System.Windows.Visibility.Visible;

                    // The layout receives the leaves and axes again only after a style change.
                    // Later arranges only call resizePlot.
                    if (_plotLayout != null && dirtyLayoutStructure)
                    {
                        // parent may be inside a visible/hidden visual so any scatterplot leaves should reflect it.
                        _plotLayout.updateData(LeafVisuals, XAxis, YAxis);
                        dirtyLayoutStructure = false;
                    }

                    Canvas.SetTop(_titleDecorator, 0);
                    Canvas.SetLeft(_titleDecorator, 0);

                    // set plot and borders dimensions
                    Canvas.SetLeft(XAxis, _border.StrokeThickness);
                    Canvas.SetTop(XAxis, nodeHeight + titleHeight);

                    Canvas.SetLeft(YAxis, nodeWidth);
                    Canvas.SetTop(YAxis, titleHeight + _border.StrokeThickness);

                    Canvas.SetTop(_border, titleHeight);
                    Canvas.SetLeft(_border, 0);
                    Canvas.SetTop(_plotArea, titleHeight + _border.StrokeThickness);
                    Canvas.SetLeft(_plotArea, _border.StrokeThickness);

                    // Centres the x title under the axis strip. With nodeWidth 240, a title 60
                    // wide and stroke 1, left is 91.
                    Canvas.SetLeft(_xsideTitle, (nodeWidth - xSideTitleWidth)/2 + _border.StrokeThickness);
                    Canvas.SetTop(_xsideTitle, nodeHeight + fixedHeight);

                    // The y title sits right of the 30 px y-axis strip, centred on the node
                    // height.
                    Canvas.SetLeft(_ysideTitle, nodeWidth + fixedWidth);
                    Canvas.SetTop(_ysideTitle, (nodeHeight - ySideTitleHeight)/2 + _border.StrokeThickness);

                    _gridlines.Children.Clear();
                    if (_plotLayout !=null)  // APi CHARTS do not have a plot layout
                    {
                        // Places the leaves in the newly sized plot area.
                        _plotLayout.resizePlot(_minNormalizedSize, XAxis, YAxis);
                    }
                    if (this.ChildLayoutStrategy == ChildLayoutStrategies.histo && HighlightBorder != null)
                    {
                        // Each leaf falls into a column by X divided by BucketSize; with
                        // BucketSize 40, X = 85 goes to column 2. Leaves past the last labelled
                        // column get no key and are left out.
                        if (Buckets == null) 
                        {
                            // calculate which nodevisual are in buckets. and do they fit if theres too many cols
                            Buckets = new SortedDictionary<int, List<int>>(); // {column, [nodesIndices]}
                            for (int i = 0; i < XAxis.CategoricalLabels.Count; i++)
                            {
                                Buckets[i] = new List<int>();
                            }
                            foreach (ISimpleNodeVisual nodeVis in LeafVisuals)
                            {
                                int bucket = (int)(nodeVis.getLocation().X / XAxis.BucketSize);
                                List<int> indices;
                                if (Buckets.TryGetValue(bucket, out indices))
                                {
                                    indices.Add(LeafVisuals.IndexOf(nodeVis));
                                    Buckets[bucket] = indices;
                                }
                            }
                        }
                        // The band is exactly one column wide, so the left positions set in
                        // PlotArea_MouseMove line up with columns.
                        HighlightBorder.Width = XAxis.BucketSize;
                    }
                    
                    if (this.ShowGridLines)
                    {
                        // x axis
                        List<double> ticks;
                        List<double> dimensions;
                        // Ticks are scaled by the plot size. A tick of 0.25 on a plot 238 wide
                        // puts the line at x = 59.5.
                        XAxis.getTicks(out ticks, out dimensions);
                        for (int i = 0; i < ticks.Count; i++)
                        {
                            System.Windows.Shapes.Line line = new System.Windows.Shapes.Line();
                            line.X1 = plotWidth * ticks[i];
                            line.X2 = plotWidth * ticks[i];
                            // Lines stop 1 px short of each edge. Every line gets its own brush,
                            // and all lines are dark grey at 0.3 px.
                            line.Y1 = 1; // circumvent the border
                            line.Y2 = plotHeight - 1;

                            line.Stroke = new SolidColorBrush(Colors.DarkGray);
                            line.StrokeThickness = 0.3;
                            _gridlines.Children.Add(line);
                        }

                        YAxis.getTicks(out ticks, out dimensions);
                        for (int i = 1; i < ticks.Count; i++) // start from 1 to avoid adding a line over the 0 line.
                        {
                            System.Windows.Shapes.Line line = new System.Windows.Shapes.Line();
                            line.X1 = 1; // circumvent the border
                            line.X2 = plotWidth - 1;
                            line.Y1 = plotHeight * ticks[i];
                            line.Y2 = plotHeight * ticks[i];

                            line.Stroke = new SolidColorBrush(Colors.DarkGray);
                            line.StrokeThickness = 0.3;
                            _gridlines.Children.Add(line);
                        }
                    }
                }
            }
            
        }
        /// <summary>
        /// Uses the static radius, which is initialised before any instance field, so the collapsed
        /// size is 24 by 19.
        /// </summary>
        private Size _collapsedSize = new Size(2 * _collapsedRadius + 10, 2 * _collapsedRadius + 5);
        private static double _collapsedRadius = 7.0;
        /// <summary>
        /// Shrinks the border to a 14 by 14 circle and centres it at (x, y) toward the parent. The
        /// link joint goes on the circle edge facing the parent, and the title goes above the
        /// circle. For Top and a 24 by 19 size, x = 12 and y = 7, the joint is (12, 14) and the
        /// border sits at (5, 0). None is treated like Bottom.
        /// </summary>
        private void arrangeCollapsed(Size arrangeSize, OutCodes side)
        {
            double circleDim = _collapsedRadius;
            _border.Width = 2 * circleDim;
            _border.Height = 2 * circleDim;

            double x = 0;
            double y = 0;
            switch (side)
            {
                case OutCodes.Top:
                    x = arrangeSize.Width / 2;
                    y = arrangeSize.Height - circleDim - _topBottomBuffer;
                    LinkJoint = new Point(x, y + circleDim);

                    Canvas.SetLeft(_titleDecorator, x - titleLabel.DesiredSize.Width / 2);
                    Canvas.SetTop(_titleDecorator, y - circleDim - titleLabel.DesiredSize.Height);
                    break;
                case OutCodes.Left:
                    x = arrangeSize.Width - circleDim - _leftRightBuffer;
                    y = arrangeSize.Height / 2;
                    LinkJoint = new Point(x + circleDim, y);

                    Canvas.SetLeft(_titleDecorator, arrangeSize.Width - titleLabel.DesiredSize.Width - _leftRightBuffer);
                    Canvas.SetTop(_titleDecorator, y - circleDim - titleLabel.DesiredSize.Height);
                    break;
                case OutCodes.Right:
                    x = circleDim + _leftRightBuffer;
                    y = arrangeSize.Height / 2;
                    LinkJoint = new Point(x - circleDim, y);

                    Canvas.SetLeft(_titleDecorator, _leftRightBuffer);
                    Canvas.SetTop(_titleDecorator, y - circleDim - titleLabel.DesiredSize.Height);
                    break;
                case OutCodes.None:
                case OutCodes.Bottom:
                    x = arrangeSize.Width / 2;
                    y = circleDim + titleLabel.DesiredSize.Height + _topBottomBuffer;
                    LinkJoint = new Point(x, y - circleDim);

                    Canvas.SetLeft(_titleDecorator, x - titleLabel.DesiredSize.Width / 2);
                    Canvas.SetTop(_titleDecorator, 0);
                    break;
            }
            Canvas.SetTop(_border, y - circleDim);
            Canvas.SetLeft(_border, x - circleDim);

            this.Width = arrangeSize.Width;
            this.Height = arrangeSize.Height;
            _canvas.Width = arrangeSize.Width;
            _canvas.Height = arrangeSize.Height;
        }
        #endregion size arrange
        #endregion layout
        #region styles
        #region appliers
        /// <summary>
        /// Each leaf's model is looked up from its element in modelMap, falling back to
        /// defaultModel. Leaves with no model keep their style. The dirty flag makes the next
        /// arrange rerun updateData.
        /// </summary>
        public virtual void applySubProperties(Dictionary<string, BaseVisualModel> modelMap, Dictionary<string, BaseVisualModel> linkModelMap, BaseVisualModel defaultModel, BaseVisualModel defaultLinkModel)
        {
            BaseVisualModel visMod;
            foreach (ISimpleNodeVisual leaf in LeafVisuals)
            {
                visMod = BaseChartVisualModel.getVisualModel(leaf.getElement(), modelMap, defaultModel);
                if (visMod != null)
                {
                    leaf.applyProperties(visMod);
                }
            }

            dirtyLayoutStructure = true;
        }
        /// <summary>
        /// Each key is applied only when the model has it. bordercolor and borderthickness also go
        /// to both axes and the subclass hooks, so XAxis and YAxis must already exist.
        /// </summary>
        public override void applyProperties(BaseVisualModel model)
        {
            base.applyProperties(model);
			object v;
            if (model.getPropertyValue<Object>("bordercolor", out v))
            {
                _border.Stroke = new SolidColorBrush((Color)v);
				XAxis.AxisLineStroke = _border.Stroke;
				YAxis.AxisLineStroke = _border.Stroke;
                updateInnerLineColor(_border.Stroke);
            }
			if (model.getPropertyValue<Object>("borderthickness", out v))
			{
				this.BorderThickness = new Thickness((double)v);
				_border.StrokeThickness = (double)v;
				XAxis.AxisLineThickness = (double)v;
				YAxis.AxisLineThickness = (double)v;
                updateInnerLineThickness((double)v);
			}
			if (model.getPropertyValue<Object>("background", out v))
            {
                Fill = (Color)v;
				_plotArea.Background = new SolidColorBrush(Fill);
            }

            List<TextFormat> txts;
            string txt;
            // Placeholders in the label are replaced through the main model against this element
            // and LookupTable. Formatting runs are collected into txts for setTitle.
            if (model.getPropertyValue<Object>("nodelabel", out v))
            {
				txts = new List<TextFormat>();
				txt = model.Model.MainModel.ReplaceText(v.ToString(), getElement(), LookupTable, true, txts);
                setTitle(txt, txts);
			}
			if (model.getPropertyValue<Object>("nodesize", out v))
			{
				double sideLength = double.Parse(v.ToString());
			}
			if (model.getPropertyValue<Object>("minnormleafsize", out v))
			{
				_minNormalizedSize = double.Parse(v.ToString());
			}
			if (model.getPropertyValue<Object>("showlabel", out v))
			{
				ShowLabel = bool.Parse(v.ToString());
			}
            Color rgb;
            if (model.getPropertyValue<Color>("titletextcolor", out rgb))
            {
                TitleColor = rgb;
            }
            // Stores the definition, gives it to both axes and rebuilds their labels from it.
            AxisDefinition xy;
            if (model.getPropertyValue<AxisDefinition>("axisconfig", out xy))
            {
                _axisdef = xy;
                // transfer x/yaxis objects from _plotVisual to here or vice versa (to use axis)
                if (XAxis != null)
                {
                    XAxis.Definition = _axisdef;
                }
                if (YAxis != null)
                {
                    YAxis.Definition = _axisdef;
                }
                
				buildAxisLabels(_axisdef);
			}
		}
        /// <summary>
        /// Empty hooks a subclass overrides to restyle its own inner lines when border thickness or
        /// colour changes.
        /// </summary>
        protected virtual void updateInnerLineThickness(double p) { }
        protected virtual void updateInnerLineColor(Brush brush) { }
        /// <summary>
        /// Clears both label lists and refills them only for categorical axes. A side title changes
        /// only when the new one is non-empty, so an empty value keeps the previous title.
        /// </summary>
        protected virtual void buildAxisLabels(AxisDefinition axisdef)
        {
            XAxis.CategoricalLabels.Clear();
            YAxis.CategoricalLabels.Clear();

            XAxis.TextColor = axisdef.LabelColor;
            YAxis.TextColor = axisdef.LabelColor;

            RotateXLabels = true;

            if (XAxis.Type == AxisType.Categorical)
            {
                readCategoricalLabels(axisdef.XLabelTable, axisdef.XLabelIndex, axisdef.XLabelValue, XAxis.CategoricalLabels);
            }
            if (YAxis.Type == AxisType.Categorical)
            {
                readCategoricalLabels(axisdef.YLabelTable, axisdef.YLabelIndex, axisdef.YLabelValue, YAxis.CategoricalLabels);
            }

            if (axisdef.XSideTitle != null && axisdef.XSideTitle.Length > 0)
            {
                _xsideTitle.Content = axisdef.XSideTitle;
                _xsideTitle.Foreground = new SolidColorBrush(axisdef.LabelColor);
                _xsideTitle.Visibility = InitialLabelState;
                XSideTitle = axisdef.XSideTitle;
            }
            if (axisdef.YSideTitle != null && axisdef.YSideTitle.Length > 0)
            {
                _ysideTitle.Content = axisdef.YSideTitle;
                _ysideTitle.Foreground = new SolidColorBrush(axisdef.LabelColor);
                _ysideTitle.Visibility = InitialLabelState;
                YSideTitle = axisdef.YSideTitle;
            }
        }
        /// <summary>
        /// Leaves the list untouched when the table or label column is missing. If an index column
        /// exists and every row has a non-null index, labels follow the ascending integer index:
        /// rows (2,"b"), (0,"a"), (1,"c") give a, c, b. A null index anywhere switches to row
        /// order. Null labels stay as null entries, so positions still match columns.
        /// </summary>
        private void readCategoricalLabels(string tableName, string indexCol, string labelCol, List<string> labelList)
        {
            if (tableName == null || tableName.Length == 0) return;

            DataTable table = VModel.Model.MainModel.GetTable(tableName);
            if (table == null) return;

            if (labelCol == null || labelCol.Length == 0 || !table.Columns.Contains(labelCol)) return;

            DataColumn labelColumn = table.Columns[labelCol];

            bool noSort = true;

            if (indexCol != null && indexCol.Length != 0 && table.Columns.Contains(indexCol))
            {
                noSort = false;
                SortedList<int, string> sortLabel = new SortedList<int, string>();
                DataColumn indexColumn = table.Columns[indexCol];

                foreach (DataRow row in table.Rows)
                {
                    object indexValue = row[indexColumn];
                    if (System.DBNull.Value.Equals(indexValue)) { noSort = true; break; }

                    object labelValue = row[labelColumn];
                    if (System.DBNull.Value.Equals(labelValue)) { labelValue = null; }

                    // The index column must hold int values to unbox; SortedList.Add throws if two
                    // rows share an index.
                    sortLabel.Add((int)indexValue, (string)labelValue);
                }
                if (!noSort)
                {
                    foreach (int index in sortLabel.Keys)
                    {
                        labelList.Add(sortLabel[index]);
                    }
                }
            }
            if (noSort)
            {

                foreach (DataRow row in table.Rows)
                {
                    object labelValue = row[labelColumn];
                    if (System.DBNull.Value.Equals(labelValue)) { labelValue = null; }

                    labelList.Add((string)labelValue);
                }
            }
        }
        #endregion appliers
        #endregion styles
        #region TitleLabel nudging
        protected override ParsingRichTextBlock createTitleLabel()
        {
            ParsingRichTextBlock titleLabel = base.createTitleLabel();
            titleLabel.FontWeight = FontWeights.Bold;
            return titleLabel;
        }
        #endregion TitleLabel nudging
        #region fading/opacity
        /// <summary>
        /// One animation is shared by all four elements. Because From is 1, each snaps to full
        /// opacity and then fades. The held end value keeps them at 0 until mouse enter removes the
        /// animation.
        /// </summary>
        private void fadeOutAxes(TimeSpan delay, Duration duration)
        {
            DoubleAnimation fadeOutAnimation = new DoubleAnimation();
            fadeOutAnimation.From = 1.0;
            fadeOutAnimation.To = 0.0;
            fadeOutAnimation.Duration = duration;
            fadeOutAnimation.BeginTime = delay;

            // fade them out slowly
            XAxis.BeginAnimation(UIElement.OpacityProperty, fadeOutAnimation);
            YAxis.BeginAnimation(UIElement.OpacityProperty, fadeOutAnimation);
            _xsideTitle.BeginAnimation(UIElement.OpacityProperty, fadeOutAnimation);
            _ysideTitle.BeginAnimation(UIElement.OpacityProperty, fadeOutAnimation);
        }

        /// <summary>
        /// Removing the animation with null is needed before setting Opacity; otherwise the held
        /// animated value would hide the local value of 1.
        /// </summary>
        private void PlotNodeVisual_mouseEnter(object sender, MouseEventArgs e)
        {
            // show the axes
            XAxis.BeginAnimation(UIElement.OpacityProperty, null);
            XAxis.Opacity = 1.0;
            YAxis.BeginAnimation(UIElement.OpacityProperty, null);
            YAxis.Opacity = 1.0;
            _xsideTitle.BeginAnimation(UIElement.OpacityProperty, null);
            _xsideTitle.Opacity = 1.0;
            _ysideTitle.BeginAnimation(UIElement.OpacityProperty, null);
            _ysideTitle.Opacity = 1.0;
        }
        private void PlotNodeVisual_mouseLeave(object sender, MouseEventArgs e)
        {
            fadeOutAxes(new TimeSpan(0, 0, 1), new Duration(TimeSpan.FromSeconds(1.0)));
        }
        #endregion fading/opacity
        #region overridden methods
        /// <summary>
        /// Removes the handlers added in the constructor and initHighlightBorder, lets the plot
        /// layout clean up, and detaches from the cluster controls if the title still has them.
        /// </summary>
        public override void cleanUp()
        {
            base.cleanUp();

            // unhook events
            this.MouseEnter -= new System.Windows.Input.MouseEventHandler(PlotNodeVisual_mouseEnter);
            this.MouseLeave -= new System.Windows.Input.MouseEventHandler(PlotNodeVisual_mouseLeave);
            this.PreviewMouseRightButtonDown -= new System.Windows.Input.MouseButtonEventHandler(PlotNodeVisual_PreviewMouseRightButtonDown);

            if (_plotLayout != null)
            {
                _plotLayout.cleanUp();
            }

            _tooltip.Opened -= OnTooltipOpened;

            _plotArea.MouseLeave -= PlotArea_MouseLeave;
            _plotArea.MouseMove -= PlotArea_MouseMove;
            _plotArea.MouseEnter -= PlotArea_MouseEnter;

            var control = NodeLinkChart.Adorners.AdornerBehaviour.GetControl(titleLabel);
            if(control != null && control is ClusterControlsVisual)
            {
                var clusterControlsVisual = (ClusterControlsVisual)control;
                clusterControlsVisual.OnControlClicked -= OnControlClicked;
            }
        }
        /// <summary>
        /// Callback from the plot layout; each note is added to the plot area above what is already
        /// there.
        /// </summary>
        public void addAnnotation(FrameworkElement note)
        {
            _plotArea.Children.Add(note);
        }
        /// <summary>
        /// Acts only when the sender is a leaf visual; the event is raised with this node as sender
        /// and the leaf in the arguments.
        /// </summary>
        private void PlotNodeVisual_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
			ISimpleNodeVisual sender2 = sender as ISimpleNodeVisual;
			if (sender2 == null) return;
            if (LeafNodeShowContextMenu != null)
            {
                LeafNodeShowContextMenu(this, new LeafNodeClickedEventArgs(sender2));
            }
        }
        #endregion overridden methods

		#region collapse
		
		public override Size CollapsedSize
		{
			get { return _collapsedSize; }
		}

		protected override void onCollapsedChanged(bool collapsed)
		{
			base.onCollapsedChanged(collapsed);
		}

		/// <summary>
		/// When collapsing, the plot fades for 0.3 s (or 0 s when collapsing all), and that delay
		/// is passed back through timeToCompleteSec. Then the border moves and shrinks to the 14 px
		/// circle while the title moves outward, with targets chosen by Side. When expanding, the
		/// border and title move back at once and the border grows starting at the delay the caller
		/// passed in.
		/// </summary>
		public override void prelayoutCollapseAnimate(Storyboard collapseBoard, Duration mainAnimTime, double zoneDim, bool collapseAll, ref double timeToCompleteSec)
		{
			if (Collapsed)
			{
				timeToCompleteSec = collapseAll ? 0 : 0.3;
				// With Collapsed already true, this hides the axes and side titles at once. The
				// returned animation then fades the plot from 1 to 0, and its completion collapses
				// the plot area.
				DoubleAnimation fadeOut = fadeOutPlot(timeToCompleteSec, true); 
					Storyboard.SetTargetProperty(fadeOut, new PropertyPath(UIElement.OpacityProperty));
					Storyboard.SetTarget(fadeOut, _plotArea);
					collapseBoard.Children.Add(fadeOut);
				double x = Canvas.GetLeft(_border);
				double y = Canvas.GetTop(_border);
				// On the Left side and not collapsing all, the circle moves to the node's right
				// edge: for Width 300 that is 300 - 14 - 10 = 276. Every other case moves it to 7.
				DoubleAnimation xTrans = new DoubleAnimation
				{
					From = x,
					To = Side == OutCodes.Left ? (collapseAll ? 0 : this.Width - 2 * _collapsedRadius - _leftRightBuffer) : _collapsedRadius,
					Duration = mainAnimTime,
					FillBehavior = FillBehavior.HoldEnd,
					BeginTime = TimeSpan.FromSeconds(timeToCompleteSec)
				};
				DoubleAnimation yTrans = new DoubleAnimation
				{
					From = y,
					To = Side == OutCodes.Top ? (collapseAll ? 0 : this.Height - 2*_collapsedRadius - _topBottomBuffer) : (Side == OutCodes.Bottom ? _topBottomBuffer + 2*_collapsedRadius : _collapsedRadius / 2),
					Duration = mainAnimTime,
					FillBehavior = FillBehavior.HoldEnd,
					BeginTime = TimeSpan.FromSeconds(timeToCompleteSec)
				};
					Storyboard.SetTargetProperty(xTrans, new PropertyPath(Canvas.LeftProperty));
					Storyboard.SetTarget(xTrans, _border);
					collapseBoard.Children.Add(xTrans);
					Storyboard.SetTargetProperty(yTrans, new PropertyPath(Canvas.TopProperty));
					Storyboard.SetTarget(yTrans, _border);
					collapseBoard.Children.Add(yTrans);

				// squish the region
				DoubleAnimation width = new DoubleAnimation()
				{
					To = 2 * _collapsedRadius,
					Duration = mainAnimTime,
					FillBehavior = FillBehavior.Stop,
					BeginTime = TimeSpan.FromSeconds(timeToCompleteSec)
				};
				DoubleAnimation height = new DoubleAnimation()
				{
					To = 2 * _collapsedRadius,
					Duration = mainAnimTime,
					FillBehavior = FillBehavior.Stop,
					BeginTime = TimeSpan.FromSeconds(timeToCompleteSec)
				};
					Storyboard.SetTargetProperty(width, new PropertyPath(FrameworkElement.WidthProperty));
					Storyboard.SetTarget(width, _border);
					collapseBoard.Children.Add(width);
					Storyboard.SetTargetProperty(height, new PropertyPath(FrameworkElement.HeightProperty));
					Storyboard.SetTarget(height, _border);
					collapseBoard.Children.Add(height);

				// move the title to the external location
				x = Canvas.GetLeft(_titleDecorator);
				y = Canvas.GetTop(_titleDecorator);
				// The title moves beside the circle: right-aligned for Left, at 7 for Right,
				// otherwise centred on a point 14 px in.
				DoubleAnimation titleX = new DoubleAnimation
				{
					From = x,
					To = Side == OutCodes.Left ? (collapseAll ? -_titleDecorator.DesiredSize.Width + _leftRightBuffer
					   : this.Width - _titleDecorator.DesiredSize.Width - _leftRightBuffer) :
					   Side == OutCodes.Right ? _collapsedRadius : -_titleDecorator.DesiredSize.Width / 2  + 2*_collapsedRadius,
					Duration = mainAnimTime,
					FillBehavior = FillBehavior.HoldEnd,
					BeginTime = TimeSpan.FromSeconds(timeToCompleteSec)
				};
				DoubleAnimation titleY = new DoubleAnimation
				{
					From = y,
					To = Side == OutCodes.Top ? (collapseAll ? -_titleDecorator.DesiredSize.Height : this.Height - 2*_collapsedRadius - _topBottomBuffer - _titleDecorator.DesiredSize.Height) :
					   (Side == OutCodes.Bottom ? 0 : -_titleDecorator.DesiredSize.Height + _collapsedRadius / 2),
					Duration = mainAnimTime,
					FillBehavior = FillBehavior.HoldEnd,
					BeginTime = TimeSpan.FromSeconds(timeToCompleteSec)
				};
					Storyboard.SetTargetProperty(titleX, new PropertyPath(Canvas.LeftProperty));
					Storyboard.SetTarget(titleX, _titleDecorator);
					collapseBoard.Children.Add(titleX);
					Storyboard.SetTargetProperty(titleY, new PropertyPath(Canvas.TopProperty));
					Storyboard.SetTarget(titleY, _titleDecorator);
					collapseBoard.Children.Add(titleY);

			} else
			{// expand
			 // move the border back into place
				double x = Canvas.GetLeft(_border);
				double y = Canvas.GetTop(_border);
				DoubleAnimation xTrans = new DoubleAnimation
				{
					From = x,
					To = 0,
					Duration = mainAnimTime,
					FillBehavior = FillBehavior.HoldEnd,
					BeginTime = TimeSpan.FromSeconds(0)
				};
				DoubleAnimation yTrans = new DoubleAnimation
				{
					From = y,
					To = _titleDecorator.DesiredSize.Height, // starts way too high.
					Duration = mainAnimTime,
					FillBehavior = FillBehavior.HoldEnd,
					BeginTime = TimeSpan.FromSeconds(0)
				};
				Storyboard.SetTargetProperty(xTrans, new PropertyPath(Canvas.LeftProperty));
				Storyboard.SetTarget(xTrans, _border);
				collapseBoard.Children.Add(xTrans);
				Storyboard.SetTargetProperty(yTrans, new PropertyPath(Canvas.TopProperty));
				Storyboard.SetTarget(yTrans, _border);
				collapseBoard.Children.Add(yTrans);

				// squish the region, actually expanding it
				DoubleAnimation width = new DoubleAnimation()
				{
					To = _plotArea.Width,
					Duration = mainAnimTime,
					FillBehavior = FillBehavior.Stop,
					BeginTime = TimeSpan.FromSeconds(timeToCompleteSec)
				};
				DoubleAnimation height = new DoubleAnimation()
				{
					To = _plotArea.Height,
					Duration = mainAnimTime,
					FillBehavior = FillBehavior.Stop,
					BeginTime = TimeSpan.FromSeconds(timeToCompleteSec)
				};
				Storyboard.SetTargetProperty(width, new PropertyPath(FrameworkElement.WidthProperty));
				Storyboard.SetTarget(width, _border);
				collapseBoard.Children.Add(width);
				Storyboard.SetTargetProperty(height, new PropertyPath(FrameworkElement.HeightProperty));
				Storyboard.SetTarget(height, _border);
				collapseBoard.Children.Add(height);

				// move the title back to the top left
				x = Canvas.GetLeft(_titleDecorator);
				y = Canvas.GetTop(_titleDecorator);
				DoubleAnimation titleX = new DoubleAnimation
				{
					From = x,
					To = 0,
					Duration = mainAnimTime,
					FillBehavior = FillBehavior.HoldEnd,
					BeginTime = TimeSpan.FromSeconds(0)
				};
				DoubleAnimation titleY = new DoubleAnimation
				{
					From = y,
					To = 0,
					Duration = mainAnimTime,
					FillBehavior = FillBehavior.HoldEnd,
					BeginTime = TimeSpan.FromSeconds(0)
				};
				Storyboard.SetTargetProperty(titleX, new PropertyPath(Canvas.LeftProperty));
				Storyboard.SetTarget(titleX, _titleDecorator);
				collapseBoard.Children.Add(titleX);
				Storyboard.SetTargetProperty(titleY, new PropertyPath(Canvas.TopProperty));
				Storyboard.SetTarget(titleY, _titleDecorator);
				collapseBoard.Children.Add(titleY);
			}
		}

		/// <summary>
		/// Collapsed nodes add nothing and return false. Expanded nodes add a 0.3 s fade-in of the
		/// plot area and return true.
		/// </summary>
		public override bool postlayoutCollapseAnimate(Storyboard postCollapse)
		{
			if (Collapsed)
			{
				return false;
			}
			else
			{// fade in
				double aniTime = 0.3;
				var fadeOut = fadeOutPlot(aniTime, false);
				Storyboard.SetTargetProperty(fadeOut, new PropertyPath(UIElement.OpacityProperty));
				Storyboard.SetTarget(fadeOut, _plotArea);
				postCollapse.Children.Add(fadeOut);
				return true;
			}
		}
		/// <summary>
		/// Visibility and a matching opacity are set at once from Collapsed, before the animation
		/// plays. Because FillBehavior is Stop, opacity returns to that local value afterwards.
		/// Only fade-outs get the completion handler.
		/// </summary>
		private DoubleAnimation fadeOutPlot(double aniTime, bool fadeOut)
		{
			DoubleAnimation fadeOutAnimation = new DoubleAnimation();
			fadeOutAnimation.From = fadeOut ? 1.0 : 0.0;
			fadeOutAnimation.To = fadeOut ? 0.0 : 1.0;
			fadeOutAnimation.Duration = new Duration(TimeSpan.FromSeconds(aniTime));
			fadeOutAnimation.FillBehavior = FillBehavior.Stop;

			if (Collapsed)
			{
				_plotArea.Opacity = 0;
				_xsideTitle.Visibility = Visibility.Hidden;
				_ysideTitle.Visibility = Visibility.Hidden;
				XAxis.Visibility = Visibility.Hidden;
				YAxis.Visibility = Visibility.Hidden;
			}
			else
			{
				_plotArea.Opacity = 1;
				_plotArea.Visibility = Visibility.Visible;
				_xsideTitle.Visibility = Visibility.Visible;
				_ysideTitle.Visibility = Visibility.Visible;
				XAxis.Visibility = Visibility.Visible;
				YAxis.Visibility = Visibility.Visible;
			}

			if (fadeOut) fadeOutAnimation.Completed += fade_Completed;
			return fadeOutAnimation;
		}

		/// <summary>
		/// The sender is the animation's clock, so the handler detaches from that clock. The plot
		/// area is collapsed only if the node is still collapsed when the fade ends.
		/// </summary>
		void fade_Completed(object sender, EventArgs args)
		{
			if (Collapsed)
				_plotArea.Visibility = Visibility.Collapsed;
			((AnimationClock)sender).Completed -= fade_Completed;
		}
		#endregion collapse
	}
}
