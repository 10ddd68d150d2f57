/*
 * Carries the id of a clicked node and a click string, both set at construction and read-only
 * afterwards.
 */
using System;

namespace NodeLinkChart.Visual
{
    public class LinkClickedEventArgs : EventArgs
    {
        public string NodeId { get; private set; }
        public string ClickString { get; private set; }

        public LinkClickedEventArgs(string nodeId, string clickString)
        {
            NodeId = nodeId;
            ClickString = clickString;
        }
    } // End class LinkClickedEventArgs
} // End namespace NodeLinkChart.Visual
