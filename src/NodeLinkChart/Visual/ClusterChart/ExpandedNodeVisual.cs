/*
 * Shows one expanded cluster node as a canvas holding three pieces: a data grid with one row per
 * leaf reached through the intermediate node's out-links, the intermediate node's own visual
 * beside the grid, and an optional colour legend along the bottom. The update method reads the
 * change flags and decides whether to rebuild the rows (handleUpdateStructure), restyle them
 * (handleUpdateAppearance), or both. Restyling pairs each leaf with a row by position, so it
 * depends on the rows having been built from the same out-link order. An expansion runs in a set
 * order: preNodeExpanding fixes the side and suspends measuring, and doneNodeExpanding resumes
 * measuring, measures again and lays out. Grid clicks become NodeClicked, ExternalNodeClicked,
 * ChangeContextMenu or LinkClicked events, and a click on the intermediate node raises
 * CollapseChart.
 */
using Common.models;
using Common.utilities;
using CommonWPF;
using NodeLinkChart.Layout;
using NodeLinkChart.Model;
using NodeLinkChart.Model.ClusterChart;
using JalvoRa;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;


namespace NodeLinkChart.Visual.ClusterChart
{
    /// <summary>
    /// Canvas-based visual for an expanded node. The grid sits at index 1 and the intermediate node
    /// visual is inserted at index 0, so the node is drawn beneath the grid when both overlap.
    /// </summary>
    internal class ExpandedNodeVisual : Canvas, INodeLinkVisual, INodeExpandedChart
    {

        private const int PRE_LOAD_COUNT = -1;
        /// <summary>
        /// Grid that shows the leaf rows. Its Canvas.Left is recomputed by layoutChildren and
        /// animated by beginSlideOutAnimation.
        /// </summary>
        private ClusterChartDataGridView _dataGrid;
        /// <summary>
        /// Row source for the grid. handleUpdateStructure replaces it on every rebuild and sets it
        /// as ItemsSource, and handleUpdateAppearance reads it by position.
        /// </summary>
        private ObservableCollection<ExpandedNodeModel> _gridDataCollection;
        /// <summary>
        /// Created on the first structure update that finds the expanded node and reused after
        /// that. It is set back to null, and taken off the canvas, when the node can no longer be
        /// found.
        /// </summary>
        private ISimpleNodeVisual _intermediateNodeVisual;
        /// <summary>
        /// Stays collapsed until buildEmbeddedLegend finds an entry whose ramp exists. While
        /// visible, its height is taken out of the height the grid is measured with.
        /// </summary>
        private ClusterLegend _legend;
        private INodeRenderProvider _nodeRenderProvider;

        public ExpandedNodeVisual(string name, LayoutTypes layout, IRenderContextProvider renderProvider,
            INodeRenderProvider nodeRenderProvider)
        {
            this.Name = name;
            this.LayoutType = layout;
            this.RenderProvider = renderProvider;
            this._nodeRenderProvider = nodeRenderProvider;

            // An infinite size never equals a real arrange size, so the first ArrangeOverride
            // always runs layoutChildren. update assigns the same value again to force a
            // re-layout.
            _arrangeSize = new Size(Double.PositiveInfinity, Double.PositiveInfinity);
            Background = new SolidColorBrush(Colors.Transparent);
            _dataGrid = new ClusterChartDataGridView();
            _dataGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
            _dataGrid.VerticalAlignment = VerticalAlignment.Stretch;

            _dataGrid.ColumnHeaderNotSortedTemplate = "HeaderTemplateSortNon";
            _dataGrid.ColumnHeaderSortedAscendingTemplate = "HeaderTemplateSortAsc";
            _dataGrid.ColumnHeaderSortedDescendingTemplate = "HeaderTemplateSortDesc";
            _dataGrid.ColumnHeaderContainerStyle = "HeaderStyle";
            _dataGrid.CustomSorter = new ExpandedNodeSort();

            // Each binding uses RenderProvider.FontManager as its source, so RenderProvider has to
            // be assigned above before these lines run. Font changes then reach the grid without a
            // rebuild: Font8pt sets the news text size and Font10pt the main font size.
            Binding miniWindowTextBinding = new Binding("Font8pt");
            miniWindowTextBinding.Source = RenderProvider.FontManager;
            _dataGrid.SetBinding(ClusterChartDataGridView.NewsFontSizeProperty, miniWindowTextBinding);

            Binding fontSizeBinding = new Binding("Font10pt");
            fontSizeBinding.Source = RenderProvider.FontManager;
            _dataGrid.SetBinding(ClusterChartDataGridView.FontSizeProperty, fontSizeBinding);

            Binding languageBinding = new Binding("Language");
            languageBinding.Source = RenderProvider.FontManager;
            _dataGrid.SetBinding(ClusterChartDataGridView.LanguageProperty, languageBinding);

            Binding fontFamilyBinding = new Binding("StandardFont");
            fontFamilyBinding.Source = RenderProvider.FontManager;
            _dataGrid.SetBinding(ClusterChartDataGridView.FontFamilyProperty, fontFamilyBinding);

            _gridDataCollection = new ObservableCollection<ExpandedNodeModel>();
            Children.Add(_dataGrid);
            // The grid starts at the canvas origin. layoutChildren later moves it horizontally
            // according to the expansion side.
            SetTop(_dataGrid, 0);
            SetLeft(_dataGrid, 0);

            _legend = new ClusterLegend();
            _legend.HorizontalAlignment = HorizontalAlignment.Left;
            _legend.VerticalAlignment = VerticalAlignment.Stretch;
            _legend.Orientation = Orientation.Vertical;
            _legend.Visibility = Visibility.Collapsed;
            Children.Add(_legend);
            // The legend is pinned to the bottom edge, and its Left and Width follow the grid in
            // layoutChildren.
            SetBottom(_legend, 0);
            SetLeft(_legend, 0);

            // Left-button release selects a leaf click, right-button release may change the
            // context menu, and a title click fires the title link.
            _dataGrid.MouseLeftButtonUp += new MouseButtonEventHandler(dataGrid_MouseLeftButtonUp);
            _dataGrid.MouseRightButtonUp += dataGrid_MouseRightButtonUp;
            _dataGrid.TitleClicked += _dataGrid_TitleClicked;
            this.IsBusy = false;
        }       

