/*
 * Builds a DataGridViewColumn whose header and cells each host a nested row of GridView
 * sub-columns. The header stacks a centered title TextBlock above a GridViewHeaderRowPresenter,
 * and each cell wraps a GridViewRowPresenter in a left-bordered Border. Both presenters are handed
 * the same SubColumns collection, so header and cell sub-columns work from one set of column
 * definitions. Both templates read SubColumns when they are generated, so the property-changed
 * callback rebuilds them whenever a new collection is assigned.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace JalvoRa.DataGridView
{
    public class MultiColumnDataGridViewColumn : DataGridViewColumn, IMultiColumn
    {
        /// <summary>
        /// Defaults to null, and assigning a different collection runs subColumnsChangeCallback.
        /// Adding or removing items in the collection already assigned is not a property change and
        /// regenerates nothing.
        /// </summary>
        public static readonly DependencyProperty SubColumnsProperty = DependencyProperty.Register("SubColumns", typeof(GridViewColumnCollection), typeof(MultiColumnDataGridViewColumn),
            new PropertyMetadata(null, subColumnsChangeCallback));
        public GridViewColumnCollection SubColumns
        {
            get { return (GridViewColumnCollection)GetValue(SubColumnsProperty); }
            set { SetValue(SubColumnsProperty, value); }
        }

        #region Constructors

        public MultiColumnDataGridViewColumn()
            : base()
        {
            SetLastWidth();

            // SubColumns is still null here, so these first templates carry null columns until a
            // collection is assigned and the callback replaces them.
            HeaderTemplate = GenerateMultiColumnHeaderTemplate();
            CellTemplate = GenerateMultiColumnCellTemplate();
        }

        public MultiColumnDataGridViewColumn(string name, GridViewColumnCollection subcolumns)
            : this()
        {
            Header = name;
            // A non-null collection raises the callback, which replaces the null-column templates
            // built by this(); passing null leaves the default unchanged and keeps them.
            SubColumns = subcolumns;
        }

        #endregion

        //http://msdn.microsoft.com/en-us/library/system.windows.controls.primitives.gridviewrowpresenterbase.columns.aspx
        //http://msdn.microsoft.com/en-us/library/system.windows.controls.gridviewcolumn.aspx
        #region Private Methods
        private DataTemplate GenerateMultiColumnHeaderTemplate()
        {
            // The header is a DockPanel with the title on top and the sub-column headers below it,
            // and its width comes from a converter.
            DataTemplate headerTemplate = new DataTemplate();
            // With no path, the binding uses the DataContext, which for a header template is the
            // column's Header content, so one text feeds both Text and ToolTip.
            Binding binding = new Binding();
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(TextBlock));
            factory.SetBinding(TextBlock.TextProperty, binding);
            factory.SetBinding(TextBlock.ToolTipProperty, binding);
            factory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            factory.SetValue(TextBlock.HeightProperty, 22.0);
            factory.SetValue(DockPanel.DockProperty, Dock.Top);

            // Double level constructed visual header. First we construct the top line, mirroring the text of the column header, and then size it accordingly, 
            // then define the constructed multiheader visuals beneath, and set the width of their layout panel to that of the Text block header.

            Setter foregroundColorSetter = new Setter(Control.ForegroundProperty, Brushes.White),
                centeredElementSetter = new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
                stretchGridViewColumnHeaderSetter = new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                highlightBgHoverColorSetter = new Setter(Control.BackgroundProperty, Brushes.Gray),
                highlightFgHoverColorSetter = new Setter(Control.ForegroundProperty, Brushes.Black),
                manualTemplateSetter = new Setter(Control.TemplateProperty, Application.Current.FindResource("SubColumnControlTemplate") as ControlTemplate);

            // Hovering a sub-column header turns its white text black on a gray background,
            // because trigger setters override the style's plain setters while IsMouseOver is
            // true.
            Trigger mouseOverTrigger = new Trigger();
            mouseOverTrigger.Property = UIElement.IsMouseOverProperty;
            mouseOverTrigger.Value = true;
            mouseOverTrigger.Setters.Add(highlightBgHoverColorSetter);
            mouseOverTrigger.Setters.Add(highlightFgHoverColorSetter);

            // Application.FindResource throws if SubColumnControlTemplate is missing, so that
            // resource key must exist before any of these columns is built.
            Style headerStyle = new Style(typeof(GridViewColumnHeader));
            headerStyle.Triggers.Add(mouseOverTrigger);
            headerStyle.Setters.Add(foregroundColorSetter);
            headerStyle.Setters.Add(centeredElementSetter);
            headerStyle.Setters.Add(stretchGridViewColumnHeaderSetter);
            headerStyle.Setters.Add(manualTemplateSetter);

            FrameworkElementFactory gridViewHeaderPresenter = new FrameworkElementFactory(typeof(GridViewHeaderRowPresenter));
            gridViewHeaderPresenter.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            // Takes the collection instance current at generation time rather than a binding to
            // the property, which is why the callback must rebuild the template.
            gridViewHeaderPresenter.SetValue(GridViewHeaderRowPresenter.ColumnsProperty, SubColumns);
            gridViewHeaderPresenter.SetValue(GridViewHeaderRowPresenter.ColumnHeaderContainerStyleProperty, headerStyle);
            gridViewHeaderPresenter.SetValue(DockPanel.DockProperty, Dock.Bottom);

            // FindAncestor starts from the target's parent, so level 1 finds the nearest DockPanel
            // enclosing the header container, not the container itself.
            RelativeSource sourceOfWidth = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DockPanel), 1);
            Binding textBlockHeaderWidthBinding = new Binding("ActualWidth");
            textBlockHeaderWidthBinding.RelativeSource = sourceOfWidth;
            Binding subColumnsBinding = new Binding();
            subColumnsBinding.Source = SubColumns;
            Binding subcolisenabled = new Binding("IsEnabled");
            subcolisenabled.Source = this;

            FrameworkElementFactory gridViewHeaderContainer = new FrameworkElementFactory(typeof(DockPanel));
            gridViewHeaderContainer.SetValue(UIElement.IsHitTestVisibleProperty, true);
            gridViewHeaderContainer.AppendChild(factory);

            // Appended after the title, so it is the last child and, with the DockPanel's default
            // LastChildFill, takes the space beneath the title.
            gridViewHeaderContainer.AppendChild(gridViewHeaderPresenter);
            
            // Create multibinding to uniformize the widths of the subcolumns. This is a handy utility definition that allows us to bind to a variety of things
            // in the middle layer, and write a converter that allows us to use all of those bindings to provide a solve to the visual layout problem.
            MultiBinding widthSetupMultiBinding = new MultiBinding();

            // The converter receives its inputs in this order: the sub-column collection, the
            // ancestor's ActualWidth, then this column's IsEnabled. Its result becomes the
            // container's Width.
            widthSetupMultiBinding.Converter = new SubColumnUniformWidthSizeConverter();
            widthSetupMultiBinding.Bindings.Add(subColumnsBinding);
            widthSetupMultiBinding.Bindings.Add(textBlockHeaderWidthBinding);
            widthSetupMultiBinding.Bindings.Add(subcolisenabled);
            gridViewHeaderContainer.SetBinding(FrameworkElement.WidthProperty, widthSetupMultiBinding);
            
            headerTemplate.VisualTree = gridViewHeaderContainer;
            return headerTemplate;
        } // end GenerateMultiColumnHeaderTemplate()

        // Cell Template just adds a line between every cell.
        private DataTemplate GenerateMultiColumnCellTemplate()
        {
            DataTemplate cellTemplate = new DataTemplate();
            FrameworkElementFactory gridViewRowPresentationFactory = new FrameworkElementFactory(typeof(GridViewRowPresenter));
            gridViewRowPresentationFactory.SetValue(GridViewRowPresenter.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            // This is the same instance the header presenter uses, so each sub-cell follows the
            // width of its matching sub-column.
            gridViewRowPresentationFactory.SetValue(GridViewRowPresenter.ColumnsProperty, SubColumns);
            gridViewRowPresentationFactory.SetValue(GridViewRowPresenter.MarginProperty, new Thickness(-3, 0, 0, 0));

            FrameworkElementFactory gridViewRowBorderFactory = new FrameworkElementFactory(typeof(Border));
            gridViewRowBorderFactory.SetValue(Border.BorderBrushProperty, Brushes.DarkGray);
            // Negative margins widen the Border 6 units past each side of the cell, the presenter
            // inside it is pulled 3 more units left, and only a 1-unit left edge is drawn.
            gridViewRowBorderFactory.SetValue(Border.MarginProperty, new Thickness(-6, 0, -6, 0));
            gridViewRowBorderFactory.SetValue(Border.BorderThicknessProperty, new Thickness(1,0,0,0));
            // Aligns the 1-unit divider to device pixels, so it renders as a solid line instead of
            // being blurred across two pixels.
            gridViewRowBorderFactory.SetValue(FrameworkElement.SnapsToDevicePixelsProperty, true);
            gridViewRowBorderFactory.AppendChild(gridViewRowPresentationFactory);

            cellTemplate.VisualTree = gridViewRowBorderFactory;
            return cellTemplate;
        } // end GenerateMultiColumnCellTemplate()

        /// <summary>
        /// Casts without a check. It runs for any new value, including null, and rebuilds both
        /// templates so their presenters and source bindings point at the new collection.
        /// </summary>
        private static void subColumnsChangeCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((MultiColumnDataGridViewColumn)obj).HeaderTemplate = ((MultiColumnDataGridViewColumn)obj).GenerateMultiColumnHeaderTemplate();
            ((MultiColumnDataGridViewColumn)obj).CellTemplate = ((MultiColumnDataGridViewColumn)obj).GenerateMultiColumnCellTemplate();
        } // end subColumnsChangeCallback()
        #endregion
    } // End class MultiColumnDataGridViewColumn
} // end namespace JalvoRa.DataGridView
