/*
 * CategoricalLegendItemVisual is a bordered legend entry: a colour swatch beside a title and an
 * optional subtitle, laid out in nested DockPanels. Its content comes from dependency properties
 * that are bound to the child elements, with the control itself as the binding source. The
 * constructor builds the element tree once. After that, property-change callbacks move the swatch
 * when LegendItemAlignment changes and switch the border brush when IsHighlighted changes.
 */
using Common.models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CommonWPF.Visuals
{
    internal class CategoricalLegendItemVisual : Border
    {
        /// <summary>
        /// Created in the constructor. The static OnAlignmentChange callback reaches _legendRect
        /// through the instance, which works because the constructor body finishes before outside
        /// code can set the property.
        /// </summary>
        private Rectangle _legendRect;
        private TextBlock _legendTitle;
        private TextBlock _legendSubTitle;
        // For layout alignment of the differnt elements.

        #region Dependency Properties

        public static readonly DependencyProperty LegendItemAlignmentProperty = DependencyProperty.Register("LegendItemAlignment",
            typeof(Dock), typeof(CategoricalLegendItemVisual), new PropertyMetadata(Dock.Left, OnAlignmentChange));
        public Dock LegendItemAlignment
        {
            get { return (Dock)GetValue(LegendItemAlignmentProperty); }
            set { SetValue(LegendItemAlignmentProperty, value); }
        }
        /// <summary>
        /// The swatch's dock side decides where it sits. The label panel, as the outer panel's last
        /// child, fills whatever space remains. The registered default Dock.Left never fires this
        /// callback, but DockPanel's own default dock for the swatch is also Left, so the two
        /// agree.
        /// </summary>
        public static void OnAlignmentChange(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CategoricalLegendItemVisual visual = o as CategoricalLegendItemVisual;
            if (visual != null)
            {
                // Each named side maps to the same side. Any value outside the four defined
                // members falls through to Left.
                switch ((Dock)e.NewValue)
                {
                    case Dock.Bottom:
                        DockPanel.SetDock(visual._legendRect, Dock.Bottom);
                        break;
                    case Dock.Top:
                        DockPanel.SetDock(visual._legendRect, Dock.Top);
                        break;
                    case Dock.Right:
                        DockPanel.SetDock(visual._legendRect, Dock.Right);
                        break;
                    case Dock.Left:
                    default:
                        DockPanel.SetDock(visual._legendRect, Dock.Left);
                        break;
                }
            }
        }

        public static readonly DependencyProperty LegendItemColorProperty = DependencyProperty.Register("LegendItemColor",
            typeof(Color), typeof(CategoricalLegendItemVisual));
        /// <summary>
        /// Shown as the swatch fill through the converter binding set up in the constructor.
        /// </summary>
        public Color LegendItemColor
        {
            get { return (Color)GetValue(LegendItemColorProperty); }
            set { SetValue(LegendItemColorProperty, value); }
        }

        public static readonly DependencyProperty LegendItemValueProperty = DependencyProperty.Register("LegendItemValue",
            typeof(string), typeof(CategoricalLegendItemVisual));
        public string LegendItemValue
        {
            get { return (string)GetValue(LegendItemValueProperty); }
            set { SetValue(LegendItemValueProperty, value); }
        }

        public static readonly DependencyProperty LegendItemTitleProperty = DependencyProperty.Register("LegendItemTitle",
            typeof(string), typeof(CategoricalLegendItemVisual));
        public string LegendItemTitle
        {
            get { return (string)GetValue(LegendItemTitleProperty); }
            set { SetValue(LegendItemTitleProperty, value); }
        }

        public static readonly DependencyProperty LegendItemTitleAlignmentProperty = DependencyProperty.Register("LegendItemTitleAlignment",
            typeof(TextAlignment), typeof(CategoricalLegendItemVisual));
        public TextAlignment LegendItemTitleAlignment
        {
            get { return (TextAlignment)GetValue(LegendItemTitleAlignmentProperty); }
            set { SetValue(LegendItemTitleAlignmentProperty, value); }
        }

        public static readonly DependencyProperty LegendItemSubTitleProperty = DependencyProperty.Register("LegendItemSubTitle",
            typeof(string), typeof(CategoricalLegendItemVisual));
        public string LegendItemSubTitle
        {
            get { return (string)GetValue(LegendItemSubTitleProperty); }
            set { SetValue(LegendItemSubTitleProperty, value); }
        }

        /// <summary>
        /// Only the border brush changes with this flag; the border thickness stays the same.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty = DependencyProperty.Register("IsHighlighted",
            typeof(bool), typeof(CategoricalLegendItemVisual), new PropertyMetadata(false, OnHighlightChange));
        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }
        /// <summary>
        /// true gives a SteelBlue border and false a transparent one. Because the constructor
        /// already reserves a 1-unit border, highlighting never shifts the layout.
        /// </summary>
        public static void OnHighlightChange(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CategoricalLegendItemVisual visual = o as CategoricalLegendItemVisual;
            if(visual != null)
            {
                if (((bool)e.NewValue))
                {
                    visual.BorderBrush = Brushes.SteelBlue;
                }
                else
                {
                    visual.BorderBrush = Brushes.Transparent;
                }
            }
        }
        /// <summary>
        /// Bound to the subtitle's Visibility through BooleanToVisibilityConverter. With false the
        /// subtitle is Collapsed, so it takes no space.
        /// </summary>
        public static readonly DependencyProperty ShowSubtitleProperty = DependencyProperty.Register("ShowSubtitle",
            typeof(bool), typeof(CategoricalLegendItemVisual), new PropertyMetadata(false));
        public bool ShowSubtitle
        {
            get { return (bool)GetValue(ShowSubtitleProperty); }
            set { SetValue(ShowSubtitleProperty, value); }
        }
        #endregion

        public CategoricalLegendItemVisual()
        {
            _legendTitle = new TextBlock();
            _legendTitle.Padding = new Thickness(0, 0, 2, 0);
            _legendTitle.TextTrimming = TextTrimming.CharacterEllipsis;
            // Source = this makes these bindings work without any DataContext being set.
            _legendTitle.SetBinding(TextBlock.TextProperty, new Binding("LegendItemTitle") { Source = this });
            _legendTitle.SetBinding(TextBlock.TextAlignmentProperty, new Binding("LegendItemTitleAlignment") { Source = this });

            _legendSubTitle = new TextBlock();
            _legendSubTitle.Margin = new Thickness(0, 0, 0, 0);
            _legendSubTitle.TextTrimming = TextTrimming.CharacterEllipsis;
            // Combined with the inner panel filling its last child, right alignment pushes the
            // subtitle text against the item's right edge.
            _legendSubTitle.TextAlignment = TextAlignment.Right;
            _legendSubTitle.Foreground = Brushes.Orange;
            _legendSubTitle.FontSize = 10;
            _legendSubTitle.VerticalAlignment = VerticalAlignment.Center;
            _legendSubTitle.SetBinding(TextBlock.TextProperty, new Binding("LegendItemSubTitle") { Source = this });
            _legendSubTitle.SetBinding(VisibilityProperty, new Binding("ShowSubtitle") { Source = this, Converter = new BooleanToVisibilityConverter() });

            _legendRect = new Rectangle();
            _legendRect.Width = 15;
            _legendRect.Height = 15;
            _legendRect.RadiusX = 2;
            _legendRect.RadiusY = 2;
            _legendRect.Stroke = Brushes.LightGray;
            _legendRect.StrokeThickness = 1;
            // Fill expects a Brush, so the bound Color goes through ColorBrushConverter.
            _legendRect.SetBinding(Rectangle.FillProperty, new Binding("LegendItemColor")
            {
                Source = this,
                Converter = new ColorBrushConverter()
            });

            DockPanel _legendPanel = new DockPanel();
            // The label panel is added last, so it stretches across whatever width the swatch
            // leaves.
            _legendPanel.LastChildFill = true;
            _legendPanel.Children.Add(_legendRect);

            // Title is docked left and subtitle right. The inner panel keeps DockPanel's default
            // LastChildFill, so the subtitle, as its last child, takes the remaining width, and
            // both texts trim with an ellipsis when space runs short.
            DockPanel _labelAndSubTitlePanel = new DockPanel();
            _labelAndSubTitlePanel.HorizontalAlignment = HorizontalAlignment.Stretch;
            _labelAndSubTitlePanel.Margin = new Thickness(2, 0, 0, 0);
            _labelAndSubTitlePanel.Children.Add(_legendTitle);
            _labelAndSubTitlePanel.Children.Add(_legendSubTitle);
            DockPanel.SetDock(_legendTitle, Dock.Left);
            DockPanel.SetDock(_legendSubTitle, Dock.Right);

            _legendPanel.Children.Add(_labelAndSubTitlePanel);

            Child = _legendPanel;

            // A transparent brush with thickness 1 reserves the space the highlight border later
            // paints.
            BorderBrush = Brushes.Transparent;
            BorderThickness = new Thickness(1);
            Padding = new Thickness(1);
            CornerRadius = new CornerRadius(2);
            MinWidth = 90;
        }
    }
}
