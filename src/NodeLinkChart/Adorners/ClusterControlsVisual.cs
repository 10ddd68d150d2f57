/*
 * Builds a small horizontal strip of two clickable squares, a minus for collapse and a plus for
 * expand, shown beside an adorned element. Each square's visibility, fill and border are bound to
 * the strip's own dependency properties, which works because the constructor makes the strip its
 * own DataContext. A left-button release on a square raises OnControlClicked with that square's
 * ControlEventType. A release elsewhere on the strip is forwarded to the adorned element. In both
 * cases ShowAdorner on the adorned element is then set to false.
 */
using CommonWPF;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NodeLinkChart.Model;
using NodeLinkChart.configuration;

using System.Windows.Shapes;
using System.Windows.Media.Effects;
using System.Windows.Data;



namespace NodeLinkChart.Adorners
{
    internal class ClusterControlsVisual : StackPanel
    {
        /// <summary>
        /// Both visibility flags default to false, and each one reaches its square's Visibility
        /// through a VisibilityConverter.
        /// </summary>
        public static readonly DependencyProperty ShowExpandControlProperty = DependencyProperty.Register("ShowExpandControl", typeof(bool), typeof(ClusterControlsVisual), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowCollapseControlProperty = DependencyProperty.Register("ShowCollapseControl", typeof(bool), typeof(ClusterControlsVisual), new PropertyMetadata(false));
        /// <summary>
        /// Default fill for both squares. Changing ControlBackground or ControlBorderColor restyles
        /// both squares at once through the shared bindings.
        /// </summary>
        public static readonly DependencyProperty ControlBackgroundProperty = DependencyProperty.Register("ControlBackground", typeof(Brush), typeof(ClusterControlsVisual), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 83, 178, 245))));
        public static readonly DependencyProperty ControlBorderColorProperty = DependencyProperty.Register("ControlBorderColor", typeof(Brush), typeof(ClusterControlsVisual), new PropertyMetadata(Brushes.Gray));

        private const int CONTROL_NODE_SIZE = 7;
        /// <summary>
        /// Kept so that clicks which miss both squares can be re-raised on it, and so that its
        /// adorner can be switched off after any click.
        /// </summary>
        private FrameworkElement _adornedElement;
        private Border _expand;
        private Border _collapse;
        
        private Polygon _plus;
        private Polygon _minus;

        public event EventHandler<ControlEvents> OnControlClicked;

        public bool ShowExpandControl
        {
            get { return (bool)GetValue(ShowExpandControlProperty); }
            set { SetValue(ShowExpandControlProperty, value); }
        }

        public bool ShowCollapseControl
        {
            get { return (bool)GetValue(ShowCollapseControlProperty); }
            set { SetValue(ShowCollapseControlProperty, value); }
        }

        public Brush ControlBackground
        {
            get { return (Brush)GetValue(ControlBackgroundProperty); }
            set { SetValue(ControlBackgroundProperty, value); }
        }

        public Brush ControlBorderColor
        {
            get { return (Brush)GetValue(ControlBorderColorProperty); }
            set { SetValue(ControlBorderColorProperty, value); }
        }

        public ClusterControlsVisual(FrameworkElement adornedElement)
        {
            _adornedElement = adornedElement;
            // The binding paths below are plain property names, so they resolve only because the
            // strip is its own DataContext.
            DataContext = this;

            Cursor = System.Windows.Input.Cursors.Hand;
            Orientation=Orientation.Horizontal;
            Margin = new Thickness(0);
            Height = 14;
            // An alpha of 1 gives a non-null, nearly invisible background. This lets the strip's
            // gaps and margins receive mouse events instead of passing them through.
            Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));

            // The same two Binding objects are applied to both squares, and each SetBinding call
            // makes its own binding expression.
            Binding backgroundBinding = new Binding("ControlBackground");
            Binding borderBinding = new Binding("ControlBorderColor");

            _collapse = new Border();
            _collapse.SetBinding(Border.BackgroundProperty, backgroundBinding);
            _collapse.SetBinding(Border.BorderBrushProperty, borderBinding);
            _collapse.CornerRadius = new CornerRadius(4);
            _collapse.BorderThickness = new Thickness(2);
            _collapse.Margin = new Thickness(2, 0, 0, 0);
            _collapse.Width = 14;
            _collapse.Height = 14;
            // The click handler unboxes this Tag to decide which event type to raise.
            _collapse.Tag = ControlEventType.Collapse;
            Binding showCollapseControlBinding = new Binding("ShowCollapseControl");
            showCollapseControlBinding.Converter = new VisibilityConverter();
            _collapse.SetBinding(Border.VisibilityProperty, showCollapseControlBinding);

            _expand = new Border();
            _expand.SetBinding(Border.BackgroundProperty, backgroundBinding);
            _expand.SetBinding(Border.BorderBrushProperty, borderBinding);
            _expand.CornerRadius = new CornerRadius(4);
            _expand.BorderThickness = new Thickness(2);
            _expand.Margin = new Thickness(2, 0, 0, 0);
            _expand.Width = 14;
            _expand.Height = 14;
            _expand.Tag = ControlEventType.Expand;
            Binding showExpandControlBinding = new Binding("ShowExpandControl");
            showExpandControlBinding.Converter = new VisibilityConverter();
            _expand.SetBinding(Border.VisibilityProperty, showExpandControlBinding);


            // Collapse is added first, so in horizontal orientation the minus square sits to the
            // left of the plus square.
            Children.Add(_collapse);
            Children.Add(_expand);
            
            
            // Must run after both Borders exist, because it assigns the icons as their Child.
            initIcons();

            MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(ClusterControlsVisual_MouseLeftButtonUp);
        }

        private void ClusterControlsVisual_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The icons are not hit-testable, so a click on a plus or minus sign reports its
            // Border as OriginalSource. A click on the strip's own background gives a source that
            // is not a Border.
            Border b = e.OriginalSource as Border;

            if (b != null)
            {
                switch ((ControlEventType)b.Tag)
                {
                    case ControlEventType.Expand:
                        if (OnControlClicked != null)
                            OnControlClicked(this, new ControlEvents(ControlEventType.Expand));
                        break;
                    case ControlEventType.Collapse:
                        if (OnControlClicked != null)
                            OnControlClicked(this, new ControlEvents(ControlEventType.Collapse));
                        break;
                }
            }
            else
            {
                // Passes the same event arguments on to the adorned element, so it can react to a
                // click that landed on the strip but not on a square.
                _adornedElement.RaiseEvent(e);
            }

            // Runs on every left-button release on the strip, whether or not a square was hit.
            AdornerBehaviour.SetShowAdorner(_adornedElement, false);
        }

        private void initIcons()
        {
            // Twelve corners on a 3 by 3 grid trace a cross whose arms are one unit wide.
            PointCollection plusCollection = new PointCollection();

            plusCollection.Add(new Point(1,1));
            plusCollection.Add(new Point(1,0));
            plusCollection.Add(new Point(2,0));
            plusCollection.Add(new Point(2,1));
            plusCollection.Add(new Point(3,1));
            plusCollection.Add(new Point(3,2));
            plusCollection.Add(new Point(2,2));
            plusCollection.Add(new Point(2,3));
            plusCollection.Add(new Point(1,3));
            plusCollection.Add(new Point(1,2));
            plusCollection.Add(new Point(0,2));
            plusCollection.Add(new Point(0,1));

            _plus = new Polygon();
            _plus.Points=plusCollection;
            _plus.Fill=Brushes.Black;
            // Uniform stretch scales the 3 by 3 outline into the 7 by 7 box. Each unit becomes
            // 7/3, about 2.33 pixels, which is the arms' thickness.
            _plus.Stretch = System.Windows.Media.Stretch.Uniform;
            _plus.Stroke = Brushes.Transparent;

            _plus.HorizontalAlignment=HorizontalAlignment.Stretch;
            _plus.VerticalAlignment=VerticalAlignment.Stretch;

            _plus.Height = 7;
            _plus.Width = 7;

            // Turned off so that mouse hits fall through to the enclosing Border, whose Tag the
            // click handler reads.
            _plus.IsHitTestVisible = false;

            _expand.Child = _plus;
            

            PointCollection minusCollection = new PointCollection();

            // A 3 by 1 bar. Uniform stretch into the 8 by 8 box keeps its ratio, giving a bar 8
            // pixels wide and about 2.67 pixels tall.
            minusCollection.Add(new Point(0,1));
            minusCollection.Add(new Point(3,1));
            minusCollection.Add(new Point(3,2));
            minusCollection.Add(new Point(0,2));

            _minus = new Polygon();
            _minus.Points=minusCollection;
            _minus.Fill=Brushes.Black;
            _minus.Stretch = System.Windows.Media.Stretch.Uniform;
            _minus.Stroke = Brushes.Transparent;
            _minus.HorizontalAlignment=HorizontalAlignment.Stretch;
            _minus.VerticalAlignment=VerticalAlignment.Stretch;

            _minus.Height = 8;
            _minus.Width = 8;

            _minus.IsHitTestVisible = false;

            _collapse.Child = _minus;

        }
    }
}
