/*
 * Attribute names accepted on the node table and link table configuration elements, also used as
 * the keys their values are stored under.
 */
namespace NodeLinkChart.configuration
{
    public class GraphDataConfigProperties
    {
        public const string NodeTable = "nodetable";
        public const string LinkTable = "linktable";

        /// <summary>
        /// NodeTableName and LinkTableName share the string "tablename", as do the two lookup ids;
        /// they stay apart only because each table definition stores its values in its own object.
        /// </summary>
        public const string NodeTableName = "tablename";
        public const string NodeId = "nodeid";
        public const string NodeName = "nodename";
        public const string NodeType = "nodetype";
        public const string NodeLookupId = "lookupid";
        public const string NodeMoreDataCount = "moredatacount";
        
        
        public const string LinkTableName = "tablename";
        public const string LinkId = "linkid";
        public const string StartNodeId = "startnodeid";
        public const string EndnodeId = "endnodeid";
        public const string LinkName = "linkname";
        public const string LinkOrder = "linkorder";
        public const string LinkType = "linktype";
        public const string LinkLookupId = "lookupid";
    }
}