        public IRenderContextProvider RenderProvider { get; private set; }


        public event EventHandler FadeOutAnimationCompleted;

        public event EventHandler<LinkClickedEventArgs> LinkClicked;

        public event EventHandler<MoreDataEventArgs> MoreDataNeeded;

        public event EventHandler<EventArgs> DoneBeingBusy;

        public event EventHandler<ContextMenuChangeEventArgs> ChangeContextMenu;

        public event EventHandler<NodeClickedEventArgs> NodeClicked;

        public bool IsBusy { get; private set; }
        public LayoutTypes LayoutType { get; private set; }
        public INodeLinkModel NLModel { get; set; }
        public INodeLinkLayoutStrategy layout { get; set; }
        public IVisualModel VisualModel { get; set; }
        /// <summary>
        /// Does nothing until a visual model is assigned. A null set means a full refresh: rows are
        /// rebuilt and restyled, and the method returns without calling UpdateLayout. A Structure
        /// flag also implies Appearance, because rebuilt rows need their styling applied again. For
        /// example, {Appearance} alone only restyles the existing rows and then calls UpdateLayout.
        /// </summary>
        public void update(HashSet<ModelChangeTypes> changedAspects)
        {
            if (VisualModel == null)
            {
                return;
            }

            if (changedAspects == null)
            {
                handleUpdateStructure();
                // Resetting the cached arrange size makes the next ArrangeOverride call
                // layoutChildren again even if the size it gets is unchanged, so a new or removed
                // intermediate visual is placed correctly.
                _arrangeSize = new Size(Double.PositiveInfinity, Double.PositiveInfinity);
                InvalidateArrange();
                handleUpdateAppearance();
                return;
            }

            bool changed_structure = false;
            bool changed_appearance = false;

            if (changedAspects.Contains(ModelChangeTypes.Structure))
            {
                changed_structure = true;
                changed_appearance = true;
            }

            if (changedAspects.Contains(ModelChangeTypes.Appearance))
            {
                changed_appearance = true;
            }

            if (changed_structure)
            {
                handleUpdateStructure();
                _arrangeSize = new Size(Double.PositiveInfinity, Double.PositiveInfinity);
                InvalidateArrange();
            }

            if (changed_appearance)
            {
                handleUpdateAppearance();
            }

            UpdateLayout();
        }

        /// <summary>
        /// Unsubscribes the intermediate node's MouseUp handler, which requires that visual to be a
        /// ClusterIntermediateNodeVisual. It also releases the grid's font bindings to the font
        /// manager.
        /// </summary>
        public void cleanUp()
        {
            if (_intermediateNodeVisual != null)
            {
                ((ClusterIntermediateNodeVisual)_intermediateNodeVisual).MouseUp -= new MouseButtonEventHandler(ExpandedNodeVisual_MouseUp);
                _intermediateNodeVisual.cleanUp();
            }
            if (_dataGrid != null)
            {
                _dataGrid.cleanUp();
                BindingOperations.ClearAllBindings(_dataGrid);
            }
        }

        /// <summary>
        /// Typed view of VisualModel. It throws an InvalidCastException if the assigned model is
        /// not a ClusterChartVisualModel.
        /// </summary>
        private ClusterChartVisualModel vm
        {
            get { return (ClusterChartVisualModel)VisualModel; }
        }

        /// <summary>
        /// Result of the last real measure. doneNodeExpanding lays the children out with this size.
        /// </summary>
        private Size _lastDesiredSize = new Size(Double.NaN, Double.NaN);
        /// <summary>
        /// Stays true until doneNodeExpanding runs. While it is true, handleUpdateAppearance stops
        /// once it runs out of rows.
        /// </summary>
        private bool _firstLoad = true;
        /// <summary>
        /// Expansion side set by preNodeExpanding. Left right-aligns the intermediate node with the
        /// grid to its left; Right puts the node at x = 0 with the grid after it.
        /// </summary>
        private OutCodes _side = OutCodes.Left;


        #region OVERRIDE 
        private Size _arrangeSize;
        /// <summary>
        /// Skips all work when asked for the same size as last time. Otherwise the base Canvas
        /// arranges the children first, and layoutChildren then overrides their Left positions and
        /// the legend width.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            if (arrangeSize == _arrangeSize)
            {
                return arrangeSize;
            }
            _arrangeSize = arrangeSize;
            Size size = base.ArrangeOverride(arrangeSize);
            layoutChildren(arrangeSize);
            return size;
        }

        /// <summary>
        /// While an expansion animation is running, returns the available size without measuring
        /// any child. Otherwise the grid is measured with the legend height removed. The width is
        /// the grid's width plus the node's width. Example: available 400x300 with a visible
        /// 60-high legend gives the grid 400x240; a grid wanting 250x500 and a 40-wide node then
        /// yield 290x240.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {

