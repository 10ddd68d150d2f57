/*
 * Event data carrying an optional alert color and an optional priority, both set once in the
 * constructor and read-only afterward.
 */
using System;
using System.Windows.Media;

namespace NodeLinkChart.Visual
{
    public class AlertColorChangedEvents : EventArgs
    {
        public Color? AlertColor { get; private set; }
        public int? Priority { get; private set; }

        public AlertColorChangedEvents(Color? alertColor, int? priority)
        {
            AlertColor = alertColor;
            Priority = priority;
        }
    }
}
