/*
 * Attached properties that show a control in an element's adorner layer. Control, AdornerPlacement
 * and AdornerPosition describe what to show, and ShowAdorner switches it on and off.
 * OnShowAdornerChanged always removes the adorner stored in the private ShownAdorner property
 * before it acts. When the new value is true and the element has a layer, it builds a
 * ControlAdorner, adds it and stores it. The other three properties are read only at that moment,
 * so changing them later affects nothing until ShowAdorner is toggled.
 */
using System.Windows;
using System.Windows.Documents;

namespace NodeLinkChart.Adorners
{
    /// <summary>
    /// Attached properties that show a control beside or inside an element: setting ShowAdorner to
    /// true puts a ControlAdorner holding the element's Control, at its position and placement,
    /// into the element's adorner layer; setting it to false takes it out again.
    /// </summary>
    public static class AdornerBehaviour
    {
        public static readonly DependencyProperty ControlProperty =
            DependencyProperty.RegisterAttached("Control", typeof(FrameworkElement), typeof(AdornerBehaviour));

        public static readonly DependencyProperty AdornerPlacementProperty =
            DependencyProperty.RegisterAttached("AdornerPlacement", typeof(AdornerPlacement), typeof(AdornerBehaviour),
                new PropertyMetadata(AdornerPlacement.In));

        public static readonly DependencyProperty AdornerPositionProperty =
            DependencyProperty.RegisterAttached("AdornerPosition", typeof(AdornerPosition), typeof(AdornerBehaviour),
                new PropertyMetadata(AdornerPosition.TopLeft));

        /// <summary>
        /// The callback runs only when the value actually changes. Setting false on an element that
        /// was never shown does nothing, and setting true twice shows one adorner.
        /// </summary>
        public static readonly DependencyProperty ShowAdornerProperty =
            DependencyProperty.RegisterAttached("ShowAdorner", typeof(bool), typeof(AdornerBehaviour),
                new PropertyMetadata(false, OnShowAdornerChanged));

        /// <summary>
        /// The adorner currently shown for the element, so that hiding removes that one.
        /// </summary>
        private static readonly DependencyProperty ShownAdornerProperty =
            DependencyProperty.RegisterAttached("ShownAdorner", typeof(ControlAdorner), typeof(AdornerBehaviour));

        /// <summary>
        /// These Get/Set pairs are the accessors that XAML attached-property syntax looks up.
        /// </summary>
        public static FrameworkElement GetControl(FrameworkElement element)
        {
            return (FrameworkElement)element.GetValue(ControlProperty);
        }

        public static void SetControl(FrameworkElement element, FrameworkElement control)
        {
            element.SetValue(ControlProperty, control);
        }

        public static AdornerPlacement GetAdornerPlacement(FrameworkElement element)
        {
            return (AdornerPlacement)element.GetValue(AdornerPlacementProperty);
        }

        public static void SetAdornerPlacement(FrameworkElement element, AdornerPlacement placement)
        {
            element.SetValue(AdornerPlacementProperty, placement);
        }

        public static AdornerPosition GetAdornerPosition(FrameworkElement element)
        {
            return (AdornerPosition)element.GetValue(AdornerPositionProperty);
        }

        public static void SetAdornerPosition(FrameworkElement element, AdornerPosition position)
        {
            element.SetValue(AdornerPositionProperty, position);
        }

        public static bool GetShowAdorner(FrameworkElement element)
        {
            return (bool)element.GetValue(ShowAdornerProperty);
        }

        public static void SetShowAdorner(FrameworkElement element, bool show)
        {
            element.SetValue(ShowAdornerProperty, show);
        }

        /// <summary>
        /// An element outside any adorner layer shows nothing.
        /// </summary>
        private static void OnShowAdornerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)d;
            ControlAdorner shown = (ControlAdorner)element.GetValue(ShownAdornerProperty);
            if (shown != null)
            {
                // The old adorner comes out first, so turning ShowAdorner off and then on never
                // leaves two adorners on the element.
                shown.RemoveLayer();
                element.ClearValue(ShownAdornerProperty);
            }

            // The layer is null when no AdornerDecorator sits above the element, for example
            // before it is in the visual tree. In that case a true value shows nothing and nothing
            // is retried until ShowAdorner changes again.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
            if ((bool)e.NewValue && layer != null)
            {
                // Control, position and placement are read here, once, when the adorner is built.
                ControlAdorner adorner = new ControlAdorner(element, GetControl(element), GetAdornerPosition(element), GetAdornerPlacement(element), false);
                adorner.SetLayer(layer);
                // Stored on the element so that the next change removes exactly this instance.
                element.SetValue(ShownAdornerProperty, adorner);
            }
        }
    }
}
