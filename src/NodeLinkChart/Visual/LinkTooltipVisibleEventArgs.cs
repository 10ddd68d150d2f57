/*
 * Event data that reports whether a link tooltip became visible or hidden; the flag is fixed when
 * the event data is constructed.
 */
using System;

namespace NodeLinkChart.Visual
{
    public class LinkTooltipVisibleEventArgs : EventArgs
    {
        public bool Visible { get; private set; }

        public LinkTooltipVisibleEventArgs( bool visibile )
        {
            Visible = visibile;
        }
    }
}
