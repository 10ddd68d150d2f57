using System;

namespace NodeLinkChart.Visual
{
    /// <summary>
    /// A message to send containing a ParentID (what node is expanding, likely command/subscribe for its
    /// children), the number of data rows to skip, and the number of new data rows to display.
    /// </summary>
    public class MoreDataEventArgs : EventArgs
    {
        public string ParentId { get; private set; }
        public int SkipCount { get; private set; }
        public int RequestCount { get; private set; }
        /// <summary>
        /// Neither count is range-checked, so zero or negative values pass through to handlers
        /// unchanged.
        /// </summary>
        public MoreDataEventArgs(string parentId, int skipCount, int requestCount)
        {
            ParentId = parentId;
            SkipCount = skipCount;
            RequestCount = requestCount;
        }
    } // End class MoreDataEventArgs
} // End namespace NodeLinkChart.Visual
