/*
 * Event data carrying a single ControlEventType, fixed when the object is constructed.
 */
using System;
using NodeLinkChart.Model;

namespace NodeLinkChart.Adorners
{
    public class ControlEvents : EventArgs
    {
        public ControlEventType EventType
        {
            get;
            private set;
        }

        public ControlEvents(ControlEventType eventType)
        {
            this.EventType = eventType;
        }
    }
}
