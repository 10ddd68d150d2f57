/*
 * Reads the nodelinkchart element. The name comes from an attribute or from the text of a name
 * child element. The legend, graphdata and graphlayout sections are each parsed by their own
 * configuration item and stored under the section name.
 */
using Common.configuration;
using System.Xml;

namespace NodeLinkChart.configuration
{
    public class NodeLinkConfig : SimpleConfigItem
    {
        public NodeLinkConfig()
            : base(root, parseChildren, parseAttribute)
        {
        }

        private static bool parseAttribute(string name, string val, SimpleConfigItem obj)
        {
            switch (name)
            {
                // Only name is accepted; SimpleConfigItem logs any other attribute or element
                // text.
                case NodeLinkChartProperties.Name:
                    obj.setConfigurationValue(name, val);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reuses an item already stored under the section name, so a repeated section is parsed
        /// into the same object and adds to it. The item's parseFrag consumes the section's
        /// subtree. Returning false for other elements lets SimpleConfigItem treat them as named
        /// values.
        /// </summary>
        private static bool parseChildren(XmlTextReader xmlDoc, SimpleConfigItem obj)
        {
            IConfigurationItem item;
            string property;
            switch (xmlDoc.Name)
            {
                case NodeLinkChartProperties.Legend:
                    if (!obj.getConfigurationValue<IConfigurationItem>(NodeLinkChartProperties.Legend, out item))
                        item = new LegendConfig();

                    property = NodeLinkChartProperties.Legend;
                    break;

                case NodeLinkChartProperties.GraphData:
                    if (!obj.getConfigurationValue<IConfigurationItem>(NodeLinkChartProperties.GraphData, out item))
                        item = new GraphDataConfig();

                    property = NodeLinkChartProperties.GraphData;
                    break;
                
                case NodeLinkChartProperties.GraphLayout:
                    if (!obj.getConfigurationValue<IConfigurationItem>(NodeLinkChartProperties.GraphLayout, out item))
                        item = new GraphLayoutConfig();

                    property = NodeLinkChartProperties.GraphLayout;
                    break;

                default:
                    item = null;
                    property = null;
                    break;
            }

            if (item != null)
            {
                item.parseFrag(xmlDoc);
                obj.setConfigurationValue(property, item);
                return true;
            }
            return false;
        }

        public const string root = "nodelinkchart";
    }

}
