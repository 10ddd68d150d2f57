/*
 * Reads the attributes of a <linktable> element, storing each recognised one as a string under its
 * own attribute name.
 */
using Common.configuration;

namespace NodeLinkChart.configuration
{
    public class LinkTableDefinition : AttributeConfigItem
    {
        public LinkTableDefinition()
            : base(null, GraphDataConfigProperties.LinkTable, parseLinkTable)
        { }

        private static bool parseLinkTable(string name, string value, AttributeConfigItem obj, object parent)
        {
            // The accepted names are a fixed list from GraphDataConfigProperties; values are kept
            // unconverted, and an unknown name returns false.
            switch (name)
            {
                case GraphDataConfigProperties.LinkTableName:
                case GraphDataConfigProperties.LinkId:
                case GraphDataConfigProperties.StartNodeId:
                case GraphDataConfigProperties.EndnodeId:
                case GraphDataConfigProperties.LinkName:
                case GraphDataConfigProperties.LinkOrder:
                case GraphDataConfigProperties.LinkType:
                case GraphDataConfigProperties.LinkLookupId:
                    obj.setConfigurationValue(name, value);
                    return true;
                default:
                    return false;
            }
        }
    }
}
