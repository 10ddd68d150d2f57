using System;

namespace NodeLinkChart.Visual
{
    /// <summary>
    /// Node clicked event args. A message is sent when a node is clicked, containing the id of the node
    /// that was clicked, and some data, which is not used internally, but instead can be tied to
    /// whatever signal is supposed to be sent when the user clicks on a node. Not using just an id because
    /// these ids are often not loaded into the sharedata, and resubscribing does not refresh sharedata 
    /// with downloaded data. The node id is passed,since that is used for switching around between 
    /// elements of a large consituency (sibling groups), and determining highlighting. 
    /// </summary>
    public class NodeClickedEventArgs : EventArgs
    {
        public string NodeId { get; private set; }
        public string ParentId { get; private set; }
        public string UserData { get; private set; }
        /// <summary>
        /// Stays null unless the receiver sets it after construction; it is the only settable
        /// member.
        /// </summary>
        public Version TalkbackVersion { get; set; }

        /// <summary>
        /// All three strings are stored as given, with no null or empty check.
        /// </summary>
        public NodeClickedEventArgs(string nodeId, string parentId, string userData)
        {
            TalkbackVersion = null;
            NodeId = nodeId;
            ParentId = parentId;
            UserData = userData;
        } 
    } // End class NodeClickedEventArgs
} // End namespace NodeLinkChart.Visual
