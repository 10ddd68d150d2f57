/*
 * Hosts a cluster chart in the middle column of a three-column Grid, and when a node is expanded
 * it shows an expanded-node chart in the left or right column by animating that column's width.
 * The cluster chart's ExpandNode event drives the flow: the handler either collapses the panel or
 * calls showExpansion, which picks a side, then creates, swaps or cross-fades the expanded chart.
 * updatePanelSizes and resizePanelSize animate the column widths. When an animation ends, a
 * connector path is drawn on a canvas under the charts, from the expanded node to the panel. The
 * visual model's ExpandedNodeId, _lastExpandedNode, _expandedNodeChart and the connector fields
 * are shared state that these steps keep in step. Events from both inner charts are raised again
 * through the container's own events, with the original sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

using NodeLinkChart.Layout;
using NodeLinkChart.Layout.ClusterChart;
using NodeLinkChart.Model;
using NodeLinkChart.Model.ClusterChart;

using CommonWPF;

namespace NodeLinkChart.Visual.ClusterChart
{
    /// <summary>
    /// container for the cluster cahrt animates the opening and closing of the expanded node chart.
    /// </summary>
    public class ClusterChartContainer : Grid, INodeLinkVisual
    {
        // duration of the panel animations in seconds.
        private const double ANIM_TIME = 0.5;

        // container for the cluster chart.
        private Viewbox _chartBox;
        // the current cluster chart in use.
        private INodeLinkVisual _clusterChart;
        // expanded node chart, if non-null, expected to contain the expanded node.
        private INodeLinkVisual _expandedNodeChart;

        // Connectors for the expanded chart
        private Canvas _connectorCanvas;
        // connector path is visual is drawn between ~incoming cluster node and the side of the panel that is shown / will show
        // the expanded node chart.
        private BasePathLinkVisual _connector;

        // the side of the cluster chart that will show  / is currently showing the expanded node chart
        private OutCodes _expandedNodeSide;

        // last expped node that's expanded.  used to check if the currently expanded chart actually corresponds to this expanded node.
        private ISimpleNodeVisual _lastExpandedNode;
        /// <summary>
        /// Node in the cluster chart found as the parent of the expanding node. updateConnectorLine
        /// uses its centre as the reference point when laying out the connector; when it is null,
        /// the cluster chart's centre is used instead.
        /// </summary>
        private ISimpleNodeVisual _expandedNodeParent;

        // size of the area where the expanding node expands.
        private Size _arrangeSize = new Size(Double.NaN, Double.NaN);

        // flag to determine if the arrange phase is executing.
        private Boolean _inArrange = false;

        // node render provider shared on all panels.
        private INodeRenderProvider _nodeRenderProvider = new NodeRenderProvider();

        /// <summary>
        /// create a new cluster chart container.
        /// </summary>
        /// <param name="name">keyed name used to identify this panel from some other source.</param>
        /// <param name="renderProvider">render provider that gives the panel information on different visuals to use.</param>
        public ClusterChartContainer(String name, IRenderContextProvider renderProvider)
        {
            this.Name = name;

            this.LayoutType = LayoutTypes.ClusterChart;

            this.RenderProvider = renderProvider;

            this.Background = new SolidColorBrush(Colors.Transparent);

            // Column 0 is the left slot for the expanded chart, column 1 holds the cluster chart,
            // and column 2 is the right slot; every width calculation below indexes these three
            // columns by position.
            this.ColumnDefinitions.Add(new ColumnDefinition());
            this.ColumnDefinitions.Add(new ColumnDefinition());
            this.ColumnDefinitions.Add(new ColumnDefinition());

            // The chart is built before NLModel, VisualModel and layout are assigned, so it starts
            // with nulls; the property setters push the real values to it later.
            this._clusterChart = this.createClusterChart();

            _chartBox = new Viewbox();
            _chartBox.Child = (FrameworkElement)_clusterChart;
            _chartBox.Stretch = Stretch.Uniform;
            // Rescaling the Viewbox moves the nodes on screen, so an existing connector has to be
            // laid out again to keep its ends attached.
            _chartBox.SizeChanged += (sender, args) =>
                {
                    if (this._connectorCanvas != null)
                    {
                        this.updateConnectorLine();
                    }
                };

            // The Viewbox goes in at index 0; a connector canvas created later is also inserted at
            // 0, which puts it beneath the Viewbox in drawing order.
            Children.Insert(0,_chartBox);

            Grid.SetRow(_chartBox, 0);
            Grid.SetColumn(_chartBox, 1);

            // No expanded chart exists yet, so this only sets the collapsed widths. ActualWidth is
            // still 0 here, so the middle column gets a star weight of 1.
            this.updatePanelSizes(false,false);
        }

        /// <summary>
        /// clean up to help control memory use
        /// </summary>
        ~ClusterChartContainer()
        {
            this._clusterChart = null;
        }

        /// <summary>
        /// overridden to measure the cluster chart with the new constraint.
        /// </summary>
        /// <param name="constraint"></param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size constraint)
        {
            // The cluster chart is measured directly with the container's whole constraint before
            // the normal Grid measure runs over the children.
            FrameworkElement clusterChart = _clusterChart as FrameworkElement;
            clusterChart.Measure(constraint);

            Size size = base.MeasureOverride(constraint);

            return size;
        }

        /// <summary>
        /// overriden to save the arranged size and resize the connector canvas.
        /// </summary>
        /// <param name="arrangeSize">size of the container</param>
        /// <returns></returns>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // While the flag is set, clusterChart_LayoutChanged skips redrawing the connector, so
            // layout changes raised during arrange do not trigger a redraw.
            this._inArrange = true;
            this._arrangeSize = arrangeSize;

            Size size = base.ArrangeOverride(arrangeSize);

            this._inArrange = false;
            // Testing _connector is enough here because createConnector always makes the canvas
            // first and cleanUpConnector clears both fields together. The canvas is kept at the
            // full arranged size so connector coordinates cover the whole container.
            if (_connector != null)
            {
                _connectorCanvas.Width = _arrangeSize.Width;
                _connectorCanvas.Height = _arrangeSize.Height;
            }

            return size;
        }

        /// <summary>
        /// inform the panel that it will be removed from view, allowing it to collect any resources it holds on to.
        /// </summary>
        public void cleanUp()
        {
            if (this._clusterChart != null)
            {
                this.Children.Remove((FrameworkElement)_clusterChart);

                // Each -= builds a new delegate from the same instance method, which compares
                // equal to the one added in createClusterChart, so the original subscription is
                // removed.
                this._clusterChart.FadeOutAnimationCompleted -= new EventHandler(chart_FadeOutAnimationCompleted);
                this._clusterChart.NodeClicked -= new EventHandler<NodeClickedEventArgs>(chart_NodeClicked);
                this._clusterChart.LinkClicked -= new EventHandler<LinkClickedEventArgs>(chart_LinkClicked);
                this._clusterChart.ChangeContextMenu -= new EventHandler<ContextMenuChangeEventArgs>(chart_ChangeContextMenu);
                this._clusterChart.MoreDataNeeded -= new EventHandler<MoreDataEventArgs>(chart_MoreDataNeeded);
                _clusterChart.DoneBeingBusy -= new EventHandler<EventArgs>(chart_DoneBeingBusy);

                // The expansion events exist only on charts that implement INodeExpansionSource,
                // so they are unsubscribed through that interface.
                INodeExpansionSource clusterChart = _clusterChart as INodeExpansionSource;
                if (clusterChart != null)
                {
                    clusterChart.ExpandNode -= new EventHandler<ExpandNodeEventArgs>(clusterChart_NodeExpanded);
                    clusterChart.LayoutChanged -= new EventHandler<EventArgs>(clusterChart_LayoutChanged);
                }

                this._clusterChart.cleanUp();
                this._clusterChart = null;
            }

            if (this._expandedNodeChart != null)
            {
                this._expandedNodeChart.FadeOutAnimationCompleted -= new EventHandler(chart_FadeOutAnimationCompleted);
                this._expandedNodeChart.NodeClicked -= new EventHandler<NodeClickedEventArgs>(chart_NodeClicked);
                this._expandedNodeChart.LinkClicked -= new EventHandler<LinkClickedEventArgs>(chart_LinkClicked);
                this._expandedNodeChart.ChangeContextMenu -= new EventHandler<ContextMenuChangeEventArgs>(chart_ChangeContextMenu);
                this._expandedNodeChart.MoreDataNeeded -= new EventHandler<MoreDataEventArgs>(chart_MoreDataNeeded);
                _expandedNodeChart.DoneBeingBusy -= new EventHandler<EventArgs>(chart_DoneBeingBusy);
                // The collapse and external-click events belong to INodeExpandedChart and were
                // added in createExpandedNodeChart.
                INodeExpandedChart clusterChart = _expandedNodeChart as INodeExpandedChart;
                if (clusterChart != null)
                {
                    clusterChart.ExternalNodeClicked -= new EventHandler<ExternalNodeClickedEventArgs>(expandedChart_ExternalNodeClicked);
                    clusterChart.CollapseChart -= new EventHandler<EventArgs>(expandedChart_CollapseChart);
                }
                this._expandedNodeChart.cleanUp();
            }

            // With no last expanded node, any later updateConnectorLine call returns at once.
            this._lastExpandedNode = null;

            this.cleanUpConnector();
        }

        #region INodeLinkVisual Members

        /// <summary>
        /// bubbled event from inner charts - imform upstream to clean up.
        /// </summary>
        public event EventHandler FadeOutAnimationCompleted;

        /// <summary>
        /// bubbled event from inner charts.   inform upstream of context menu change request on empty space of control (this)
        /// </summary>
        public event EventHandler<ContextMenuChangeEventArgs> ChangeContextMenu;

        /// <summary>
        /// bubbled event from inner charts - inform upstream of a node click.
        /// </summary>
        public event EventHandler<NodeClickedEventArgs> NodeClicked;

        /// <summary>
        /// bubbled event from inner charts - inform upstream of a link click.
        /// </summary>
        public event EventHandler<LinkClickedEventArgs> LinkClicked;

        /// <summary>
        /// bubbled event from inner charts - inform upstrem more data is needed.
        /// </summary>
        public event EventHandler<MoreDataEventArgs> MoreDataNeeded;

        /// <summary>
        /// bubbled event from inner charts - inform upstream the chart is done busy.
        /// </summary>
        public event EventHandler<EventArgs> DoneBeingBusy;

        /// <summary>
        /// bubbled property from inner charts.  are we busy?
        /// </summary>
        public Boolean IsBusy 
        { 
            get 
            { 
                // The cluster chart's state takes precedence. The expanded chart is asked only
                // once the cluster chart has been cleared, and with neither chart present the
                // result is false.
                if(this._clusterChart == null) 
                {
                    if(this._expandedNodeChart == null) 
                    {
                        return false; 
                    } 
                    else 
                    { 
                        return this._expandedNodeChart.IsBusy; 
                    } 
                } 
                return this._clusterChart.IsBusy; 
            } 
        }

        /// <summary>
        /// our layour type is cluster chart
        /// </summary>
        public LayoutTypes LayoutType { get; private set; }

        private INodeLinkModel _NLModel;

        /// <summary>
        /// the data model -updated on inner charts.
        /// </summary>
        public INodeLinkModel NLModel
        {
            get
            {
                return _NLModel;
            }
            set
            {
                // Only a different reference is pushed down, so assigning the same model again
                // does not make the inner charts rebind.
                if (value != _NLModel)
                {
                    _NLModel = value;

                    if (this._clusterChart != null) { this._clusterChart.NLModel = value; }
                    if (this._expandedNodeChart != null) { this._expandedNodeChart.NLModel = value; }
                }
            }
        }

        private INodeLinkLayoutStrategy _layout;
        /// <summary>
        /// the layout strategy -updated on the cluster chart.
        /// </summary>
        public INodeLinkLayoutStrategy layout 
        {
            get
            {
                return _layout; 
            } 
            set 
            {
                if (value != _layout)
                {
                    this._layout = value;
                    // Only the cluster chart gets a new layout here. An expanded chart copies the
                    // layout when createExpandedNodeChart builds it and keeps that value
                    // afterwards.
                    if (this._clusterChart != null) { this._clusterChart.layout = value; }
                }
            } 
        }

        private IVisualModel _VisualModel;
        /// <summary>
        /// the visual model -updated on inner charts.
        /// </summary>
        public IVisualModel VisualModel
        {
            get
            {
                return _VisualModel;
            }
            set
            {
                // Same reference check as NLModel. Both inner charts share this visual model,
                // which also holds ExpandedNodeId.
                if (value != _VisualModel)
                {
                    _VisualModel = value;

                    if (this._clusterChart != null) { this._clusterChart.VisualModel = value; }
                    if (this._expandedNodeChart != null) { this._expandedNodeChart.VisualModel = value; }
                }
            }
        }

        /// <summary>
        /// the render provider given by the parent.
        /// </summary>
        public IRenderContextProvider RenderProvider { get; private set; }
        #endregion

        #region model update
        /// <summary>
        /// update the chart with new data.   analysis chage information is a set of triggers
        /// to indcate which parts of the change to model.   can be null.
        /// </summary>
        /// <param name="changedAspects">set of trigger flags for various tranges within the chart.</param>
        public void update(HashSet<ModelChangeTypes> changedAspects)
        {
            // The cluster chart must still exist, so this is valid only before cleanUp; the
            // cluster chart is always updated before the expanded one.
            this._clusterChart.update(changedAspects);

            if (this._expandedNodeChart != null)
            {
                // A Structure change removes the expanded chart at once, with no animation:
                // ExpandedNodeId is cleared and the side columns are reset. Any other change set,
                // including null, is passed on to the expanded chart unchanged.
                if (changedAspects != null && changedAspects.Contains(ModelChangeTypes.Structure))
                {
                    if(this._expandedNodeChart != null)
                    {
                        ClusterChartVisualModel vm = this.VisualModel as ClusterChartVisualModel;
                        if(vm != null)
                        {
                            vm.ExpandedNodeId = null;
                        }
                        this.Children.Remove((FrameworkElement)_expandedNodeChart);
                        this._expandedNodeChart.cleanUp();
                        this._expandedNodeChart = null; 

                        this.updatePanelSizes(false, false);
                    }
                }
                else
                {
                    this._expandedNodeChart.update(changedAspects);
                }
            }
        }
        #endregion

        #region panel operations
        #region event handling
        private void chart_FadeOutAnimationCompleted(object sender, EventArgs args)
        {
            // When the inner chart finishes fading out, any expanded panel is torn down
            // immediately, before the event goes upstream, so the parent never sees a stale side
            // panel.
            if (this._expandedNodeChart != null)
            {
                ClusterChartVisualModel vm = this.VisualModel as ClusterChartVisualModel;
                if (vm != null)
                {
                    vm.ExpandedNodeId = null;
                }
                this.Children.Remove((FrameworkElement)_expandedNodeChart);
                this._expandedNodeChart.cleanUp();
                this._expandedNodeChart = null;

                this.updatePanelSizes(false, false);
            }

            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a null invocation.
            EventHandler handler = this.FadeOutAnimationCompleted;
            if (handler != null)
            {
                handler(sender, args);
            }
        }

        private void chart_NodeClicked(object sender, NodeClickedEventArgs args)
        {
            // The inner chart is passed as sender, so upstream can tell which chart raised the
            // click.
            EventHandler<NodeClickedEventArgs> handler = this.NodeClicked;
            if (handler != null)
            {
                handler(sender, args);
            }
        }

        private void chart_LinkClicked(object sender, LinkClickedEventArgs args)
        {
            EventHandler<LinkClickedEventArgs> handler = this.LinkClicked;
            if (handler != null)
            {
                handler(sender, args);
            }
        }

        private void chart_ChangeContextMenu(object sender, ContextMenuChangeEventArgs args)
        {
            EventHandler<ContextMenuChangeEventArgs> handler = this.ChangeContextMenu;
            if (handler != null)
            {
                handler(sender, args);
            }
        }

        private void chart_MoreDataNeeded(object sender, MoreDataEventArgs args)
        {
            EventHandler<MoreDataEventArgs> handler = this.MoreDataNeeded;
            if (handler != null)
            {
                handler(sender, args);
            }
        }

        private void chart_DoneBeingBusy(object sender, EventArgs args)
        {
            EventHandler<EventArgs> handler = this.DoneBeingBusy;
            if (handler != null)
            {
                handler(sender, args);
            }
        }

        private void clusterChart_NodeExpanded(object sender, ExpandNodeEventArgs args)
        {
            // Expansion state lives in the ClusterChartVisualModel; with any other visual model
            // the request is ignored.
            ClusterChartVisualModel vm = this.VisualModel as ClusterChartVisualModel;
            if (vm == null)
            {
                return;
            }

            String key = args.ExpandingNode == null ? null : args.ExpandingNode.getElement().getKey();

            // This works as a toggle. An explicit collapse, a node with no key, or the already
            // expanded key all close the panel. For example, if ExpandedNodeId is "A" and an
            // Expand=true request arrives for "A" again, the panel collapses.
            if (!args.Expand || key == null || key == vm.ExpandedNodeId)
            {
                vm.ExpandedNodeId = null;
                this.cleanUpConnector();
                this.collapseExpansion();
            }
            else
            {
                // The key is stored before showExpansion runs, so the visual model already names
                // the new node while the panel animates.
                vm.ExpandedNodeId = key;
                this._sourceNodeSide = args.NodeSide;
                // OutCodes.None makes showExpansion work out the side from where the node sits in
                // the cluster chart.
                this.showExpansion(args.ExpandingNode, OutCodes.None);
            }
        }

        private OutCodes _sourceNodeSide = OutCodes.None;

        private void clusterChart_LayoutChanged(object sender, EventArgs args)
        {
            // Connector redraws that happen during arrange are skipped; ArrangeOverride resizes
            // the canvas, and the Viewbox SizeChanged handler redraws when the scale changes.
            if (this._connector != null && !this._inArrange)
            {
                this.updateConnectorLine();
            }
        }
        #endregion

        #region expansion related animation control
        private void collapseExpansion()
        {
            // The connector is removed first so it is not drawn to a column that is shrinking;
            // clearing _lastExpandedNode stops later redraws until a node is expanded again.
            this.cleanUpConnector();

            this._lastExpandedNode = null;
            this._expandedNodeParent = null;

            ClusterChartVisualModel vm = VisualModel as ClusterChartVisualModel;
            if (vm != null)
            {
                vm.ExpandedNodeId = null;
            }
            // The collapse path animates the open column to zero and removes the expanded chart
            // when the animation ends.
            this.updatePanelSizes(false, false);
        }

        private void showExpansion(ISimpleNodeVisual expandingNode, OutCodes side)
        {
            int column = 0;
            // The side is computed from the node's position only when the caller gives None; the
            // swap path passes the side it already chose.
            if (side == OutCodes.None)
            {
                this._expandedNodeSide = this.findNodeSide(expandingNode.getVisual());
            }
            else
            {
                this._expandedNodeSide = side;
            }
            // Only Right maps to column 2; Left and any other value use column 0.
            if (this._expandedNodeSide == OutCodes.Right)
            {
                column = 2;
            }

            // This assumes the cluster chart is a ClusterChartVisual, which createClusterChart
            // always creates.
            this._expandedNodeParent = (_clusterChart as ClusterChartVisual).findParent(expandingNode.getParentNodeKey());

            // Swap case: a different node whose side differs from the open chart's column. The new
            // node is recorded and updatePanelSizes(false, true) slides the old panel shut. Its
            // completion handler calls showExpansion again with the stored side, and by then
            // _expandedNodeChart is null, so a fresh chart is created in the other column.
            if (!Object.ReferenceEquals(this._lastExpandedNode, expandingNode))
            {
                if (this._expandedNodeChart != null && (Grid.GetColumn((FrameworkElement)_expandedNodeChart) != column))
                {
                    this._lastExpandedNode = expandingNode;
                    this.updatePanelSizes(false, true);
                    return;
                }
            }

            this._lastExpandedNode = expandingNode;

            // First expansion: the chart is created in the chosen column, filled with update(null)
            // and animated open from zero width.
            if (this._expandedNodeChart == null)
            {
                this._expandedNodeChart = this.createExpandedNodeChart();
                this.Children.Add((FrameworkElement)_expandedNodeChart);

                Grid.SetRow((FrameworkElement)_expandedNodeChart, 0);
                Grid.SetColumn((FrameworkElement)_expandedNodeChart, column);

                this._expandedNodeChart.update(null);
                this.updatePanelSizes(true, false);
            }
            else
            {
                // The chart stays on the same side: the connector is hidden and the old chart
                // fades out. The fade's completion handler builds the chart for the new node and
                // fades it in.
                if (this._connector != null) { this._connector.Hidden = true; }
                this.fadeExpandedChart(false);
            }
        }

        private OutCodes findNodeSide(FrameworkElement node)
        {
            FrameworkElement clusterChart = _clusterChart as FrameworkElement;
            // If either element is missing, the side falls back to Left.
            if (clusterChart == null || node == null)
            {
                return OutCodes.Left;
            }

            Double middleX = clusterChart.ActualWidth / 2;

            // The node's centre is translated into cluster chart coordinates and compared with
            // half the chart's width. For an 800-wide chart, a centre at x=300 gives Left; a
            // centre at x=400 is not less than 400, so it gives Right.
            if (node.TranslatePoint(
                new Point(node.ActualWidth / 2, node.ActualHeight / 2),
                clusterChart).X < middleX)
            {
                return OutCodes.Left;
            }

            return OutCodes.Right;
        }

        private INodeLinkVisual createExpandedNodeChart()
        {
            // The expanded chart shares _nodeRenderProvider with the cluster chart and takes the
            // container's name plus a suffix.
            ExpandedNodeVisual chart = new ExpandedNodeVisual(
                this.Name + "_expandedChart",
                LayoutTypes.ClusterChart,
                RenderProvider,
                _nodeRenderProvider);

            // The chart copies the container's current models when created; afterwards only
            // NLModel and VisualModel changes are forwarded to it.
            chart.NLModel = this.NLModel;
            chart.VisualModel = this.VisualModel;
            chart.layout = this.layout;

            chart.NodeClicked += new EventHandler<NodeClickedEventArgs>(chart_NodeClicked);
            chart.LinkClicked += new EventHandler<LinkClickedEventArgs>(chart_LinkClicked);
            chart.ChangeContextMenu += new EventHandler<ContextMenuChangeEventArgs>(chart_ChangeContextMenu);
            chart.MoreDataNeeded += new EventHandler<MoreDataEventArgs>(chart_MoreDataNeeded);
            chart.DoneBeingBusy += new EventHandler<EventArgs>(chart_DoneBeingBusy);

            // These two subscriptions let the expanded chart hand node clicks back to the cluster
            // chart and ask for its own collapse.
            chart.ExternalNodeClicked += new EventHandler<ExternalNodeClickedEventArgs>(expandedChart_ExternalNodeClicked);
            chart.CollapseChart += new EventHandler<EventArgs>(expandedChart_CollapseChart);

            return chart;
        }

        private void expandedChart_CollapseChart(object sender, EventArgs e)
        {
            // The cluster chart is notified first, with a null node, before the container closes
            // its own side panel and clears ExpandedNodeId.
            INodeExpansionSource source = this._clusterChart as INodeExpansionSource;
            if (source != null)
            {
                source.OnExternalNodeClicked(null);
            }
            this.collapseExpansion();
        }

        private INodeLinkVisual createClusterChart()
        {
            ClusterChartVisual chart = new ClusterChartVisual(
                this.Name + "_clusterChart",
                RenderProvider,
                _nodeRenderProvider);

            chart.NLModel = this.NLModel;
            chart.VisualModel = this.VisualModel;
            chart.layout = this.layout;

            chart.FadeOutAnimationCompleted += new EventHandler(chart_FadeOutAnimationCompleted);
            chart.NodeClicked += new EventHandler<NodeClickedEventArgs>(chart_NodeClicked);
            chart.LinkClicked += new EventHandler<LinkClickedEventArgs>(chart_LinkClicked);
            chart.ChangeContextMenu += new EventHandler<ContextMenuChangeEventArgs>(chart_ChangeContextMenu);
            chart.MoreDataNeeded += new EventHandler<MoreDataEventArgs>(chart_MoreDataNeeded);
            chart.DoneBeingBusy += new EventHandler<EventArgs>(chart_DoneBeingBusy);

            // ExpandNode starts expansion and collapse; LayoutChanged and IntermediateCollapsed
            // keep the connector attached when the cluster chart moves its nodes.
            chart.ExpandNode += new EventHandler<ExpandNodeEventArgs>(clusterChart_NodeExpanded);
            chart.LayoutChanged += new EventHandler<EventArgs>(clusterChart_LayoutChanged);

            chart.IntermediateCollapsed += new EventHandler(chart_IntermediateCollapsed);

            chart.ExpandedNodeIntermediateCollapsed += new EventHandler(chart_ExpandedNodeIntermediateCollapsed);

            return chart;
        }

        private void chart_ExpandedNodeIntermediateCollapsed(object sender, EventArgs e)
        {
            this.collapseExpansion();
            return;
        }

        private void chart_IntermediateCollapsed(object sender, EventArgs e)
        {
            this.updateConnectorLine();
        }
        #endregion

        #region animation code
        /// <summary>
        /// Two modes. With expand=true, the side column grows from zero to the expanded chart's
        /// natural width. Otherwise the base widths are reset to collapsed and any open chart is
        /// animated shut; with swap=true, a new chart then opens on the other side. The method
        /// returns early once the cluster chart is gone.
        /// </summary>
        private void updatePanelSizes(Boolean expand, Boolean swap)
        {
            if (this._clusterChart == null)
            {
                return;
            }

            Size desiredSize = new Size();
            if (expand)
            {

                INodeExpandedChart expandedNodeChart = this._expandedNodeChart as INodeExpandedChart;
                if (expandedNodeChart != null)
                {
                    ((FrameworkElement)expandedNodeChart).Measure(new Size(Double.PositiveInfinity, this.ActualHeight));
                    desiredSize = ((FrameworkElement)expandedNodeChart).DesiredSize;

                    expandedNodeChart.preNodeExpanding(this._expandedNodeSide, new Size(desiredSize.Width, this.ActualHeight), true);
                }

                // All panel animations last half a second.
                Duration d = new Duration(TimeSpan.FromSeconds(0.5));

                GridLengthAnimation animation = new GridLengthAnimation()
                {
                    From = new GridLength(0.0, GridUnitType.Pixel),
                    To = new GridLength(desiredSize.Width, GridUnitType.Pixel),
                    Duration = d,
                    FillBehavior = FillBehavior.Stop
                };

                // Because FillBehavior.Stop drops the animated value at the end, the column would
                // snap back to its base width. resetColumnSizes writes the final widths as base
                // values, and the connector is shown again and laid out against the opened panel.
                animation.Completed += (sender, args) =>
                {
                    INodeExpandedChart chart = this._expandedNodeChart as INodeExpandedChart;
                    if (chart != null) { chart.doneNodeExpanding(); }
                    if (this._connector != null)
                    {
                        this._connector.Hidden = false;
                    }
                    this.updateConnectorLine();
                    this.resetColumnSizes();
                };

                // The connector stays hidden while the column grows, because its end point keeps
                // moving.
                if (this._connector != null)
                {
                    this._connector.Hidden = true;
                }

                if (this._expandedNodeSide == OutCodes.Right)
                {
                    this.ColumnDefinitions[2].BeginAnimation(ColumnDefinition.WidthProperty, animation);
                }
                else
                {
                    this.ColumnDefinitions[0].BeginAnimation(ColumnDefinition.WidthProperty, animation);
                }

                return;
            }

            // The base widths are set to collapsed first, so when the close animation ends and its
            // value is dropped, the columns stay closed. The middle column is the only star
            // column, so its weight value does not change the layout.
            this.ColumnDefinitions[0].Width = new GridLength(0.0, GridUnitType.Pixel);
            this.ColumnDefinitions[1].Width = new GridLength(this.ActualWidth > 0 ? this.ActualWidth : 1.0, GridUnitType.Star);
            this.ColumnDefinitions[2].Width = new GridLength(0.0, GridUnitType.Pixel);

            if (this._expandedNodeChart != null)
            {
                if (this._connector != null)
                {
                    this._connector.Hidden = true;
                }

                // The closing animation starts from the chart's last measured desired width.
                desiredSize = ((FrameworkElement)(this._expandedNodeChart)).DesiredSize;

                INodeExpandedChart expandedNodeChart = this._expandedNodeChart as INodeExpandedChart;
                if (expandedNodeChart != null)
                {
                    expandedNodeChart.preNodeExpanding(this._expandedNodeSide, new Size(desiredSize.Width, this.ActualHeight), false);
                }

                Duration d = new Duration(TimeSpan.FromSeconds(0.5));
                GridLengthAnimation animation = new GridLengthAnimation()
                {
                    From = new GridLength(desiredSize.Width, GridUnitType.Star),
                    To = new GridLength(0.0, GridUnitType.Star),
                    Duration = d,
                    FillBehavior = FillBehavior.Stop
                };

                // Each completion removes and cleans up the closed chart and its connector. The
                // swap version then reopens using _lastExpandedNode and _expandedNodeSide, which
                // showExpansion has already set to the new node and side.
                if (!swap)
                {
                    animation.Completed += (sender, args) =>
                    {
                        this.Children.Remove((FrameworkElement)_expandedNodeChart);
                        this._expandedNodeChart.cleanUp();
                        this._expandedNodeChart = null;

                        this.cleanUpConnector();
                    };
                }
                else
                {
                    animation.Completed += (sender, args) =>
                    {
                        this.Children.Remove((FrameworkElement)_expandedNodeChart);
                        this._expandedNodeChart.cleanUp();
                        this._expandedNodeChart = null;

                        this.cleanUpConnector();

                        this.showExpansion(this._lastExpandedNode, this._expandedNodeSide);
                    };
                }

                // During a swap, _expandedNodeSide already holds the new side, so it is flipped to
                // find the column that is closing. For example, a chart open on the left while a
                // right-hand node is chosen: the side is now Right, so column 0 is animated
                // closed, and the reopen happens in column 2.
                OutCodes side = this._expandedNodeSide;
                if (swap)
                {
                    if (this._expandedNodeSide == OutCodes.Left)
                    {
                        side = OutCodes.Right;
                    }
                    else
                    {
                        side = OutCodes.Left;
                    }
                }

                if (side == OutCodes.Right)
                {
                    this.ColumnDefinitions[2].BeginAnimation(ColumnDefinition.WidthProperty, animation);
                }
                else
                {
                    ((ExpandedNodeVisual)_expandedNodeChart).beginSlideOutAnimation(0.5);

                    this.ColumnDefinitions[0].BeginAnimation(ColumnDefinition.WidthProperty, animation);
                }
            }
            return;
        }

        private void resetColumnSizes()
        {
            // The final widths after an opening animation: the side column is fixed at the chart's
            // desired width in pixels, and the middle star column takes the rest. For ActualWidth
            // 1000 and a desired width of 300 on the right, the columns become 0px, 700*, 300px.
            FrameworkElement element = this._expandedNodeChart as FrameworkElement;

            if (this._expandedNodeChart != null)
            {
                if (this._expandedNodeSide == OutCodes.Right)
                {
                    this.ColumnDefinitions[0].Width = new GridLength(0.0, GridUnitType.Pixel);
                    this.ColumnDefinitions[1].Width = new GridLength(
                        Math.Max(0, this.ActualWidth - element.DesiredSize.Width), GridUnitType.Star);
                    this.ColumnDefinitions[2].Width = new GridLength(element.DesiredSize.Width, GridUnitType.Pixel);
                }
                else
                {
                    this.ColumnDefinitions[0].Width = new GridLength(element.DesiredSize.Width, GridUnitType.Pixel);
                    this.ColumnDefinitions[1].Width = new GridLength(
                        Math.Max(0, this.ActualWidth - element.DesiredSize.Width), GridUnitType.Star);
                    this.ColumnDefinitions[2].Width = new GridLength(0.0, GridUnitType.Pixel);
                }
            }
            else
            {
                this.ColumnDefinitions[0].Width = new GridLength(0.0, GridUnitType.Pixel);
                // With no expanded chart, the middle column is given the whole width in pixels, or
                // 1 pixel before the first layout.
                this.ColumnDefinitions[1].Width = new GridLength(this.ActualWidth > 0 ? this.ActualWidth : 1.0, GridUnitType.Pixel);
                this.ColumnDefinitions[2].Width = new GridLength(0.0, GridUnitType.Pixel);
            }
        }

        void expandedChart_ExternalNodeClicked(object sender, ExternalNodeClickedEventArgs args)
        {
            // Clicks in the expanded chart are handled by the cluster chart; nothing happens if it
            // does not implement INodeExpansionSource.
            INodeExpansionSource chart = this._clusterChart as INodeExpansionSource;
            if (chart == null)
            {
                return;
            }

            // The node's location is converted from expanded chart coordinates into this
            // container's coordinates and written back into the node before it is handed on. For a
            // chart whose top-left sits at (700,0), a node at (50,20) becomes (750,20).
            Point p = ((FrameworkElement)this._expandedNodeChart).TranslatePoint(args.ExternalNode.getLocation(), this);
            args.ExternalNode.setLocation(p.X, p.Y);

            chart.OnExternalNodeClicked(args.ExternalNode);
        }

        /// <summary>
        /// A fade-out and a fade-in are chained. The fade-out's completion replaces the chart and
        /// calls resizePanelSize, which resizes the column and starts the fade-in.
        /// </summary>
        private void fadeExpandedChart(Boolean fadeIn)
        {
            DoubleAnimation fade = new DoubleAnimation()
            {
                From = fadeIn ? 0.0 : 1.0,
                To = fadeIn ? 1.0 : 0.0,
                Duration = new Duration(TimeSpan.FromSeconds(0.5)),
                FillBehavior = FillBehavior.Stop
            };

            fade.Completed += (sender, args) =>
                {
                    if (!fadeIn)
                    {
                        // The old chart is discarded and a new one is built in the column for
                        // _expandedNodeSide. It starts at Opacity 0 so it appears only through the
                        // fade-in that resizePanelSize begins.
                        this.Children.Remove((FrameworkElement)_expandedNodeChart);
                        this._expandedNodeChart.cleanUp();
                        this._expandedNodeChart = null;

                        this._expandedNodeChart = this.createExpandedNodeChart();
                        int column = 0;
                        if (this._expandedNodeSide == OutCodes.Right)
                        {
                            column = 2;
                        }

                        this.Children.Add((FrameworkElement)_expandedNodeChart);

                        Grid.SetRow((FrameworkElement)_expandedNodeChart, 0);
                        Grid.SetColumn((FrameworkElement)_expandedNodeChart, column);

                        this._expandedNodeChart.update(null);

                        ExpandedNodeVisual chart = this._expandedNodeChart as ExpandedNodeVisual;
                        chart.Opacity = 0;
                        this.resizePanelSize();
                        return;
                    }

                    ExpandedNodeVisual panel = this._expandedNodeChart as ExpandedNodeVisual;

                    // Opacity was set to 0 as the base value before the fade-in. With
                    // FillBehavior.Stop the chart would drop back to that base when the animation
                    // ends, so 1 is written explicitly.
                    panel.Opacity = 1;

                    if (this._connector != null) { this._connector.Hidden = false; }
                    this.updateConnectorLine();
                };

            // This assumes the expanded chart is an ExpandedNodeVisual and is not null, which
            // holds on the path from showExpansion.
            ExpandedNodeVisual expanded = this._expandedNodeChart as ExpandedNodeVisual;
            expanded.BeginAnimation(ExpandedNodeVisual.OpacityProperty, fade);
        }

        /// <summary>
        /// Resizes the side column from its current width to the new chart's natural width while
        /// the new chart fades in. For example, a left column 300 wide with a new chart wanting 450
        /// animates from 300 to 450.
        /// </summary>
        private void resizePanelSize()
        {
            if (this._clusterChart == null)
            {
                return;
            }

            Size desiredSize = new Size();

            INodeExpandedChart expandedNodeChart = this._expandedNodeChart as INodeExpandedChart;
            if (expandedNodeChart != null)
            {
                ((FrameworkElement)expandedNodeChart).Measure(new Size(Double.PositiveInfinity, this.ActualHeight));
                desiredSize = ((FrameworkElement)expandedNodeChart).DesiredSize;

                expandedNodeChart.preNodeExpanding(this._expandedNodeSide, new Size(desiredSize.Width, this.ActualHeight), true);
            }

            Duration d = new Duration(TimeSpan.FromSeconds(0.5));

            // The start is the column's actual width, so the panel grows or shrinks from the old
            // chart's width rather than from zero.
            GridLengthAnimation animation = new GridLengthAnimation()
            {
                From = new GridLength(_expandedNodeSide == OutCodes.Left ?
                    this.ColumnDefinitions[0].ActualWidth :
                    this.ColumnDefinitions[2].ActualWidth, GridUnitType.Pixel),
                To = new GridLength(desiredSize.Width, GridUnitType.Pixel),
                Duration = d,
                FillBehavior = FillBehavior.Stop
            };

            animation.Completed += (sender, args) =>
            {
                INodeExpandedChart chart = this._expandedNodeChart as INodeExpandedChart;
                if (chart != null) { chart.doneNodeExpanding(); }
                if (this._connector != null) { this._connector.Hidden = false; }
                this.updateConnectorLine();
            };

            if (this._connector != null) { this._connector.Hidden = true; }

            // The final widths are written as base values before the animation starts, so when
            // FillBehavior.Stop ends it the column keeps the new width; no resetColumnSizes call
            // is needed on this path.
            if (this._expandedNodeSide == OutCodes.Right)
            {
                this.ColumnDefinitions[0].Width = new GridLength(0.0, GridUnitType.Star);
                this.ColumnDefinitions[1].Width = new GridLength(Math.Max(0, this.ActualWidth - desiredSize.Width), GridUnitType.Star);
                this.ColumnDefinitions[2].Width = new GridLength(desiredSize.Width, GridUnitType.Pixel);

                this.ColumnDefinitions[2].BeginAnimation(ColumnDefinition.WidthProperty, animation);
                this.fadeExpandedChart(true);
                return;
            }

            this.ColumnDefinitions[0].Width = new GridLength(desiredSize.Width, GridUnitType.Pixel);
            this.ColumnDefinitions[1].Width = new GridLength(Math.Max(0, this.ActualWidth - desiredSize.Width), GridUnitType.Star);
            this.ColumnDefinitions[2].Width =  new GridLength(0.0, GridUnitType.Star);

            this.ColumnDefinitions[0].BeginAnimation(ColumnDefinition.WidthProperty, animation);

            this.fadeExpandedChart(true);
        }
        #endregion

        #region panel connector code & animation control
        private void updateConnectorLine()
        {
            FrameworkElement clusterChart = _clusterChart as FrameworkElement;
            INodeExpandedChart expandedChart = _expandedNodeChart as INodeExpandedChart;

            // There is nothing to connect until a node has been expanded; if either chart is
            // missing, any leftover connector is removed.
            if (this._lastExpandedNode == null)
            {
                return;
            }

            if (clusterChart == null || expandedChart == null)
            {
                this.cleanUpConnector();
                return;
            }

            if (this._connector == null)
            {
                // The connector is created lazily, only when the expanded chart is a Panel.
                if (expandedChart as System.Windows.Controls.Panel == null)
                {
                    return;
                }

                // The connector draws the expanded node's first incoming link, so nothing is
                // drawn when the node has no in-link.
                var inLinks = ((INodeModel)this._lastExpandedNode.getElement()).getInLinks();
                if (inLinks == null || !inLinks.Any())
                {
                    return;
                }
                // Only the first incoming link is used, and its style comes from the visual
                // model's Link entries, with the empty model as the fallback. This requires
                // VisualModel to be a ClusterChartVisualModel.
                ILinkModel link = inLinks[0];
                this._connector = this.createConnector(link, ref this._connectorCanvas);

                BaseVisualModel emptyModel;
                Dictionary<String, BaseVisualModel> list = ((ClusterChartVisualModel)(this.VisualModel)).getModelList(ClusterChartNodeConfigClass.Link, out emptyModel);

                BaseVisualModel lastModel = BaseChartVisualModel.getVisualModel(
                    link, list, emptyModel);

                _connector.applyProperties(lastModel);
            }

            Point linkJoin;
            // The link joint, when the node has one, is translated from the node's own coordinates
            // into cluster chart coordinates; otherwise the node's centre is used. For a node at
            // (100,40) with size 60x20, the centre is (130,50).
            if(this._lastExpandedNode is IComplexNodeVisual && ((IComplexNodeVisual)this._lastExpandedNode).HasLinkJoint) {
                linkJoin = this._lastExpandedNode.getVisual().TranslatePoint(((IComplexNodeVisual)this._lastExpandedNode).LinkJoint, clusterChart);
            } else {
                Point last = this._lastExpandedNode.getLocation();
                linkJoin = new Point(last.X + this._lastExpandedNode.getNodeSize().Width / 2, this._lastExpandedNode.getLocation().Y + this._lastExpandedNode.getNodeSize().Height / 2);
            }

            // The third point given to the layout is the parent node's centre, or the cluster
            // chart's centre when there is no parent; the container size bounds the path.
            if (_expandedNodeParent != null)
            {
                PerimeterConnectorLayoutStrategy.layoutConnector(
                    this._connector, this._connectorCanvas,
                    clusterChart, linkJoin,
                    (FrameworkElement)expandedChart, expandedChart.JoinPoint,
                    new Point(_expandedNodeParent.getLocation().X + _expandedNodeParent.getNodeSize().Width / 2, _expandedNodeParent.getLocation().Y + _expandedNodeParent.getNodeSize().Height / 2),    
                    this.ActualWidth, this.ActualHeight);
            }
            else
            {
                PerimeterConnectorLayoutStrategy.layoutConnector(
                    this._connector, this._connectorCanvas,
                    clusterChart, linkJoin,
                    (FrameworkElement)expandedChart, expandedChart.JoinPoint,
                    new Point(clusterChart.ActualWidth / 2, clusterChart.ActualHeight / 2),    
                    this.ActualWidth, this.ActualHeight);
            }
        }

        /// <summary>
        /// Rebuilds the connector for the expanded node's first incoming link and styles it by the
        /// link's Type. It assumes the node has at least one incoming link, because it indexes [0]
        /// directly.
        /// </summary>
        private void updateConnectorStyle()
        {
            if (this._connector == null)
            {
                return;
            }

            ILinkModel link = ((INodeModel)this._lastExpandedNode.getElement()).getInLinks()[0];
            this._connector = this.createConnector(link, ref this._connectorCanvas);

            BaseVisualModel emptyModel;
            Dictionary<String, BaseVisualModel> list = ((ClusterChartVisualModel)(this.VisualModel)).getModelList(ClusterChartNodeConfigClass.Link, out emptyModel);

            BaseVisualModel lastModel = emptyModel;
            // A null Type or a Type with no entry in the Link list falls back to the empty model.
            if (link.Type == null || !list.TryGetValue(link.Type, out lastModel))
            {
                lastModel = emptyModel;
            }
            _connector.applyProperties(lastModel);
        }

        private BasePathLinkVisual createConnector(ILinkModel link, ref Canvas connectorCanvas)
        {
            // The canvas is passed by ref so the field is set when it is first created. It is
            // transparent and excluded from hit testing so clicks reach the charts, and inserting
            // it at index 0 draws it beneath them.
            if (connectorCanvas == null)
            {
                connectorCanvas = new Canvas();
                connectorCanvas.Background = Brushes.Transparent;
                connectorCanvas.IsHitTestVisible = false;
                this.Children.Insert(0,connectorCanvas);
            }

            BasePathLinkVisual connector = new BasePathLinkVisual(link, null, null, null);
            connectorCanvas.Children.Add(connector.getVisual());
            
            // The canvas is sized to the container's current size; ArrangeOverride keeps it
            // matched after later layouts.
            connectorCanvas.Width = this.ActualWidth;
            connectorCanvas.Height = this.ActualHeight;

            return connector;
        }

        private void cleanUpConnector()
        {
            // Both fields are always cleared together, keeping the rule that a connector exists
            // only with its canvas. Calling this when nothing is drawn changes nothing, and the
            // next updateConnectorLine builds both again.
            if (this._connectorCanvas != null)
            {
                this.Children.Remove(this._connectorCanvas);
            }
            if (this._connector != null)
            {
                this._connector.cleanUp();
            }
            this._connector = null;
            this._connectorCanvas = null;
        }
        #endregion
        #endregion
    }
}
