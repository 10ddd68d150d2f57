/*
 * Event data telling handlers whether a subtree change is a collapse, via a flag set at
 * construction.
 */
using System;

namespace NodeLinkChart.Visual
{
    public class SubtreeCollapseEventArgs : EventArgs
    {
        public bool IsCollapsing { get; private set; }

        public SubtreeCollapseEventArgs(bool collapsing)
        {
            IsCollapsing = collapsing;
        }
    }
}
