/*
 * Immutable event data carrying the ISimpleNodeVisual the event refers to, set once in the
 * constructor.
 */
using System;

namespace NodeLinkChart.Visual
{
    public class ExternalNodeClickedEventArgs : EventArgs
    {
        public ISimpleNodeVisual ExternalNode
        {
            get;
            private set;
        }

        public ExternalNodeClickedEventArgs(ISimpleNodeVisual externalNode)
        {
            this.ExternalNode = externalNode;
        }
    }
}
