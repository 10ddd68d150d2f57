/*
 * Reads the attributes of a <nodetable> element, storing each recognised one as a raw string keyed
 * by its attribute name.
 */
using Common.configuration;

namespace NodeLinkChart.configuration
{
    public class NodeTableDefinition : AttributeConfigItem
    {
        public NodeTableDefinition()
            : base(null, GraphDataConfigProperties.NodeTable, parseNodeTable)
        {
        }

        private static bool parseNodeTable(string name, string value, AttributeConfigItem obj, object parent)
        {
            // Only the six node attribute names are kept; moredatacount is stored as text like the
            // rest, and other names return false.
            switch (name)
            {
                case GraphDataConfigProperties.NodeTableName:
                case GraphDataConfigProperties.NodeId:
                case GraphDataConfigProperties.NodeName:
                case GraphDataConfigProperties.NodeType:
                case GraphDataConfigProperties.NodeLookupId:
                case GraphDataConfigProperties.NodeMoreDataCount:
                    obj.setConfigurationValue(name, value);
                    return true;
                default:
                    return false;
            }
        }
    }
}
