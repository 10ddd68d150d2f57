/*
 * Hosts one node-link chart and a colour-ramp legend in a grid, chooses the chart class from the
 * RootModel's layout type, and re-raises the chart's events as its own. update drives all
 * refreshes. A model that is not ready clears the initialized flag; a first call or a null
 * argument rebuilds the layout and refreshes chart and legend fully; later calls apply only the
 * aspects named in RootChangedEventArgs. When the layout type changes, initializeLayout unhooks
 * and removes the old chart through cleanUpChart before inserting the new one, and updateLegend
 * opens or collapses the legend row. cleanUp detaches the handlers this control added.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;

using CommonWPF;
using CommonWPF.Visuals;
using NodeLinkChart.Layout;
using NodeLinkChart.Model;
using NodeLinkChart.Visual.PearlChart;
using NodeLinkChart.Visual.ClusterChart;

namespace NodeLinkChart.Visual
{
    public class NodeLinkChartVisual : UserControl, IModelChangeListener
    {
        /// <summary>
        /// Appended to this control's Name to name the inner chart.
        /// </summary>
        private const string LAYOUTCHART = "Chart";
        private RootModel model;
        private INodeLinkVisual chart;
        private ColorRampVisualizationHorz _colorRampLegend;
        private Grid _grid;
        private bool initialized = false;
        private IRenderContextProvider _renderProvider;

        /// <summary>
        /// The setter runs update(null), forcing the full initialization path.
        /// </summary>
        public RootModel Model
        {
            get
            {
                return model;
            }
            set
            {
                model = value;
                update(null);
            }
        }

        public event EventHandler<ContextMenuChangeEventArgs> ChangeContextMenu;
        public event EventHandler<NodeClickedEventArgs> NodeClicked;
        public event EventHandler<LinkClickedEventArgs> LinkClicked;
        public event EventHandler<MoreDataEventArgs> MoreDataNeeded;
        public event EventHandler<EventArgs> DoneBeingBusy;

        public bool IsBusy
        {
            get
            {
                if (chart == null)
                {
                    return false;
                }
                return chart.IsBusy;
            }
        }

        /// <summary>
        /// The grid has two rows and three columns. Row 0 takes the default star height for the
        /// chart, and row 1 starts at height 0 until updateLegend opens it. Both outer columns are
        /// zero width, so chart and legend share the middle column.
        /// </summary>
        private NodeLinkChartVisual(String name, IRenderContextProvider renderProvider)
        {
            Name = name;
            _renderProvider = renderProvider;
            this.Background = new SolidColorBrush(Colors.Black);
            // A right-button press raises ChangeContextMenu with every field null, so handlers
            // must accept null ids, replacer and constructor.
            PreviewMouseRightButtonDown += new MouseButtonEventHandler(NodeLinkChartVisual_PreviewMouseRightButtonDown);

            _grid = new Grid();
            RowDefinition rowdef = new RowDefinition();
            _grid.RowDefinitions.Add(rowdef);
            rowdef = new RowDefinition();
            rowdef.Height = new System.Windows.GridLength(0);
            _grid.RowDefinitions.Add(rowdef);
            ColumnDefinition columndef = new ColumnDefinition();
            columndef.Width = new System.Windows.GridLength(0);
            _grid.ColumnDefinitions.Add(columndef);
            columndef = new ColumnDefinition();
            _grid.ColumnDefinitions.Add(columndef);
            columndef = new ColumnDefinition();
            columndef.Width = new System.Windows.GridLength(0);
            _grid.ColumnDefinitions.Add(columndef);

            this.Content = _grid;

            _colorRampLegend = new ColorRampVisualizationHorz();
            _colorRampLegend.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            _colorRampLegend.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            _colorRampLegend.Padding = new System.Windows.Thickness(0);
            _colorRampLegend.Height = 40;
            _colorRampLegend.Width = 300;
            _grid.Children.Add(_colorRampLegend);
            Grid.SetRow(_colorRampLegend, 1);
            Grid.SetColumn(_colorRampLegend, 1);
        }

        /// <summary>
        /// The forwarding handlers re-raise with this control as sender, so subscribers see the
        /// outer control rather than the inner chart.
        /// </summary>
        private void chart_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            if (LinkClicked != null)
            {
                LinkClicked.Invoke(this, e);
            }
        }

        private void chart_NodeClicked(object sender, NodeClickedEventArgs e)
        {
            if (NodeClicked != null)
            {
                NodeClicked.Invoke(this, e);
            }
        }

        private void chart_ChangeContextMenu(object sender, ContextMenuChangeEventArgs e)
        {
            if (ChangeContextMenu != null)
            {
                ChangeContextMenu.Invoke(this, e);
            }
        }
        private void chart_MoreDataNeeded(object sender, MoreDataEventArgs e)
        {
            if (MoreDataNeeded != null)
            {
                MoreDataNeeded.Invoke(this, e);
            }
        }

        private void chart_DoneBeingBusy(object sender, EventArgs e)
        {
            if (DoneBeingBusy != null)
            {
                DoneBeingBusy.Invoke(this, e);
            }
        }

        /// <summary>
        /// No model is set here, so Model must be assigned before update can run.
        /// </summary>
        public NodeLinkChartVisual()
            : this("default", null)
        {
        }

        /// <summary>
        /// Assigns the field directly, bypassing the Model setter, so no update happens until one
        /// is requested.
        /// </summary>
        public NodeLinkChartVisual(String name, RootModel model, IRenderContextProvider renderProvider)
            : this(name, renderProvider)
        {
            this.model = model;
        }

        void NodeLinkChartVisual_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ChangeContextMenu != null)
            {
                ChangeContextMenu.Invoke(this, new ContextMenuChangeEventArgs(null, null, null, null));
            }
        }

        public void update(RootChangedEventArgs changedAspects)
        {
            // A model that is not ready resets initialized, so the next call made while ready
            // takes the full path whatever aspects it carries.
            if (!model.isReady())
            {
                initialized = false;
                return;
            }
            if (!initialized || changedAspects == null)
            {
                initializeLayout();
                initialized = true;
                chart.update(null);
                updateLegend(null);
                return;
            }
            // NLModel is reassigned only for a Structure change that also swapped the model's
            // instance, so an unchanged instance is not set again.
            if (changedAspects.ChangedChartAspects.Contains(ModelChangeTypes.Structure) 
                && !Object.ReferenceEquals(chart.NLModel, model.NLModel))
            {
                chart.NLModel = model.NLModel;
            }
            if (changedAspects.ChangedChartAspects.Contains(ModelChangeTypes.Layout))
            {
                // A Layout change can replace the chart, and a replaced chart already receives
                // both models inside initializeLayout.
                if (chart == null || chart.LayoutType != model.LayoutType)
                {//not initialized or layout has changed
                    initializeLayout();
                }
                if (!Object.ReferenceEquals(chart.VisualModel, model.VisualModel))
                {
                    chart.VisualModel = model.VisualModel;
                }
            }

            // The chart is updated only after any model reassignments above, so it sees the
            // current models.
            chart.update(changedAspects.ChangedChartAspects);
            if (changedAspects.ChangedChartAspects.Contains(ModelChangeTypes.Appearance) && _renderProvider != null)
            {
                Background = new SolidColorBrush(_renderProvider.ColorManager.GetBackgroundColor(Colors.Black));
            }

            // The legend is skipped when its set is empty, for example for args built as (aspect,
            // null).
            if (changedAspects.ChangedLegendAspects.Count > 0)
            {
                updateLegend(changedAspects.ChangedLegendAspects);
            }
        }

        /// <summary>
        /// An existing chart of the right type is reused. Only a newly created chart gets event
        /// hooks and grid insertion, which keeps handlers from being attached twice. MoreDataNeeded
        /// is hooked only for the pearl chart, and an unknown layout type leaves any current chart
        /// in place.
        /// </summary>
        private void initializeLayout()
        {
            bool newchart = false;
            switch (model.LayoutType)
            {
                case LayoutTypes.PearlChartLayout:
                    if (chart == null || chart.LayoutType != LayoutTypes.PearlChartLayout)
                    {
                        if (chart != null)
                        {
                            cleanUpChart();
                        }
                        chart = new PearlChartVisual(Name + LAYOUTCHART, _renderProvider);
                        chart.MoreDataNeeded += new EventHandler<MoreDataEventArgs>(chart_MoreDataNeeded);
                        newchart = true;
                    }
                    break;
                case LayoutTypes.ClusterChart:
                    if (chart == null || chart.LayoutType != LayoutTypes.ClusterChart)
                    {
                        if (chart != null)
                        {
                            cleanUpChart();
                        }
                        chart = new ClusterChartContainer(Name + LAYOUTCHART, _renderProvider);
                        newchart = true;
                    }
                    break;
                default:
                    break;

            }
            if (chart != null)
            {
                if (newchart)
                {
                    ((System.Windows.FrameworkElement)chart).HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    ((System.Windows.FrameworkElement)chart).VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                    chart.ChangeContextMenu += new EventHandler<ContextMenuChangeEventArgs>(chart_ChangeContextMenu);
                    chart.NodeClicked += new EventHandler<NodeClickedEventArgs>(chart_NodeClicked);
                    chart.LinkClicked += new EventHandler<LinkClickedEventArgs>(chart_LinkClicked);
                    chart.DoneBeingBusy += new EventHandler<EventArgs>(chart_DoneBeingBusy);
                    // Inserting at index 0 places the chart before the legend in the grid's
                    // children.
                    _grid.Children.Insert(0, (System.Windows.FrameworkElement)chart);
                    Grid.SetRow((System.Windows.FrameworkElement)chart, 0);
                    Grid.SetColumn((System.Windows.FrameworkElement)chart, 1);
                }
                // Both models are reassigned even when the chart was reused.
                chart.VisualModel = model.VisualModel;
                chart.NLModel = model.NLModel;
            }
        }

        /// <summary>
        /// The argument is not read; the legend model is fetched again from the RootModel on every
        /// call.
        /// </summary>
        private void updateLegend(HashSet<ModelChangeTypes> hashSet)
        {
            _colorRampLegend.Model = model.LegendModel;

            // An override of false always collapses the row. With an override of null or true, the
            // row collapses when the legend model is missing or not shown; otherwise it opens to
            // 50, but only if it is currently 0, so any other height is kept. For example, an
            // override of null, Show true and height 0 gives 50.
            if (_legendVisibleOverride == false || ((_colorRampLegend.Model == null || !_colorRampLegend.Model.Show) && _grid.RowDefinitions[1].Height.Value != 0))
            {//not shown so take up no space
                _grid.RowDefinitions[1].Height = new System.Windows.GridLength(0);
            }
            else if (_colorRampLegend.Model != null && _colorRampLegend.Model.Show)
            {//show it and give it some room
                if (_grid.RowDefinitions[1].Height.Value == 0)
                {
                    _grid.RowDefinitions[1].Height = new System.Windows.GridLength(50);
                }
            }
        }

        public void cleanUp()
        {
            // Removing a new delegate built from the same method and target detaches the original,
            // because delegates compare by target and method.
            PreviewMouseRightButtonDown -= new MouseButtonEventHandler(NodeLinkChartVisual_PreviewMouseRightButtonDown);
            if (chart != null)
            {
                cleanUpChart();
            }
        }

        /// <summary>
        /// Removing a handler that was never added, such as MoreDataNeeded on a cluster chart, does
        /// nothing. After this the chart field still points to the old chart until initializeLayout
        /// assigns a new one.
        /// </summary>
        private void cleanUpChart()
        {
            _grid.Children.Remove((System.Windows.FrameworkElement)chart);
            chart.ChangeContextMenu -= new EventHandler<ContextMenuChangeEventArgs>(chart_ChangeContextMenu);
            chart.NodeClicked -= new EventHandler<NodeClickedEventArgs>(chart_NodeClicked);
            chart.LinkClicked -= new EventHandler<LinkClickedEventArgs>(chart_LinkClicked);
            chart.MoreDataNeeded -= new EventHandler<MoreDataEventArgs>(chart_MoreDataNeeded);
            chart.DoneBeingBusy -= new EventHandler<EventArgs>(chart_DoneBeingBusy);
            chart.cleanUp();
        }

        /// <summary>
        /// null means no override, leaving visibility to the legend model's Show flag.
        /// </summary>
        private bool? _legendVisibleOverride = null;
        public void SetLegendVisibleOverride(bool? visible)
        {
            // Only an actual change refreshes the legend.
            if (_legendVisibleOverride != visible)
            {
                _legendVisibleOverride = visible;
                updateLegend(null);
            }
        }
    }
}