            if (_inAnimation)
            {
                return availableSize;
            }
            base.MeasureOverride(availableSize);
            _dataGrid.Measure(new Size(availableSize.Width,
                availableSize.Height - (_legend.Visibility == Visibility.Visible ? _legend.DesiredSize.Height : 0)));
            double width = _dataGrid.DesiredSize.Width +
                          (_intermediateNodeVisual == null ? 0 : _intermediateNodeVisual.getNodeSize().Width);
            if (width == Double.NaN)
            {
                width = 0;
            }
            _lastDesiredSize = new Size(width,
                                        Math.Min(_dataGrid.DesiredSize.Height, 
                                        availableSize.Height - (_legend.Visibility == Visibility.Visible ? _legend.DesiredSize.Height : 0)));
            return _lastDesiredSize;
        }
        #endregion OVERRIDE 

        #region EVENT CONSUMERS

        /// <summary>
        /// Places the children horizontally for the current side. Example on Left with width 300, a
        /// 40-wide node and a 250-wide grid: intermediateLeft is 260, the grid and legend start at
        /// 10, the legend is 260 wide, and JoinPoint is (280, 10 + half the node height). On Right
        /// the grid starts at 40 and the node stays at x = 0.
        /// </summary>
        private void layoutChildren(Size arrangeSize)
        {
            double dataGridLeft = 0;
            double intermediateLeft = 0;

            SetTop(_dataGrid,0);
            if (_intermediateNodeVisual != null)
            {
                // The node sits 10 below the top, which matches the fixed y of 10 used in the
                // JoinPoint computations here and in preNodeExpanding.
                SetTop(_intermediateNodeVisual.getVisual(), 10);
            }

            if (_side == OutCodes.Left)
            {
                if (_intermediateNodeVisual != null)
                {
                    intermediateLeft = arrangeSize.Width - _intermediateNodeVisual.getNodeSize().Width;
                }
                else
                {
                    intermediateLeft = arrangeSize.Width;
                }
                dataGridLeft = intermediateLeft - _dataGrid.DesiredSize.Width;
            }
            else if (_side == OutCodes.Right)
            {
                if (_intermediateNodeVisual != null)
                {
                    dataGridLeft += _intermediateNodeVisual.getNodeSize().Width;
                }
            }
            SetLeft(_dataGrid, dataGridLeft);
            SetLeft(_legend, dataGridLeft);
            // Without an intermediate node the legend spans the whole width, and JoinPoint keeps
            // its earlier value.
            if (_intermediateNodeVisual == null)
            {
                _legend.Width = Math.Max(0, arrangeSize.Width);
                return;
            }
            SetLeft(_intermediateNodeVisual.getVisual(), intermediateLeft);
            _legend.Width = Math.Max(0, arrangeSize.Width - _intermediateNodeVisual.getNodeSize().Width);

            JoinPoint = new Point(intermediateLeft + _intermediateNodeVisual.getNodeSize().Width / 2, 10 + _intermediateNodeVisual.getNodeSize().Height / 2);
        }

        /// <summary>
        /// Fills the legend from the entries flagged for expanded mode. An entry is skipped when
        /// its RampId is not among the main model's colour ramps. A later entry of the same kind
        /// replaces an earlier one. Colour legends take the ramp as a double ramp and categorical
        /// legends as a string ramp; the "as" cast passes null when the ramp is of the other kind.
        /// The foreground override is applied even when no entry matched.
        /// </summary>
        protected virtual void buildEmbeddedLegend(EmbeddedLegendDefinition legendDef, Brush tooltipForegroundOverride, BaseVisualModel model)
        {
            ColorRampModels models = model.Model.MainModel.ColorRamps;
            IColorRampModel ramp;
            ColorRampLegendModel colorLegendModel;
            EmbeddedCategoricalLegendEntryDefinition categoricalEntryDef;
            CategoricalRampLegendModel categoricalLegendModel;

            foreach (EmbeddedLegendEntryDefinition entry in legendDef.EmbeddedLegendEntries)
            {
                if (!entry.ShowInExpandedMode)
                    continue;

                if (models.ColorRamps.TryGetValue(entry.RampId, out ramp))
                {
                    switch (entry.Type)
                    {
                        case EmbeddedLegendEntryType.ColorLegend:
                            colorLegendModel = new ColorRampLegendModel(entry.Title, true, ramp as ITypedColorRampModel<double>);
                            _legend.ColorRampModel = colorLegendModel;
                            _legend.Visibility = Visibility.Visible;
                            break;
                        case EmbeddedLegendEntryType.CategoricalLegend:
                            // Categorical entries must be EmbeddedCategoricalLegendEntryDefinition
                            // instances. Any other type casts to null here and fails on the next
                            // line.
                            categoricalEntryDef = entry as EmbeddedCategoricalLegendEntryDefinition;
                            categoricalLegendModel = new CategoricalRampLegendModel(categoricalEntryDef.Title, true,
                                                                                              ramp as ITypedColorRampModel<string>,
                                                                                              categoricalEntryDef.ShowValues,
                                                                                              categoricalEntryDef.NumberOfColumns);
                            _legend.CategoricalRampModel = categoricalLegendModel;
                            _legend.Visibility = Visibility.Visible;
                            break;
                        default:
                            break;
                    }
                }
            }
            _legend.ForegroundOverride = tooltipForegroundOverride;
        }

        /// <summary>
        /// Rebuilds the rows from the model. It finds the expanded node, derives the grid title,
        /// the title callback and the table used for column lookups from the intermediate visual
        /// model, creates the intermediate visual once, and then adds one row per out-link leaf
        /// whose visual model defines a node table.
        /// </summary>
        private void handleUpdateStructure()
        {
            this._intermediateNode = NLModel.getElement(vm.ExpandedNodeId, true) as NodeModel;
            // An element that is missing or is not a NodeModel empties the grid and removes the
            // node visual. handleUpdateAppearance then returns early, because it checks the same
            // field.
            if (_intermediateNode == null)
            {
                _gridDataCollection.Clear();
                if (_intermediateNodeVisual != null)
                {
                    Children.Remove(_intermediateNodeVisual.getVisual());
                    _intermediateNodeVisual = null;
                }
                return;
            }

            RootModel parentModel = VisualModel.MainModel;
            BaseVisualModel defaultModel;
            Dictionary<string, BaseVisualModel> clusterChartDefs;
            // Visual model settings for intermediate nodes. defaultModel is reused further down
            // for the leaf settings.
            clusterChartDefs = ((ClusterChartVisualModel)VisualModel).getModelList(ClusterChartNodeConfigClass.Intermediate, out defaultModel);
            BaseVisualModel vmodel;
            String intermLookupTable = null;
            ExpandedNodeDefinition intermExpDef = null;
            String expandedLookupTable = null;

            vmodel = BaseChartVisualModel.getVisualModel(_intermediateNode, clusterChartDefs, defaultModel);                
            if (vmodel != null)
            {
                intermLookupTable = null;
                vmodel.getPropertyValue<string>("nodetable", out intermLookupTable);
                string labelText;
                if (vmodel.getPropertyValue<string>("nodelabel", out labelText))
                {
                    List<TextFormat> ntfList = new List<TextFormat>();
                    // ReplaceText fills ntfList with the text formats it found. Only the first
                    // format's callback is kept, and it decides whether the grid title reacts to
                    // clicks.
                    String newText = parentModel.ReplaceText(labelText, _intermediateNode, intermLookupTable, true, ntfList);
                    if (ntfList.Count > 0)
                    {
                        _callBack = ntfList[0].Callback;
                    }

                    //disable clicking when no calback
                    if (_callBack == null)
                    {
                        _dataGrid.ClickableTitle = false;
                    }
                    else
                    {
                        _dataGrid.ClickableTitle = true;                       
                    }
                    _dataGrid.Title = newText;
                }
                // An expanded node config switches the rows to configured columns. Its
                // ExpandedTable, when set, takes the place of the intermediate node's table for
                // the column lookups.
                vmodel.getPropertyValue<ExpandedNodeDefinition>("expandednodeconfig", out intermExpDef);
                if (intermExpDef != null && intermExpDef.ExpandedTable != null)
                {
                    expandedLookupTable = intermExpDef.ExpandedTable;
                }
                else
                {
                    expandedLookupTable = intermLookupTable;
                }
            }

            

            // Built only once. It is measured with the current cached arrange size, which is
            // infinite on first use, before being added. The embedded legend is also built only
            // here, so later rebuilds keep the first legend.
            if (_intermediateNodeVisual == null)
            {
                _intermediateNodeVisual = new ClusterIntermediateNodeVisual(_intermediateNode, null, _nodeRenderProvider);
                _intermediateNodeVisual.applyProperties(vmodel);
                ((ClusterIntermediateNodeVisual)_intermediateNodeVisual).ShowLabel = false;
                ((ClusterIntermediateNodeVisual)_intermediateNodeVisual).Collapsed = false;
                _intermediateNodeVisual.getVisual().Measure(_arrangeSize);
                Children.Insert(0, _intermediateNodeVisual.getVisual());
                ((ClusterIntermediateNodeVisual)_intermediateNodeVisual).MouseUp += ExpandedNodeVisual_MouseUp;

                EmbeddedLegendDefinition legendDefinition;
                if (((ClusterIntermediateNodeVisual)_intermediateNodeVisual).VModel.getPropertyValue<EmbeddedLegendDefinition>("embeddedlegendconfig", out legendDefinition) && _legend != null)
                {
                    buildEmbeddedLegend(legendDefinition, Brushes.White, ((ClusterIntermediateNodeVisual)_intermediateNodeVisual).VModel);
                }
            }

            // Each rebuild uses a fresh collection that is set as ItemsSource, so rows from the
            // previous build are never mixed in.
            _gridDataCollection.Clear();
            _gridDataCollection = new ObservableCollection<ExpandedNodeModel>();
            _dataGrid.ItemsSource = _gridDataCollection;
            _updateNeeded = false;
            int order = 0;
            // Settings for leaf nodes. The out parameter now holds the leaf default, which is used
            // when a leaf has no more specific visual model.
            Dictionary<string, BaseVisualModel> leafModels = ((ClusterChartVisualModel)VisualModel).getModelList(ClusterChartNodeConfigClass.ClusterLeaf, out defaultModel);
            NodeModel nodeToHighlight;

            foreach (LinkModel outLinks in _intermediateNode.getOutLinks())
            {
                nodeToHighlight = outLinks.getTargetNode() as NodeModel;

                vmodel = BaseChartVisualModel.getVisualModel(nodeToHighlight, leafModels, defaultModel);
                if (vmodel != null)
                {
                    Object tableObj;
                    // Leaves whose visual model has no node table get no row, and order does not
                    // advance. handleUpdateAppearance skips the same leaves, which keeps its index
                    // lined up with the rows.
                    if (vmodel.getPropertyValue<object>("nodetable", out tableObj))
                    {
                        String lookupTable = tableObj.ToString();
                        ExpandedNodeModel model = new ExpandedNodeModel();

                        model.Element = nodeToHighlight;
                        model.ParentKey = _intermediateNode.getKey();
                        model.VModel = vmodel;
                        // Position among the rows actually added. For out-links A (no table), B
                        // and C, B gets 0 and C gets 1.
                        model.OriginalOrderID = order;
                        bool value;
                        // Both click flags default to true when the leaf's visual model does not
                        // set them.
                        if (vmodel.getPropertyValue<bool>("nodeclickable", out value)) 
                        {
                            model.Clickable = value; 
                        }
                        else 
                        {
                           model.Clickable = true;
                        }
                        if (vmodel.getPropertyValue<bool>("allowclickablehighlight", out value))
                        {
                            model.AllowHighlight = value;
                        }
                        else
                        {
                            model.AllowHighlight = true;
                        }

                        model.HasAlertGlow = false;
                        Color glowColor;
                        // A fixed override colour takes precedence. Otherwise the glow colour
                        // comes from a named ramp applied to a value read from the leaf's table,
                        // and a glow is set only when the ramp name, value column, value, ramp and
                        // colour are all found. Both paths use glow size 10 and AspectXPower 6.
                        if (vmodel.getPropertyValue<Color>("alertglowcoloroverride", out glowColor))
                        {
                            GlowEffect glow = new GlowEffect();
                            glow.GlowColor = glowColor;
                            glow.GlowSize = 10;
                            glow.AspectXPower = 6;
                            model.AlertGlowEffect = glow;
                            model.AlertGlowBrush = new SolidColorBrush(glowColor);
                            model.HasAlertGlow = true;
                        }
                        else
                        {
                            String alertRampName;
                            if (vmodel.getPropertyValue<String>("alertglowcolorramp", out alertRampName))
                            {
                                String alertGlowValueStr = null;
                                String valueColumn;
                                if (vmodel.getPropertyValue<string>("alertglowcolorvalue", out valueColumn))
                                {
                                    NLElementDataProvider provider = new NLElementDataProvider(lookupTable, parentModel);
                                    provider.GetDataValue<string>(nodeToHighlight, valueColumn, ref alertGlowValueStr);
                                    if (alertGlowValueStr != null)
                                    {
                                        IColorRampModel ramp = null;
                                        if (parentModel.ColorRamps.ColorRamps.TryGetValue(alertRampName, out ramp))
                                        {
                                            Color? rampColor = BareNodeVisual.chooseColor<String>(ramp, null, alertGlowValueStr);
                                            if (rampColor.HasValue)
                                            {
                                                GlowEffect glow = new GlowEffect();
                                                glow.GlowColor = rampColor ?? Colors.White;
                                                glow.GlowSize = 10;
                                                glow.AspectXPower = 6;
                                                model.AlertGlowEffect = glow;
                                                model.AlertGlowBrush = new SolidColorBrush(rampColor ?? Colors.White);
                                                model.HasAlertGlow = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Rows without a configured highlight colour use PaleGoldenrod.
                        if (vmodel.getPropertyValue<Color>("clickablehighlightcolor", out glowColor)) 
                        {
                            model.HighlightBrush = new SolidColorBrush(glowColor); 
                        }
                        else
                        { 
                            model.HighlightBrush = Brushes.PaleGoldenrod; 
                        }

                        // The column layout comes from the intermediate node's expanded config
                        // when it has one. Without it, only the title and subtitle columns are
                        // built from the leaf's own settings.
                        if (intermExpDef != null)
                        {
                            // use lookup table
                            buildColumnDefinitions(intermExpDef, expandedLookupTable, model, nodeToHighlight, vmodel, lookupTable, parentModel);
                        }
                        else
                        {
                            // leaf has data
                            buildDefaultColumns(model, nodeToHighlight, vmodel, lookupTable, parentModel);
                        }
                        _gridDataCollection.Add(model);
                        order++;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a row's cells from the expanded config. A leaf's expandednodemapping can override
        /// a column by ColumnId; the override reads from the mapping's table, or from the leaf's
        /// node table if the mapping names none. A cell is added only if it gets Content text or a
        /// sort value from an existing column. Full-row text goes into the row's News instead of
        /// the cell's Content.
        /// </summary>
        private void buildColumnDefinitions(ExpandedNodeDefinition expDef, string expandedLookupTable, ExpandedNodeModel expandedNode, NodeModel leafNode, BaseVisualModel bvm, string lookupTable, RootModel rootModel)
        {
            DataGridColumnDefinition colDef;
            Color titleColor;
            Brush foregroundBrush = null;
            if (bvm.getPropertyValue<Color>("titletextcolor", out titleColor))
            {
                foregroundBrush = new SolidColorBrush(titleColor);
            }
            ExpandedNodeMapping mapping = null;
            String mappingTable = null;
            if (bvm.getPropertyValue<ExpandedNodeMapping>("expandednodemapping", out mapping))
            {
                if (mapping.ExpandedTable != null)
                {
                    mappingTable = mapping.ExpandedTable;
                }
                else
                {
                    bvm.getPropertyValue<string>("nodetable", out mappingTable);
                }
            }

            expandedNode.ColumnDefs.Clear();
            foreach (ExpandedColumnDefinition def in expDef.ExpandedColumns)
            {
                // Once an earlier full-row column has set News, later full-row columns are
                // skipped.
                if(def.FullRow && expandedNode.News != null)
                {
                    continue;
                }
                // addDef starts true and is cleared when content or a sort value is found. The
                // definition is added only after it has been cleared, so a full-row column is
                // still added even though its text went to News.
                bool addDef = true;
                // Uses the ColumnId as the header when no display name is given.
                colDef = new DataGridColumnDefinition(def.ColumnId, def.DisplayName == null ? def.ColumnId : def.DisplayName);
                colDef.ForegroundBrush = foregroundBrush;

                ExpandedColumnDefinition columnDefinition;
                string tableName;
                if (mapping != null && mapping.ExpandedColumns.TryGetValue(def.ColumnId, out columnDefinition))
                {
                    tableName = mappingTable;
                }
                else
                {
                    columnDefinition = def;
                    tableName = expandedLookupTable;
                }

                if (columnDefinition.Content != null)
                {
                    String newValue = rootModel.ReplaceText(columnDefinition.Content, leafNode, tableName, true, null);
                    if (def.FullRow)
                    {
                        expandedNode.News = newValue;
                    }
                    else
                    {
                        colDef.Content = newValue;
                    }
                    addDef = false;
                }

                if (columnDefinition.SortColumn != null)
                {
                    NLElementDataProvider provider = new NLElementDataProvider(tableName, rootModel);
                    IDataItemProvider testProvider = provider.createDataItemProvider(leafNode);
                    // The sort value is taken only if the column exists in the table. A String
                    // column sorts as text; any other type sorts numerically and is right-aligned,
                    // so a double column gives SortContentIsNumber = true. The sort value also
                    // becomes the shown text when there is no Content template and the column is
                    // marked DataVisible.
                    if (testProvider.ColumnExists(columnDefinition.SortColumn))
                    {
                        colDef.SortContent = testProvider.GetDataValue(columnDefinition.SortColumn);
                        if (testProvider.ColumnDataType(columnDefinition.SortColumn) == typeof(String))
                        {
                            colDef.SortContentIsNumber = false;
                        }
                        else
                        {
                            colDef.SortContentIsNumber = true;
                            colDef.Alignment = TextAlignment.Right;
                        }
                        if (colDef.Content == null && columnDefinition.DataVisible)
                        {
                            colDef.Content = colDef.SortContent.ToString();
                        }
                        addDef = false;
                    }
                }                
                if (!addDef)
                {
                    expandedNode.ColumnDefs.Add(colDef);
                }                
            }
        }

        /// <summary>
        /// Builds the cells used when no expanded config exists. They are keyed "_title" and
        /// "_subtitle" with empty headers, their text comes from the leaf's title templates, and
        /// each can have an optional colour.
        /// </summary>
        private void buildDefaultColumns(ExpandedNodeModel expandedNode, NodeModel leafNode, BaseVisualModel bvm, string lookupTable, RootModel rootModel)
        {
            String value;
            DataGridColumnDefinition colDef;
            if (bvm.getPropertyValue<string>("nodetitle", out value))
            {
                string labelText = rootModel.ReplaceText(value, leafNode, lookupTable, true, null);
                colDef = expandedNode.CreateColumnDef("_title", "");
                colDef.Content = labelText;
                Color titleColor;
                if (bvm.getPropertyValue<Color>("titletextcolor", out titleColor))
                {
                    colDef.ForegroundBrush = new SolidColorBrush(titleColor);
                }
            }
            if (bvm.getPropertyValue<string>("nodesubtitle", out value))
            {
                string labelText2 = rootModel.ReplaceText(value, leafNode, lookupTable, true, null);
                colDef = expandedNode.CreateColumnDef("_subtitle", "");
                colDef.Content = labelText2;
                Color subtitleColor;
                if (bvm.getPropertyValue<Color>("subtitletextcolor", out subtitleColor))
                {
                    colDef.ForegroundBrush = new SolidColorBrush(subtitleColor);
                }
            }
        }

        /// <summary>
        /// Restyles the existing rows. It walks the same out-links, with the ClusterLeaf model list
        /// and the same node-table rule as handleUpdateStructure, so the leaf at leafIndex matches
        /// the row at leafIndex. Values are cast directly to bool and Color, so a config that
        /// stores another type for those keys throws.
        /// </summary>
        private void handleUpdateAppearance()
        {
            if (_intermediateNode == null) 
            {
                return; 
            }

            int leafIndex = 0;
            RootModel parentModel = VisualModel.MainModel;
            BaseVisualModel defaultModel;
            Dictionary<string, BaseVisualModel> clusterChartDefs;
            clusterChartDefs = ((ClusterChartVisualModel)VisualModel).getModelList(ClusterChartNodeConfigClass.ClusterLeaf, out defaultModel);
           
            foreach (LinkModel outLinks in _intermediateNode.getOutLinks())
            {

                // During the first load the loop stops once every row has been visited.
                if (_firstLoad && _gridDataCollection.Count <= leafIndex)
                {
                    break;
                }
                NodeModel leafNode = outLinks.getTargetNode() as NodeModel;

                BaseVisualModel model = BaseChartVisualModel.getVisualModel(leafNode, clusterChartDefs, defaultModel);
                Object tableObj;
                if (model != null && model.getPropertyValue<object>("nodetable", out tableObj))
                {
                    String lookupTable = tableObj.ToString();
                    ExpandedNodeModel expModel = _gridDataCollection[leafIndex];
                    bool dynamicBorderColor = false;

                    Object valueObj;
                    // Read before the border colour because a dynamic border suppresses the fixed
                    // border colour further down.
                    if (model.getPropertyValue<object>("dynamicbordercolor", out valueObj))
                    {
                        dynamicBorderColor = (bool)valueObj;
                        expModel.UseDynamicBorderColor = dynamicBorderColor;
                    }

                    if (model.getPropertyValue<object>("background", out valueObj))
                    {
                        Color bgColor = (Color)valueObj;
                        expModel.BackgroundColor = bgColor;
                    }
                    // The ramp is looked up by name among the main model's ramps. A ramp that is
                    // not a double ramp is stored as null.
                    if (model.getPropertyValue<object>("backgroundramp", out valueObj))
                    {
                        ColorRampModels models = parentModel.ColorRamps;
                        IColorRampModel ramp;
                        if (models.ColorRamps.TryGetValue(valueObj.ToString(), out ramp))
                        {
                            expModel.ColorRamp = ramp as ITypedColorRampModel<double>;
                        }
                    }
                    // Stored only when the named column exists in the leaf's table. Only one of
                    // the double and string values is set; the other is cleared. A column whose
                    // type can hold a double, such as double or object, is read as a number, and
                    // any other type is read as a string.
                    if (model.getPropertyValue<object>("backgroundrampvalue", out valueObj))
                    {
                        NLElementDataProvider provider = new NLElementDataProvider(lookupTable, parentModel);
                        IDataItemProvider testProvider = provider.createDataItemProvider(leafNode);
                        if (testProvider.ColumnExists(valueObj.ToString()))
                        {
                            expModel.ColorRampColumn = valueObj.ToString();
                            if (testProvider.ColumnDataType(valueObj.ToString()).IsAssignableFrom(typeof(double)))
                            {
                                double doubleValue = 0;
                                provider.GetDataValue<double>(leafNode, valueObj.ToString(), ref doubleValue);
                                expModel.ColorRampStrValue = null;
                                expModel.ColorRampDblValue = doubleValue;
                            }
                            else
                            {
                                String strValue = null;
                                provider.GetDataValue<String>(leafNode, valueObj.ToString(), ref strValue);
                                expModel.ColorRampDblValue = null;
                                expModel.ColorRampStrValue = strValue;
                            }
                        }
                    }
                    if (model.getPropertyValue<object>("tooltip", out valueObj))
                    {
                        String newValue = model.Model.MainModel.ReplaceText(valueObj.ToString(), leafNode, lookupTable,
                                                                        true,
                                                                        null);
                        // Template text is filled from the leaf's table and trimmed before it is
                        // stored.
                        expModel.TooltipString = newValue.Trim();
                    }
                    // A fixed border colour applies only when dynamicbordercolor is not set to
                    // true.
                    if (model.getPropertyValue<object>("bordercolor", out valueObj) && !dynamicBorderColor)
                    {
                        expModel.BorderColor = (Color)valueObj;
                    }
                    model.getPropertyValue<object>("borderramp", out valueObj);
                    model.getPropertyValue<object>("borderrampvalue", out valueObj);
                    // When borderthickness is present the row gets a uniform thickness of 1.
                    if (model.getPropertyValue<object>("borderthickness", out valueObj))
                    {
                        expModel.BorderThickness = new Thickness(1);
                    }
                    // The index advances only for leaves that got a row, so it stays in step with
                    // the order used when the rows were added.
                    leafIndex++;
                }
            }
        }

        /// <summary>
        /// Cleared by each structure rebuild. doneNodeExpanding runs a full update when it is set.
        /// </summary>
        private bool _updateNeeded;
        

        /// <summary>
        /// Point computed at the node side of the chart. preNodeExpanding sets it to the outer edge
        /// at y = 10, and layoutChildren moves it to the centre of the intermediate node.
        /// </summary>
        public Point JoinPoint { get; private set; }

        public event EventHandler<ExternalNodeClickedEventArgs> ExternalNodeClicked;

        public event EventHandler<EventArgs> CollapseChart;

        /// <summary>
        /// Set by preNodeExpanding and cleared by doneNodeExpanding. While it is set,
        /// MeasureOverride returns the available size without measuring.
        /// </summary>
        private bool _inAnimation = false;
        private NodeModel _intermediateNode;

        /// <summary>
        /// Title link callback found by handleUpdateStructure. A title click fires only when it is
        /// set.
        /// </summary>
        private String _callBack;

        /// <summary>
        /// The side is changed only when expanding; a collapse keeps the side from the expansion.
        /// When expanding, the layout runs with zero width. On Left with a 40-wide node this gives
        /// intermediateLeft = -40 and puts the grid to the left of that, so the content starts
        /// outside the canvas origin.
        /// </summary>
        public void preNodeExpanding(OutCodes side, Size finalSize, bool expanding)
        {
            if (expanding)
            {
                _side = side;
            }
            if (_side == OutCodes.Right)
            {
                JoinPoint = new Point(0, 10);
            }
            else if (_side == OutCodes.Left)
            {
                JoinPoint = new Point(finalSize.Width, 10);
            }
            _inAnimation = true;
            if (expanding)
            {
                layoutChildren(new Size(0, finalSize.Height));
            }
        }

        /// <summary>
        /// Slides the grid from Left 0 to minus the canvas width. Because FillBehavior is Stop, the
        /// grid's Left returns to its base value once the animation ends.
        /// </summary>
        public void beginSlideOutAnimation(double animationTime)
        {
            DoubleAnimation animation = new DoubleAnimation
            {
                From = 0,
                To = -this.ActualWidth,
                Duration = TimeSpan.FromSeconds(animationTime),
                FillBehavior = FillBehavior.Stop,
            };
            _dataGrid.BeginAnimation(Canvas.LeftProperty, animation);
        }

        /// <summary>
        /// Clears the animation flag first so the following Measure does real work, and clears
        /// _firstLoad so restyling no longer stops at the row count. It then measures with
        /// unbounded width, lays out with the measured size, and caps the grid's MaxWidth at its
        /// desired width.
        /// </summary>
        public void doneNodeExpanding()
        {
            _inAnimation = false;
            _firstLoad = false;
            if (_updateNeeded)
            {
                update(null);
            }
            Measure(new Size(Double.PositiveInfinity, ActualHeight));
            layoutChildren(_lastDesiredSize);
            _dataGrid.MaxWidth = _dataGrid.DesiredSize.Width;
        } 

        
        /// <summary>
        /// Raises LinkClicked with the intermediate node's key and the title callback, only when
        /// both the callback and a subscriber exist.
        /// </summary>
        private void _dataGrid_TitleClicked(object sender, EventArgs e)
        {
           
            if (_callBack != null && LinkClicked != null)
            {
                LinkClickedEventArgs args = new LinkClickedEventArgs(_intermediateNode.getKey(), _callBack);
                LinkClicked(this, args);
            }
            
        }


        /// <summary>
        /// Uses the first selected row. The event is raised only if that row's visual model defines
        /// a context menu; the text replacer is built from the leaf's node table.
        /// </summary>
        private void dataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            UpdateLayout();
            if (ChangeContextMenu == null)
            {
                return; 
            }

            if (_dataGrid.SelectedItems == null || _dataGrid.SelectedItems.Count < 1)
            {
                return; 
            }

            ExpandedNodeModel item = _dataGrid.SelectedItems[0] as ExpandedNodeModel;
            if (item == null)
            { 
                return; 
            }
            var node = item.Element;
            if (node == null)
            { 
                return; 
            }
         
            String lookupTable = null;
            item.VModel.getPropertyValue<string>("nodetable", out lookupTable);
                
            string contextMenu;
            if (item.VModel.getPropertyValue<string>("contextmenu", out contextMenu))
            {
                ChangeContextMenu(this, new ContextMenuChangeEventArgs(contextMenu, node.getKey(), new RootTextReplacer(node, lookupTable, VisualModel.MainModel), VisualModel.MainModel.TalkbackConstructor));
            }
        }

        /// <summary>
        /// Ignores rows that are not clickable. NodeClicked is raised first. Once the item
        /// containers exist, ExternalNodeClicked is raised with the size and position, relative to
        /// this canvas, of the row's content element.
        /// </summary>
        private void dataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_dataGrid.SelectedItems == null || _dataGrid.SelectedItems.Count < 1)
            {
                return;
            }
            ExpandedNodeModel item = _dataGrid.SelectedItems[0] as ExpandedNodeModel;
            if (item == null || !item.Clickable)
            {
                return;
            }
            fireNodeClicked(item);
            if (_dataGrid.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                var _selectedObject = this._dataGrid.Items[this._dataGrid.SelectedIndex];
                var _listItem = this._dataGrid.ItemContainerGenerator.ContainerFromItem(_selectedObject) as System.Windows.Controls.ListBoxItem;
                // Expects the ListBoxItem's first visual child to be a Border whose first child is
                // the row content; any other template structure makes these casts return null.
                var border = System.Windows.Media.VisualTreeHelper.GetChild(_listItem, 0) as Border;
                var selectedItem = System.Windows.Media.VisualTreeHelper.GetChild(border, 0) as FrameworkElement;

                fireExternalNodeClicked(selectedItem.ActualWidth, selectedItem.ActualHeight, selectedItem.TranslatePoint(new Point(0, 0), this), item);
            }
        }

        /// <summary>
        /// A click on the intermediate node asks listeners to collapse the chart.
        /// </summary>
        private void ExpandedNodeVisual_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (CollapseChart != null)
            {
                CollapseChart(this, new EventArgs());
            }
        }

        #endregion EVENT CONSUMERS
        #region EVENT PUBLISHERS
        /// <summary>
        /// Reports the leaf's key together with the intermediate node's key, plus a click string
        /// built from the leaf's visual model.
        /// </summary>
        private void fireNodeClicked(ExpandedNodeModel item)
        {
            if (NodeClicked == null)
            {
                return;
            }
            string argString = BaseChartVisual.createNodeClickString(item.Element, item.VModel, item.VModel.Model.MainModel);

            NodeClickedEventArgs e = new NodeClickedEventArgs(item.Element.getKey(), this._intermediateNode.getKey(), argString);
            NodeClicked(this, e);
        }

        /// <summary>
        /// Builds a node from the row's element, parent key and visual model, places it at the
        /// row's position and size, and passes it to ExternalNodeClicked subscribers.
        /// </summary>
        private void fireExternalNodeClicked(double width, double height, Point location, ExpandedNodeModel nodeModel)
        {
            SimpleNodeStandIn node = new SimpleNodeStandIn(nodeModel.Element, nodeModel.ParentKey, nodeModel.VModel);
            node.setLocation(location.X, location.Y);
            node.setNodeSize(new Size(width, height));
            if (ExternalNodeClicked != null)
            {
                ExternalNodeClicked(this, new ExternalNodeClickedEventArgs(node));
            }
        }
        #endregion EVENT PUBLISHERS

    }

}
