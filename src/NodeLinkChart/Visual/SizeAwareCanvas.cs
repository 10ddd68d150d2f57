using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace NodeLinkChart.Visual
{
    // Exists mostly just to forward LayoutUpdated events to correct highlevel visual.
    public class SizeAwareCanvas : Canvas
    {
        /// <summary>
        /// Returns true when a child's size change should make the parent chart lay out again; when
        /// no filter is given, every change does.
        /// </summary>
        public delegate bool FilterRequiredLayout(UIElement child);
        private FilterRequiredLayout _filter = null;
        public SizeAwareCanvas() : base() { }
        public SizeAwareCanvas(FilterRequiredLayout filter) : base() { _filter = filter; }

        /// <summary>
        /// Marks the parent chart for re-layout and forces a synchronous measure pass, so the chart
        /// recalculates in the same layout cycle that changed the child.
        /// </summary>
        protected override void OnChildDesiredSizeChanged(UIElement child)
        {
            base.OnChildDesiredSizeChanged(child);

            BaseChartVisual visualParent = this.VisualParent as BaseChartVisual;
            UIElement uiElementParent = this.VisualParent as UIElement;

            // If we have a filter, apply it, but still allow reLayout by default.
            if (_filter != null)
            {
                // A child rejected by the filter leaves the parent untouched, so its size change
                // never reaches the chart layout.
                if (_filter(child))
                {
                    if (visualParent != null)
                    {
                        visualParent.NeedsReLayout = true;
                    }
                    // The parent is invalidated and updated only when it is a UIElement; a parent
                    // of any other visual type is not asked to measure again.
                    if (uiElementParent != null)
                    {
                        (this.VisualParent as FrameworkElement).InvalidateMeasure();
                        (this.VisualParent as FrameworkElement).UpdateLayout();
                        // Trigger recalculation.
                    } // end if (uiElementParent != null)
                } // if filter passed.
            }
            else
            {
                // With no filter, every child size change flags the chart and re-measures the
                // parent.
                if (visualParent != null)
                {
                    visualParent.NeedsReLayout = true;
                }
                if (uiElementParent != null)
                {
                    (this.VisualParent as FrameworkElement).InvalidateMeasure();
                    (this.VisualParent as FrameworkElement).UpdateLayout();
                    // Trigger recalculation.
                } // end if (uiElementParent != null)
            } // end if no filter
        } // end OnChildDesiredSizeChanged
    } // end class SizeAwareCanvas
} // end namespace NodeLinkChart.Visual
