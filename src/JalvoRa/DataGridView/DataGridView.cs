/*
 * Displays a list in a GridView whose columns are built by reflection from the runtime type of the
 * first item, and rebuilds them when the items source changes. Each generated column is listed in
 * a header context menu that turns it on or off. Clicking a header sorts the default collection
 * view and swaps header templates looked up by resource key. Template page buttons are shown
 * according to AllowPaging, IsPagable, IsAtTop and IsAtBottom, and they scroll either directly or
 * through a ScrollViewerOffsetMediator. The page buttons and the scroll handler depend on the
 * panel that OnLoad captures, so they need the control to have loaded first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Data;
using System.Collections.Specialized;
using JalvoRa;
using JalvoRa.DataGridView;
using JalvoRa.DataGridView.LayoutManager;
using CommonWPF;

namespace JalvoRa.DataGridView
{
    /// <summary>
    /// A custom list view based on the GridView control.  Lists are recreated and sorted should
    /// the underlying model type change.  This grid also has paging as well as Animated Scrolling
    /// capabilities.  It also supports templated sorting headers and the ability to change sorted 
    /// columns.
    /// </summary>
    [TemplatePart(Name = "PART_Title", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_PageUp", Type = typeof(Button))]
    [TemplatePart(Name = "PART_PageDown", Type = typeof(Button))]
    public class DataGridView : ListView
    {
        #region Attached Property

        /// <summary>
        /// The header template and style properties hold resource keys rather than objects; each
        /// one is resolved with TryFindResource at the moment a header changes, and a key that is
        /// not found resolves to null.
        /// </summary>
        public static readonly DependencyProperty ColumnHeaderSortedAscendingTemplateProperty =
            DependencyProperty.Register("ColumnHeaderSortedAscendingTemplate",
                                        typeof(string), typeof(DataGridView));

        public static readonly DependencyProperty ColumnHeaderSortedDescendingTemplateProperty =
            DependencyProperty.Register("ColumnHeaderSortedDescendingTemplate",
                                        typeof(string), typeof(DataGridView));

        public static readonly DependencyProperty ColumnHeaderNotSortedTemplateProperty =
            DependencyProperty.Register("ColumnHeaderNotSortedTemplate",
                                        typeof(string), typeof(DataGridView));

        public static readonly DependencyProperty ColumnHeaderContainerStyleProperty =
            DependencyProperty.Register("ColumnHeaderContainerStyle",
                                        typeof(string), typeof(DataGridView));

        /// <summary>
        /// Sort casts this value to GridViewCustomMultiComparer, which accumulates sort keys; a
        /// null value makes Sort use a single SortDescription instead. The default instance lives
        /// in the metadata, so every grid that does not set its own value shares it.
        /// </summary>
        public static readonly DependencyProperty CustomSorterProperty =
            DependencyProperty.Register("CustomSorter",
                                        typeof(IComparer), typeof(DataGridView),
                                        new PropertyMetadata(new DefaultGridViewComparer()));

        public static readonly DependencyProperty CanResizeColumnsProperty =
            DependencyProperty.Register("CanResizeColumns",
                                        typeof(bool), typeof(DataGridView),
                                        new PropertyMetadata(true));

        /// <summary>
        /// Written only from ScrollOwner_ScrollChanged. It defaults to true, so the page-up button
        /// stays hidden until the first scroll event.
        /// </summary>
        public static readonly DependencyPropertyKey IsAtTopKey =
            DependencyProperty.RegisterReadOnly("IsAtTop",
                                                     typeof(bool), typeof(DataGridView),
                                                     new PropertyMetadata(true));
        public static readonly DependencyProperty IsAtTopProperty =
            IsAtTopKey.DependencyProperty;

        /// <summary>
        /// Defaults to true like IsAtTop, so the page-down button is also hidden until a scroll
        /// event recomputes this value.
        /// </summary>
        public static readonly DependencyPropertyKey IsAtBottomKey =
            DependencyProperty.RegisterReadOnly("IsAtBottom",
                                                     typeof(bool), typeof(DataGridView),
                                                     new PropertyMetadata(true));
        public static readonly DependencyProperty IsAtBottomProperty =
            IsAtBottomKey.DependencyProperty;

        /// <summary>
        /// Defaults to true. The change callback creates the mediator or detaches it from the
        /// scroll viewer.
        /// </summary>
        public static readonly DependencyProperty AnimatedScrollProperty =
            DependencyProperty.Register("AnimatedScroll",
                                        typeof(bool),
                                        typeof(DataGridView),
                                        new PropertyMetadata(true, OnAnimatedScrollChange));

        /// <summary>
        /// The metadata gives no default, so the value starts at TimeSpan.Zero;
        /// ApplyAnimatedScrollSettings checks where the value came from, not the value itself, to
        /// tell whether it was set.
        /// </summary>
        public static readonly DependencyProperty AnimatedScrollTimeProperty =
            DependencyProperty.Register("AnimatedScrollTime",
                                        typeof(TimeSpan),
                                        typeof(DataGridView),
                                        new PropertyMetadata(OnAnimatedScrollTimeChange));

        public static readonly DependencyProperty AnimatedScrollSplineProperty =
            DependencyProperty.Register("AnimatedScrollSpline",
                                        typeof(KeySpline),
                                        typeof(DataGridView),
                                        new PropertyMetadata(OnAnimatedScrollSplineChange));

        public static readonly DependencyProperty AllowPagingProperty =
            DependencyProperty.Register("AllowPaging",
                                        typeof(bool),
                                        typeof(DataGridView),
                                        new PropertyMetadata(true));
        
        /// <summary>
        /// Set only through the Items.Count binding made in OnLoad, where PagableConverter decides
        /// whether the items overflow the panel.
        /// </summary>
        private static readonly DependencyProperty IsPagableProperty =
            DependencyProperty.Register("IsPagable",
                                        typeof(bool),
                                        typeof(DataGridView),
                                        new PropertyMetadata(false));

        private static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title",
                                        typeof(string),
                                        typeof(DataGridView),
                                        new PropertyMetadata(null));
        #endregion

        private DataGridViewColumn _lastSortedOnColumn;
        private ListSortDirection _lastDirection;
        /// <summary>
        /// Keeping one delegate instance lets GenerateGridColumns unsubscribe the same handler from
        /// old columns before it builds new ones.
        /// </summary>
        protected PropertyChangedEventHandler _gridViewColumnPropertyChanged;
        private bool _useDefaultView;
        /// <summary>
        /// True once columns have been generated from a non-empty list. While false, every item
        /// change tries again, so the first items added to an empty control create the columns.
        /// </summary>
        private bool _hasGridViewBeenSet;
        protected DataGridViewLayoutManager _layoutManager;

        public DataGridView()
        {
            VirtualizingStackPanel.SetIsVirtualizing(this, true);
            // Recycling reuses item containers while scrolling. The paging math in this class
            // treats offsets and viewport height as item counts.
            VirtualizingStackPanel.SetVirtualizationMode(this, VirtualizationMode.Recycling);
            _gridViewColumnPropertyChanged = new PropertyChangedEventHandler(DataGridViewPropertyChanged);
            _layoutManager = new DataGridViewLayoutManager(this);
            // The template with the title and page parts comes from the enclosing resources.
            SetResourceReference(StyleProperty, typeof(DataGridView));
            SnapsToDevicePixels = true;
            // The items host and scroll viewer exist only after loading, so the paging and
            // scrolling hookup waits for this event.
            Loaded += OnLoad;
        }

        #region public methods

        public string ColumnHeaderSortedAscendingTemplate
        {
            get { return (string)GetValue(ColumnHeaderSortedAscendingTemplateProperty); }
            set { SetValue(ColumnHeaderSortedAscendingTemplateProperty, value); }
        }
        public string ColumnHeaderSortedDescendingTemplate
        {
            get { return (string)GetValue(ColumnHeaderSortedDescendingTemplateProperty); }
            set { SetValue(ColumnHeaderSortedDescendingTemplateProperty, value); }
        }
        public string ColumnHeaderNotSortedTemplate
        {
            get { return (string)GetValue(ColumnHeaderNotSortedTemplateProperty); }
            set { SetValue(ColumnHeaderNotSortedTemplateProperty, value); }
        }
        public string ColumnHeaderContainerStyle
        {
            get { return (string)GetValue(ColumnHeaderContainerStyleProperty); }
            set { SetValue(ColumnHeaderContainerStyleProperty, value); }
        }
        public IComparer CustomSorter
        {
            get { return (IComparer)GetValue(CustomSorterProperty); }
            set { SetValue(CustomSorterProperty, value); }
        }
        public bool CanResizeColumns
        {
            get { return (bool)GetValue(CanResizeColumnsProperty); }
            set { SetValue(CanResizeColumnsProperty, value); }
        }
        public bool IsAtTop
        {
            get { return (bool)GetValue(IsAtTopProperty); }
            private set { SetValue(IsAtTopKey, value); }
        }
        public bool IsAtBottom
        {
            get { return (bool)GetValue(IsAtBottomProperty); }
            private set { SetValue(IsAtBottomKey, value); }
        }
        /// <summary>
        /// A plain field, not a dependency property. When true, column generation is skipped and
        /// the View is left as set.
        /// </summary>
        public bool UseDefaultView
        {
            get { return _useDefaultView; }
            set { _useDefaultView = value; }
        }

        /// <summary>
        /// When turned on, the mediator is created once and bound to the first ScrollViewer in the
        /// visual tree; before the template exists none is found, and OnLoad does the binding
        /// later. When turned off, the mediator is kept but detached, so turning it on again reuses
        /// it.
        /// </summary>
        public static void OnAnimatedScrollChange(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataGridView dgv = o as DataGridView;
            if ((bool)e.NewValue)
            {
                if(dgv._svOffsetMediator == null)
                {
                    dgv._svOffsetMediator = new ScrollViewerOffsetMediator();
                    dgv.ApplyAnimatedScrollSettings();
                }

                ScrollViewer sv = WPFUtils.GetVisualChild<ScrollViewer>(dgv);
                if (sv != null)
                {
                    Binding binding = new Binding();
                    binding.Source = sv;
                    dgv._svOffsetMediator.SetBinding(ScrollViewerOffsetMediator.ScrollViewerProperty, binding);
                }
            }
            else if (dgv._svOffsetMediator != null)
            {
                dgv._svOffsetMediator.ScrollViewer = null;
                BindingOperations.ClearBinding(dgv._svOffsetMediator, ScrollViewerOffsetMediator.ScrollViewerProperty);
            }
        }
        public bool AnimatedScroll
        {
            get { return (bool)GetValue(AnimatedScrollProperty); }
            set { SetValue(AnimatedScrollProperty, value); }
        }
        /// <summary>
        /// Only forwards the value when a mediator already exists; a time set earlier is applied
        /// when the mediator is created.
        /// </summary>
        public static void OnAnimatedScrollTimeChange(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataGridView dgv = o as DataGridView;
            if (dgv._svOffsetMediator != null)
            {
                dgv._svOffsetMediator.ScrollingTime = (TimeSpan)e.NewValue;
            }
        }
        public TimeSpan AnimatedScrollTime
        {
            get { return (TimeSpan)GetValue(AnimatedScrollTimeProperty); }
            set { SetValue(AnimatedScrollTimeProperty, value); }
        }
        public static void OnAnimatedScrollSplineChange(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataGridView dgv = o as DataGridView;
            if (dgv._svOffsetMediator != null)
            {
                dgv._svOffsetMediator.ScrollingSpline = e.NewValue as KeySpline;
            }
        }
        public KeySpline AnimatedScrollSpline
        {
            get { return (KeySpline)GetValue(AnimatedScrollSplineProperty); }
            set { SetValue(AnimatedScrollSplineProperty, value); }
        }
        public bool AllowPaging
        {
            get { return (bool)GetValue(AllowPagingProperty); }
            set { SetValue(AllowPagingProperty, value); }
        }
        private bool IsPagable
        {
            get { return (bool)GetValue(IsPagableProperty); }
            set { SetValue(IsPagableProperty, value); }
        }
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// The page buttons' visibility combines four inputs: AllowPaging and IsPagable through
        /// BooleanToVisibilityConverter, plus the negated IsAtTop or IsAtBottom, all merged by
        /// ShowPagingConverter. Any template part that is missing is skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Binding allowPagingBinding = new Binding("AllowPaging");
            allowPagingBinding.Source = this;
            allowPagingBinding.Converter = new BooleanToVisibilityConverter();

            Binding isPagableBinding = new Binding("IsPagable");
            isPagableBinding.Source = this;
            isPagableBinding.Converter = new BooleanToVisibilityConverter();

            // This multi-binding is never set on an element; it only supplies its converter and
            // inputs to withPagingInputs for each button.
            MultiBinding showPagingBinding = new MultiBinding();
            showPagingBinding.Converter = new ShowPagingConverter();
            showPagingBinding.Bindings.Add(allowPagingBinding);
            showPagingBinding.Bindings.Add(isPagableBinding);

            NegativeBooleanToVisibilityConverter negativeConverter = new NegativeBooleanToVisibilityConverter();

            Button pgUp = GetTemplateChild("PART_PageUp") as Button;
            if (pgUp != null)
            {
                // The click handlers read _vsp, which is only assigned in OnLoad.
                pgUp.Click += pgUp_Click;
                Binding isAtTopBinding = new Binding("IsAtTop");
                isAtTopBinding.Source = this;
                isAtTopBinding.Converter = negativeConverter;
                pgUp.SetBinding(UIElement.VisibilityProperty, withPagingInputs(showPagingBinding, isAtTopBinding));
            }

            Button pgDown = GetTemplateChild("PART_PageDown") as Button;
            if (pgDown != null)
            {
                pgDown.Click += pgDown_Click;
                Binding isAtBottomBinding = new Binding("IsAtBottom");
                isAtBottomBinding.Source = this;
                isAtBottomBinding.Converter = negativeConverter;
                pgDown.SetBinding(UIElement.VisibilityProperty, withPagingInputs(showPagingBinding, isAtBottomBinding));
            }

            TextBlock title = GetTemplateChild("PART_Title") as TextBlock;
            if (title != null)
            {
                Binding titleBinding = new Binding("Title");
                titleBinding.Source = this;
                title.SetBinding(TextBlock.TextProperty, titleBinding);

                Binding titleVisibilityBinding = new Binding("Title");
                titleVisibilityBinding.Source = this;
                // TextToVisibilityConverter sets the title's visibility from its text, so a grid
                // without a Title can hide its title part.
                titleVisibilityBinding.Converter = new TextToVisibilityConverter();
                title.SetBinding(UIElement.VisibilityProperty, titleVisibilityBinding);
            }
        }

        /// <summary>
        /// The paging inputs and one more input in one binding, since a second binding on a page
        /// button's Visibility would replace the first.
        /// </summary>
        private static MultiBinding withPagingInputs(MultiBinding showPagingBinding, Binding input)
        {
            // Each button gets its own MultiBinding, with the shared converter and the two paging
            // inputs copied ahead of its own input. ShowPagingConverter therefore always sees
            // AllowPaging, IsPagable, then the edge flag.
            MultiBinding binding = new MultiBinding();
            binding.Converter = showPagingBinding.Converter;
            foreach (BindingBase pagingInput in showPagingBinding.Bindings)
                binding.Bindings.Add(pagingInput);
            binding.Bindings.Add(input);
            return binding;
        }

        #endregion

        #region utility methods
        /// <summary>
        /// Created lazily by OnLoad or OnAnimatedScrollChange, and only while AnimatedScroll is
        /// true.
        /// </summary>
        ScrollViewerOffsetMediator _svOffsetMediator;

        protected override void OnInitialized(EventArgs e)
        {
            // The header of a GridView column is a ButtonBase, so its clicks bubble up to this
            // handler. Page-button clicks arrive here too, and the handler filters by
            // OriginalSource.
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(GridViewColumnHeaderClickedHandler));
            base.OnInitialized(e);
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            // A Reset arrives with null NewItems, and generation then just leaves the flag false.
            if (!_hasGridViewBeenSet)
            {
                //The list has been changed so create the new GridView to contain the columns for the current list.
                GenerateGridViewColumnsForNewDataType(e.NewItems);
            }
            base.OnItemsChanged(e);
        }
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // The new source must be an IList or null, since the cast below requires it. Only its
            // first element decides the columns.
            GenerateGridViewColumnsForNewDataType((IList)newValue);
            base.OnItemsSourceChanged(oldValue, newValue);
        }

        private VirtualizingStackPanel _vsp;
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            //get the View and hook into the VerticalOffset so we can do the paging
            var fieldInfo = typeof(ItemsControl).GetField("_itemsHost", BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.Instance);
            // Reads the items host panel through reflection on ItemsControl's non-public
            // "_itemsHost" field and assumes that panel is a VirtualizingStackPanel.
            _vsp = (VirtualizingStackPanel)fieldInfo.GetValue(this);
            _vsp.ScrollOwner.ScrollChanged += ScrollOwner_ScrollChanged;

            if (AnimatedScroll)
            {
                if (_svOffsetMediator == null)
                {
                    _svOffsetMediator = new ScrollViewerOffsetMediator();
                    ApplyAnimatedScrollSettings();
                }

                // A MultiSidedScrollViewer is preferred when present; otherwise the first plain
                // ScrollViewer is used.
                ScrollViewer sv = WPFUtils.GetVisualChild<MultiSidedScrollViewer>(this);
                if (sv == null)
                {
                    sv = WPFUtils.GetVisualChild<ScrollViewer>(this);
                }
                if (sv != null)
                {
                    Binding binding = new Binding();
                    binding.Source = sv;
                    _svOffsetMediator.SetBinding(ScrollViewerOffsetMediator.ScrollViewerProperty, binding);
                }
            }

            //Is it enabled for paging.
            Binding bind = new Binding("Count");
            // Binding to Items.Count keeps IsPagable current as items are added or removed. The
            // panel is passed so the converter can compare the count with what fits.
            bind.Source = this.Items;
            bind.Converter = new PagableConverter();
            bind.ConverterParameter = _vsp;
            this.SetBinding(IsPagableProperty, bind);
        }
        private void ApplyAnimatedScrollSettings()
        {
            // The time is forwarded only when it was set from any non-default source, so the
            // mediator's own default is not overwritten by TimeSpan.Zero.
            if (DependencyPropertyHelper.GetValueSource(this, AnimatedScrollTimeProperty).BaseValueSource != BaseValueSource.Default)
            {
                _svOffsetMediator.ScrollingTime = AnimatedScrollTime;
            }
            if (AnimatedScrollSpline != null)
            {
                _svOffsetMediator.ScrollingSpline = AnimatedScrollSpline;
            }
        }
        private void ScrollOwner_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Offsets and viewport are item counts and are truncated to int. With 100 items, a
            // viewport of 20 and an offset of 80, 80 + 20 >= 100 gives IsAtBottom true; an offset
            // of 0.4 truncates to 0 and counts as top.
            IsAtTop = (int)_vsp.VerticalOffset == 0;
            IsAtBottom = (int)_vsp.VerticalOffset + (int)_vsp.ViewportHeight >= Items.Count;
        }
        private void pgDown_Click(object sender, RoutedEventArgs e)
        {
            if (AnimatedScroll)
            {
                 // Moves one viewport less one item, so the last visible row becomes the first.
                 // With an offset of 10 and a viewport of 20, the target is 10 + 19 = 29.
                 _svOffsetMediator.VerticalOffsetTarget = (int)_vsp.VerticalOffset + ((int)_vsp.ViewportHeight - 1);
            }
            else
            {
                _vsp.PageDown();
            }
        }
        private void pgUp_Click(object sender, RoutedEventArgs e)
        {
            if (AnimatedScroll)
            {
                // The mirror of page down: from an offset of 29 with a viewport of 20, the target
                // is 29 - 19 = 10. Near the top the result can fall below zero, for example 5 - 19
                // = -14.
                _svOffsetMediator.VerticalOffsetTarget = (int)_vsp.VerticalOffset - ((int)_vsp.ViewportHeight - 1);
            }
            else
            {
                _vsp.PageUp();
            }
        }
        /// <summary>
        /// Column property changes that involve IsEnabled are raised as ColumnStateChange, carrying
        /// the action that DataGridViewColumn derives from the change.
        /// </summary>
        private void DataGridViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DataGridViewColumn col = sender as DataGridViewColumn;
            if (DataGridViewColumn.IsEnabledPropertyChanged(e))
            {
                if (ColumnStateChange != null)
                {
                    ColumnStateChange(this, new ColumnStateChangeEventArgs(col, DataGridViewColumn.GetActionFromPropertyChanged(col, e)));
                }
            }
        }
        private event EventHandler<ColumnStateChangeEventArgs> ColumnStateChange;
        #endregion

        #region GridViewSorter Attached Property Changed Handler

        /// <summary>
        /// Only header clicks on a DataGridViewColumn with a SortProperty sort the view; the
        /// padding header past the last column is ignored. Repeated clicks on the same sort
        /// property alternate direction, and a new property starts ascending.
        /// </summary>
        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;

            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                var getColumn = headerClicked.Column as DataGridViewColumn;
                if (getColumn != null)
                {
                    if (getColumn.SortProperty != null)
                    {
                        ListSortDirection direction;

                        // Columns count as the same when their SortProperty values are equal, not
                        // when they are the same column object.
                        if (_lastSortedOnColumn == null || _lastSortedOnColumn.SortProperty == null ||
                            !getColumn.SortProperty.Equals(_lastSortedOnColumn.SortProperty))
                        {
                            // New column to sort on -- always ascending first
                            direction = ListSortDirection.Ascending;
                        }
                        else // sort by same column as last sort, flip the sort direction
                        {
                            if (_lastDirection == ListSortDirection.Ascending)
                            {
                                direction = ListSortDirection.Descending;
                            }
                            else
                            {
                                direction = ListSortDirection.Ascending;
                            }
                        }
                        object sortBy = getColumn.SortProperty;

                        // clearFirst is false, so a multi-comparer adds this key to the ones it
                        // already holds rather than replacing them.
                        Sort(sortBy, direction, false);

                        // Remove arrow from previously sorted header
                        clearSortTemplate();
                        // clearSortTemplate runs before _lastSortedOnColumn is reassigned so that
                        // it resets the previous column. When the same column is clicked again,
                        // the reset is overwritten just below.
                        if (direction == ListSortDirection.Ascending)
                        {
                            if (!string.IsNullOrEmpty(this.ColumnHeaderSortedAscendingTemplate))
                            {
                                // A key that is not found yields null, which leaves the header
                                // without a template.
                                getColumn.HeaderTemplate =
                                    TryFindResource(this.ColumnHeaderSortedAscendingTemplate) as DataTemplate;
                            }
                            else
                            {
                                getColumn.HeaderTemplate = null;
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(this.ColumnHeaderSortedDescendingTemplate))
                            {
                                getColumn.HeaderTemplate =
                                    TryFindResource(this.ColumnHeaderSortedDescendingTemplate) as DataTemplate;
                            }
                            else
                            {
                                getColumn.HeaderTemplate = null;
                            }
                        }
                        _lastSortedOnColumn = getColumn;
                        _lastDirection = direction;
                    }
                }
            }
        }

        /// <summary>
        /// Resets the last sorted column's header to the not-sorted template, or to no template
        /// when that key is empty. It does nothing when no column has been sorted yet.
        /// </summary>
        protected void clearSortTemplate()
        {
            if (_lastSortedOnColumn != null)
            {
                if (!string.IsNullOrEmpty(this.ColumnHeaderNotSortedTemplate))
                {
                    _lastSortedOnColumn.HeaderTemplate =
                        TryFindResource(this.ColumnHeaderNotSortedTemplate) as DataTemplate;
                }
                else
                {
                    _lastSortedOnColumn.HeaderTemplate = null;
                }
            }
        }

        #endregion

        #region GridView Setting and Creation

        /// <summary>
        /// Only the runtime type of element 0 is used. A null or empty list clears
        /// _hasGridViewBeenSet so that a later item change retries generation.
        /// </summary>
        protected virtual void GenerateGridViewColumnsForNewDataType(IList newValues)
        {
            if (UseDefaultView)
            {
                return;
            }
            if (newValues == null || newValues.Count == 0)
            {
                _hasGridViewBeenSet = false;
                return;
            }
            _hasGridViewBeenSet = true;

            GenerateGridColumns(newValues[0]);
        }

        protected virtual void GenerateGridColumns(object model)
        {
            GenerateGridColumns(model.GetType());
        }

        protected virtual void GenerateGridColumns(Type type)
        {
            // Headers of columns that are currently turned off; columns with these headers are
            // left out of the rebuilt view.
            List<string> onesToKeep = new List<string>();
            List<object> headerColumns = new List<object>();

            if (!UseDefaultView && View != null)
            {
                GridView ug = View as GridView;
                if (ug != null)
                {

                    // Every existing column is cast to DataGridViewColumn and unsubscribed, so
                    // discarded columns stop raising ColumnStateChange.
                    foreach (DataGridViewColumn Col in ug.Columns)
                    {
                        ((INotifyPropertyChanged)Col).PropertyChanged -= _gridViewColumnPropertyChanged;
                        if (!Col.IsEnabled)
                        {
                            onesToKeep.Add(Col.Header.ToString());
                        }
                        headerColumns.Add(Col.Header);
                    }
                }
            }

            GridView newGridView = new GridView();

            if (!string.IsNullOrEmpty(ColumnHeaderNotSortedTemplate))
            {
                // The direct cast means a resource of another type under this key throws, while a
                // missing key gives null.
                newGridView.ColumnHeaderTemplate =
                    (DataTemplate)TryFindResource(ColumnHeaderNotSortedTemplate);
            }

            if (!string.IsNullOrEmpty(ColumnHeaderContainerStyle))
            {
                newGridView.ColumnHeaderContainerStyle =
                    (Style)TryFindResource(ColumnHeaderContainerStyle);
            }

            // One shared header menu with a checkable item for each property. StaysOpen keeps it
            // open until menuItem_Click closes it.
            ContextMenu context = new ContextMenu();
            context.StaysOpen = true;

            // The factory runs for each property that PropertyInfoEngine yields for the type, and
            // it also adds that property's menu item.
            IList<DataGridViewColumn> columns = PropertyInfoEngine.GetProperties<DataGridViewColumn>(type, property =>
            {
                DataGridViewColumn col = null;
                // The column's id and header are both the property name, and the header is later
                // matched against onesToKeep.
                col = new DataGridViewColumn(property.Name, new String(property.Name.ToCharArray()));
                // Cells show the item's property of the same name through a binding.
                col.DisplayMemberBinding = new Binding(property.Name);
                ((INotifyPropertyChanged)col).PropertyChanged += _gridViewColumnPropertyChanged;

                MenuItem mnu = new MenuItem();
                mnu.IsCheckable = true;
                mnu.IsChecked = col.IsEnabled;
                mnu.Header = col.Header;
                // The Tag carries the column so that menuItem_Click can toggle its IsEnabled.
                mnu.Tag = col;
                mnu.Click += menuItem_Click;
                context.Items.Add(mnu);

                return col;
            });

            // Menu items were created for every column, including the ones left out here; those
            // items take their checked state from the new column's IsEnabled.
            for (int i = 0; i < columns.Count; i++)
            {
                DataGridViewColumn col = columns[i];
                if (col != null && !onesToKeep.Contains(col.Header.ToString()))
                {
                    newGridView.Columns.Add(col);
                }
            }

            newGridView.ColumnHeaderContextMenu = context;
            // Replacing View discards the old GridView. The new one is then sorted on its default
            // column, if it has one.
            View = newGridView;
            if (View != null)
            {
                SortDefaultColumn();
            }
        }

        #endregion

        /// <summary>
        /// Picks the first DataGridViewColumn with IsDefaultSortColumn and sorts on it ascending,
        /// clearing any keys the comparer had gathered. Every other column resets col to null, so
        /// when none is marked the loop ends with null and nothing is sorted.
        /// </summary>
        protected void SortDefaultColumn()
        {
            DataGridViewColumn col = null;
            foreach (GridViewColumn gridCol in ((GridView)View).Columns)
            {
                col = gridCol as DataGridViewColumn;
                if (col != null)
                {
                    if (col.IsDefaultSortColumn)
                    {
                        break;
                    }
                    else
                    {
                        col = null;
                    }
                }
            }
            if (col != null)
            {
                // _lastDirection is left unchanged (Ascending on a new control), so a later click
                // on this column flips from that stored value.
                _lastSortedOnColumn = col;
                Sort(col.SortProperty, ListSortDirection.Ascending, true);
                if (!string.IsNullOrEmpty(this.ColumnHeaderSortedAscendingTemplate))
                {
                    col.HeaderTemplate =
                    TryFindResource(this.ColumnHeaderSortedAscendingTemplate) as DataTemplate;
                }
            }
        }

        /// <summary>
        /// Copies the item's checked state into the tagged column's IsEnabled, which raises
        /// ColumnStateChange through DataGridViewPropertyChanged. The menu is closed explicitly
        /// because it was built with StaysOpen.
        /// </summary>
        protected virtual void menuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;

            if (mnu != null && mnu.Tag != null && mnu.Tag is DataGridViewColumn)
            {
                ((DataGridViewColumn)mnu.Tag).IsEnabled = (bool)mnu.IsChecked;
            }
            ((GridView)View).ColumnHeaderContextMenu.IsOpen = false;
            // Marking the click handled stops it routing further up the tree.
            e.Handled = true;
        }

        /// <summary>
        /// Sorts the default view of ItemsSource, which must be a ListCollectionView. A custom
        /// multi-comparer keeps earlier keys unless clearFirst is set, and the selection is saved
        /// and restored around Refresh. Without a comparer, a single SortDescription named by
        /// sortBy.ToString() replaces any earlier ones.
        /// </summary>
        protected void Sort(object sortBy, ListSortDirection direction, bool clearFirst)
        {
            ListCollectionView lcv = (ListCollectionView)CollectionViewSource.GetDefaultView(ItemsSource);

            if (lcv != null)
            {
                try
                {
                    GridViewCustomMultiComparer comparer = (GridViewCustomMultiComparer)CustomSorter;
                    if (comparer != null)
                    {
                        // Refreshing the view can drop the selection, so it is copied first and
                        // reapplied after the refresh.
                        List<object> selectedItems = new List<object>();
                        foreach (object o in SelectedItems)
                        {
                            selectedItems.Add(o);
                        }
                        if (clearFirst)
                        {
                            comparer.ClearSort();
                        }
                        comparer.AddSort(sortBy, direction);
                        // Setting CustomSort clears any SortDescriptions on the view, so both
                        // sorting modes never apply together.
                        lcv.CustomSort = comparer;
                        lcv.Refresh();
                        SetSelectedItems(selectedItems);
                    }
                    else
                    {
                        lcv.SortDescriptions.Clear();
                        SortDescription sd = new SortDescription(sortBy.ToString(), direction);
                        lcv.SortDescriptions.Add(sd);
                        lcv.Refresh();
                    }
                }
                catch (Exception ex)
                {
                    string msg = ex.Message;
                }
            }
        }
    }
}
