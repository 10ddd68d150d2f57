/*
 * Configuration element named "graphdata" whose child elements define the node and link tables.
 * The constructor hands parseDefs and parseAttributes to SimpleConfigItem as its child and
 * attribute callbacks. parseDefs reuses a stored definition when one exists, so a repeated
 * nodetable or linktable element parses into the same object.
 */
using System.Xml;
using Common.configuration;

namespace NodeLinkChart.configuration
{
    public class GraphDataConfig : SimpleConfigItem
    {
        private const string root = "graphdata";

        public GraphDataConfig()
            : base(root, new SimpleConfigItem.ParseChild(parseDefs), new SimpleConfigItem.ParseAttribute(parseAttributes))
        {
        }

        private static bool parseAttributes(string name, string value, SimpleConfigItem obj)
        {
            // Every attribute is reported as not handled, by returning false.
            return false;
        }

        private static bool parseDefs(XmlTextReader xmlDoc, SimpleConfigItem obj)
        {
            switch (xmlDoc.Name)
            {
                case "nodetable":
                    {
                        NodeTableDefinition nodeTable;
                        // Get or create the definition, parse the fragment into it, then store it
                        // back under the same key.
                        if (!obj.getConfigurationValue<NodeTableDefinition>("nodetable", out nodeTable))
                            nodeTable = new NodeTableDefinition();
                        nodeTable.parseFrag(xmlDoc);
                        obj.setConfigurationValue<NodeTableDefinition>("nodetable", nodeTable);
                        return true;
                    }
                case "linktable":
                    {
                        LinkTableDefinition linkTable;
                        if (!obj.getConfigurationValue<LinkTableDefinition>("linktable", out linkTable))
                            linkTable = new LinkTableDefinition();
                        linkTable.parseFrag(xmlDoc);
                        obj.setConfigurationValue<LinkTableDefinition>("linktable", linkTable);
                        return true;
                    }
            }
            // Any other child element name returns false and is not handled here.
            return false;
        }
    }
}
