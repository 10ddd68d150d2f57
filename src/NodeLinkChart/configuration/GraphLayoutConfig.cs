/*
 * Parses the <graphlayout> configuration element, handing its pearl chart and cluster chart child
 * elements to their own config classes and storing each result under its element name.
 */
using Common.configuration;
using System;
using System.Xml;
using NodeLinkChart.configuration.PearlChart;
using NodeLinkChart.configuration.ClusterChart;

namespace NodeLinkChart.configuration
{
    public class GraphLayoutConfig : SimpleConfigItem
    {
        public const string root = "graphlayout";
        public GraphLayoutConfig() :
            base(root, parseChildren, parseAttribute)
        {
        }

        /// <summary>
        /// No attribute of &lt;graphlayout&gt; is accepted; every name returns false.
        /// </summary>
        private static bool parseAttribute(string name, string value, SimpleConfigItem obj)
        {
            return false;
        }

        private static bool parseChildren(XmlTextReader xmlDoc, SimpleConfigItem obj)
        {
            IConfigurationItem item;
            String key;
            switch (xmlDoc.Name)
            {
                case GraphLayoutConfigProperties.PearlChartLayout:
                    // An item already stored under this key is reused, so a repeated child element
                    // parses into the same object instead of replacing it.
                    if (!obj.getConfigurationValue(GraphLayoutConfigProperties.PearlChartLayout, out item))
                    {
                        item = new PearlChartLayoutConfig();
                    }
                    key = GraphLayoutConfigProperties.PearlChartLayout;
                    break;
                case GraphLayoutConfigProperties.ClusterChartLayout:
                    if (!obj.getConfigurationValue(GraphLayoutConfigProperties.ClusterChartLayout, out item))
                    {
                        item = new ClusterChartLayoutConfig();
                    }
                    key = GraphLayoutConfigProperties.ClusterChartLayout;
                    break;
                default:
                    item = null;
                    key = null;
                    break;
            }
            // Unrecognised child names leave item null and return false without moving the reader.
            if (item != null)
            {
                item.parseFrag(xmlDoc);
                obj.setConfigurationValue(key, item);
                return true;
            }
            return false;
        }
    }
}
