/*
 * Displays rows as a list-view grid whose columns are rebuilt from a column-definition model. Each
 * GenerateGridColumns call unhooks the old columns, recreates the row style, builds a GridView
 * with one text column per enabled definition, adds an Original Order entry to the header context
 * menu and applies the default sort. Each row is drawn as a rounded border around the standard
 * cell row plus an optional news line, with glow and hover highlighting driven by row data. A
 * title part in the control template acts as a link while ClickableTitle is set, and cleanUp
 * detaches the handlers that generation attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using JalvoRa;
using JalvoRa.DataGridView;

namespace NodeLinkChart.Visual.ClusterChart
{
    class ClusterChartDataGridView : DataGridView
    {
        /// <summary>
        /// Backs the font size of each row's news line, defaulting to 8. The row template binds to
        /// it on this control, so changing it restyles existing rows.
        /// </summary>
        public static readonly DependencyProperty NewsFontSizeProperty = DependencyProperty.Register(
            "NewsFontSize",
            typeof(double),
            typeof(ClusterChartDataGridView),
            new PropertyMetadata(8.0));
        public double NewsFontSize
        {
            get { return (double) GetValue(NewsFontSizeProperty); }
            set { SetValue(NewsFontSizeProperty, value); }
        }

        /// <summary>
        /// Gates all three title handlers. While false, the title neither changes cursor or
        /// underline nor raises TitleClicked.
        /// </summary>
        public bool ClickableTitle { get; set; }

        /// <summary>
        /// Raised with null event args; a click with no subscriber raises nothing.
        /// </summary>
        public event EventHandler<EventArgs> TitleClicked;

        public ClusterChartDataGridView()
        {
            CanResizeColumns = false;
        }

        /// <summary>
        /// Rebuilt on every column generation and assigned to ItemContainerStyle, replacing any
        /// style set earlier. Template bindings without a source read properties of each row item,
        /// such as BackgroundBrush, News and HasAlertGlow.
        /// </summary>
        private void initializeStyle()
        {
            Style itemStyle = new Style(typeof (ListViewItem));

            // keep the items stretched so that the full panel width turns to glowing when true 
            itemStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
            itemStyle.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Stretch));

            // add margin from the start so that when in glowing state no resize should occur
            itemStyle.Setters.Add
            (
                new Setter
                (
                    FrameworkElement.MarginProperty,
                    new Thickness(0,0,0,1)
                )
            );
            // need a border for the glowing effect
            FrameworkElementFactory borderPresenter =
                new FrameworkElementFactory(typeof(Border));
            // The name lets the alert and hover triggers below target this border with their
            // setters.
            borderPresenter.Name = "border";
            borderPresenter.SetValue(Border.CornerRadiusProperty, new CornerRadius(5));
            borderPresenter.SetBinding(Border.BackgroundProperty, new Binding("BackgroundBrush"));
            borderPresenter.SetBinding(Border.BorderBrushProperty, new Binding("BorderBrush"));
            borderPresenter.SetBinding(Border.BorderThicknessProperty, new Binding("BorderThickness"));

            FrameworkElementFactory stackPanel = new FrameworkElementFactory(typeof(StackPanel));
            
            // the classic bit
            FrameworkElementFactory comparisonPresenter =
                new FrameworkElementFactory(typeof(GridViewRowPresenter));
            // Content and the attached GridView column collection are passed through from the list
            // item, so the presenter lays out the row's cells under the grid's columns.
            comparisonPresenter.SetValue(GridViewRowPresenter.ContentProperty,
                new TemplateBindingExtension(GridViewRowPresenter.ContentProperty));
            comparisonPresenter.SetValue(GridViewRowPresenter.ColumnsProperty,
                new TemplateBindingExtension(GridView.ColumnCollectionProperty));

            stackPanel.AppendChild(comparisonPresenter);

            // the news TextBlock
            FrameworkElementFactory newsBlock =
                new FrameworkElementFactory(typeof(TextBlock));
            newsBlock.Name = "newsBlock";

            newsBlock.SetValue(TextBlock.TextProperty, new Binding("News"));
            newsBlock.SetValue(TextBlock.VisibilityProperty, Visibility.Visible);
            newsBlock.SetValue(TextBlock.ForegroundProperty, Brushes.White);
            newsBlock.SetValue(TextBlock.PaddingProperty, new Thickness(5, 0, 5, 0));
            
            // When this control's Width is set, the news line takes that same width rather than
            // sizing to its text.
            Binding widthBinding = new Binding("Width");
            widthBinding.Source = this;
            newsBlock.SetBinding(FrameworkElement.WidthProperty, widthBinding);
            
            Binding fontSizeBinding = new Binding("NewsFontSize");
            fontSizeBinding.Source = this;
            newsBlock.SetBinding(TextBlock.FontSizeProperty, fontSizeBinding);
            
            stackPanel.AppendChild(newsBlock);

            borderPresenter.AppendChild(stackPanel);

            ControlTemplate listitemtem = new ControlTemplate(typeof(ListViewItem));
            listitemtem.VisualTree = borderPresenter;

            itemStyle.Setters.Add(new Setter(Control.TemplateProperty, listitemtem));

            // Only a null News hides the line; an empty string keeps an empty, padded line
            // visible.
            DataTrigger newsCollapse = new DataTrigger();
            newsCollapse.Binding = new Binding("News");
            newsCollapse.Value = null;
            newsCollapse.Setters.Add(new Setter(TextBlock.VisibilityProperty, Visibility.Collapsed, "newsBlock"));
            
            listitemtem.Triggers.Add(newsCollapse);
            

            DataTrigger alert = new DataTrigger();
            alert.Binding = new Binding("HasAlertGlow");
            alert.Value = true;
            alert.Setters.Add(new Setter(Border.BorderBrushProperty, new Binding("AlertGlowBrush"), "border"));
            
            listitemtem.Triggers.Add(alert);

            // Highlighting needs the pointer over the item and both Clickable and AllowHighlight
            // true on the row. Because it is added after the alert trigger, it wins when both set
            // the border brush.
            MultiDataTrigger mouseOverTrigger = new MultiDataTrigger();
            mouseOverTrigger.Conditions.Add(new Condition(new Binding("IsMouseOver") { RelativeSource = RelativeSource.Self }, true));
            mouseOverTrigger.Conditions.Add(new Condition(new Binding("Clickable"), true));
            mouseOverTrigger.Conditions.Add(new Condition(new Binding("AllowHighlight"), true));
            mouseOverTrigger.Setters.Add(new Setter(Border.BorderBrushProperty, new Binding("HighlightBrush"), "border"));
            
            listitemtem.Triggers.Add(mouseOverTrigger);

            ItemContainerStyle = itemStyle;

            // Overrides the grid's own chrome so only the row borders show.
            Background = Brushes.Transparent;
            BorderBrush = Brushes.Transparent;
            BorderThickness = new Thickness(0);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The title hooks exist only when the applied template has a TextBlock named
            // PART_Title. Otherwise, title hover and clicks do nothing.
            TextBlock title = GetTemplateChild("PART_Title") as TextBlock;
            if (title != null)
            {
                title.MouseEnter += Title_MouseEnter;
                title.MouseLeave += Title_MouseLeave;
                title.MouseLeftButtonUp += Title_MouseLeftButtonUp;
            }
        }
        
        /// <summary>
        /// Performs the click of the title text block.  This generates a click event which the host can sub to and 
        /// does stuff.
        /// </summary>
        private void Title_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!ClickableTitle)
            {
                return;
            }
            var block = sender as TextBlock;
            if (block != null)
            {
                // Reading the delegate into a local first means the null test and the call see the
                // same subscriber list. The sender passed on is the title TextBlock, not this
                // grid.
                var handler = this.TitleClicked;
                if (handler != null)
                {
                    handler(sender, null);
                }
            }
        }

        private void Title_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!ClickableTitle)
            {
                return;
            }
            
            this.Cursor = Cursors.Arrow;
            
            var block = sender as TextBlock;
            if (block != null)
            {
                // Clearing removes all decorations, so any decoration the template gave the title
                // is also gone after hovering.
                block.TextDecorations = null; 
            }

        }

        private void Title_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!ClickableTitle)
            {
                return;
            }

            this.Cursor = Cursors.Hand;
            
            var block = sender as TextBlock;
            if (block != null)
            {
                block.TextDecorations = TextDecorations.Underline;
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Column headers are GridViewColumnHeader, a ButtonBase, so their bubbling clicks, and
            // clicks from any other button inside, reach HeaderClickedHeader.
            AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent,
                        new RoutedEventHandler(HeaderClickedHeader));
        }

        protected override void GenerateGridColumns(object model)
        {
            // Collects the headers of disabled columns in the current view. Definitions matching
            // them are left out of the new view, so a disabled column stays out after
            // regeneration.
            List<string> excludedCols = new List<string>();
            // unhook the changed property handling of the existing columns
            // Don't need to do this for default/SET columns
            if (!UseDefaultView && View != null)
            {
                GridView gv = View as GridView;
                if (gv != null)
                {
                    foreach (DataGridViewColumn gridViewColumn in gv.Columns)
                    {
                        // Unsubscribing the old columns before the view is replaced keeps them
                        // from calling back into this grid after they are discarded.
                        gridViewColumn.PropertyChanged -= _gridViewColumnPropertyChanged;
                        if (!gridViewColumn.IsEnabled)
                        {
                            excludedCols.Add(gridViewColumn.Header.ToString());
                        }
                    }
                }
            }
            initializeStyle();       
            GridView gridView = new GridView();

            // The header template and container style are looked up by resource key. A key that
            // resolves to nothing gives null, which leaves the default look.
            if (!string.IsNullOrEmpty(ColumnHeaderNotSortedTemplate))
            {
                gridView.ColumnHeaderTemplate =
                            (DataTemplate) TryFindResource(ColumnHeaderNotSortedTemplate);
            }

            if (!string.IsNullOrEmpty(ColumnHeaderContainerStyle))
            {
                gridView.ColumnHeaderContainerStyle =
                            (Style) TryFindResource(ColumnHeaderContainerStyle);
            }
                
            ContextMenu columnHeaderContextMenu = new ContextMenu();
            
            columnHeaderContextMenu.StaysOpen = true;
                
            // create columns from column definitions

            IList<DataGridViewColumn> captureColumn = PropertyInfoEngine.GetColumnDefinitions<DataGridViewColumn>(
                (IColumnDefinitionProvider) model,
                (def, columnId) =>
                    {
                        // Returning null drops this definition; the add loop below skips null
                        // entries.
                        if (excludedCols.Contains(def.ColumnId))
                        {
                            return null;
                        }
                        // Cell bindings go through the row's ColumnDefs indexer with the column
                        // id, so each cell reads its own definition's content and brush per row.
                        string path = "ColumnDefs[" + columnId + "].";

                        DataGridViewColumn col = null;
                        col = new DataGridViewColumn(def.HeaderTitle, columnId);

                        // listen for changes so we can update when changes are made
                        col.PropertyChanged += _gridViewColumnPropertyChanged;

                        Binding contentBinding = new Binding(path + DataGridColumnDefinition.ContentPropertyName);

                        FrameworkElementFactory textblock = new FrameworkElementFactory(typeof (TextBlock));
                        textblock.SetBinding(TextBlock.TextProperty, contentBinding);

                        // The tooltip comes from the row's TooltipString, so it is the same for
                        // every cell in that row.
                        textblock.SetBinding(ToolTipProperty, new Binding("TooltipString"));

                        textblock.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);
                        textblock.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 0, 4, 0));
                        textblock.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

                        // A per-row foreground binding is used only when the definition has a
                        // brush at generation time. Otherwise, the text is fixed white.
                        if (def.ForegroundBrush != null)
                        {
                            textblock.SetBinding(TextBlock.ForegroundProperty,
                                                 new Binding(path + DataGridColumnDefinition.ForegroundBrushPropertyName));
                        }
                        else
                        {
                            textblock.SetValue(TextBlock.ForegroundProperty, Brushes.White);
                        }

                        textblock.SetValue(TextBlock.TextAlignmentProperty, def.Alignment);
                        
                        DataTemplate cellContent = new DataTemplate();
                        cellContent.VisualTree = textblock;

                        col.CellTemplate = cellContent;

                        return col;
                    }
                );

            // Columns are added in the provider's order, and any column whose header text is in
            // the excluded list is also left out.
            foreach (DataGridViewColumn col in captureColumn)
            {
                if(col != null && !excludedCols.Contains(col.Header.ToString()))
                    gridView.Columns.Add(col);
            }

            MenuItem originalOrder = new MenuItem();
                
            originalOrder.IsCheckable = true;
            originalOrder.IsChecked = true;
            originalOrder.Header = "Original Order";
            // The tag is the key: menuItem_Click sorts by it, and HeaderClickedHeader finds this
            // item by it.
            originalOrder.Tag = "OriginalOrderID";
            originalOrder.Click += menuItem_Click;

            if (columnHeaderContextMenu.Items.Count > 0)
            {
                columnHeaderContextMenu.Items.Add(new Separator());
            }

            columnHeaderContextMenu.Items.Add(originalOrder);

            gridView.ColumnHeaderContextMenu = columnHeaderContextMenu;

            View = gridView;

                // The default sort runs only after the new view is assigned, so it applies to the
                // rebuilt columns.
                if (View != null)
                {
                    SortDefaultColumn();
                }
        }

        /// <summary>
        /// Runs the base handling first. For a menu item with a string tag, it then checks the
        /// item, clears the header sort indicators and sorts ascending by that tag. After that, the
        /// menu is closed and the event marked handled.
        /// </summary>
        protected override void menuItem_Click(object sender, RoutedEventArgs e)
        {
            base.menuItem_Click(sender, e);

            var newSortMenuItem = sender as MenuItem;
            if (newSortMenuItem != null && newSortMenuItem.Tag != null && newSortMenuItem.Tag is string)
            {
                newSortMenuItem.IsChecked = true;
                clearSortTemplate();
                Sort(newSortMenuItem.Tag as string, ListSortDirection.Ascending, true);
            }
            ((GridView) View).ColumnHeaderContextMenu.IsOpen = false;
            e.Handled = true;
        }

        private void HeaderClickedHeader(object sender, RoutedEventArgs e)
        {
            // Expects View to be the GridView built by GenerateGridColumns, since its context menu
            // is read directly.
            var ContextMenu = (View as GridView).ColumnHeaderContextMenu;

            foreach (var item in ContextMenu.Items)
            {
                var newSortMenuItem = item as MenuItem;
                if (newSortMenuItem != null && newSortMenuItem.Tag != null && newSortMenuItem.Tag is string)
                {
                    // Any header click switches the Original Order entry off, so its check shows
                    // only while that order is active.
                    if (newSortMenuItem.Tag as string == "OriginalOrderID")
                        newSortMenuItem.IsChecked = false;
                }
            }
        }
        /// <summary>
        /// Call this when discarding the grid. It detaches the header click handler, the column
        /// change handlers and the context menu handlers, but only when a non-default GridView is
        /// set.
        /// </summary>
        public void cleanUp()
        {
            if (!UseDefaultView && View != null)
            {
                GridView gv = View as GridView;
                if (gv != null)
                {
                    // A new delegate to the same method and instance compares equal, so this
                    // removes the handler added in OnInitialized.
                    RemoveHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent,
                        new RoutedEventHandler(HeaderClickedHeader));

                    // unhook the changed property handling of the existing columns
                    // Don't need to do this for default/SET columns
                    foreach (DataGridViewColumn gridViewColumn in gv.Columns)
                    {
                        gridViewColumn.PropertyChanged -= _gridViewColumnPropertyChanged;
                    }
                    ContextMenu columnHeaderContextMenu = gv.ColumnHeaderContextMenu;
                    foreach (var item in columnHeaderContextMenu.Items)
                    {
                        if (item is MenuItem)
                        {
                            (item as MenuItem).Click -= menuItem_Click;
                        }
                    }
                }
            }
        }
    }
}
