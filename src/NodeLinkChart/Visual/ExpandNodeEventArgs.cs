/*
 * Immutable event data for an expand request: the node visual, the side as an OutCodes value, and
 * the Expand flag, all fixed at construction.
 */
using System;
using NodeLinkChart.Layout;
using NodeLinkChart.Model;

namespace NodeLinkChart.Visual
{
    public class ExpandNodeEventArgs : EventArgs
    {
        public bool Expand
        {
            get;
            private set;
        }

        public OutCodes NodeSide
        {
            get;
            private set;
        }

        public ISimpleNodeVisual ExpandingNode
        {
            get;
            private set;
        }

        public ExpandNodeEventArgs(ISimpleNodeVisual expandingNode, OutCodes nodeSide, bool expand) 
        {
            this.ExpandingNode = expandingNode;
            this.NodeSide = nodeSide;
            this.Expand = expand;
        }
    }
}
