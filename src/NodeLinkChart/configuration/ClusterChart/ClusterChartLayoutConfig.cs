/*
 * Configures the cluster chart layout: it defines the attribute and element keys the cluster chart
 * reads and plugs cluster-specific node and link lists into the shared chart parser. The base
 * parseChildren calls parseExtendedConfigurations for element names it does not know, and each
 * known name gets a NamedItemListConfig with its own attribute parser. Every node parser first
 * runs the shared BaseChartLayoutConfig.parseNode and checks cluster names only when that returns
 * false. The child parsers create or reuse nested items such as watermarks, axis settings and
 * expanded-node settings, and store them on the node configuration under the element name.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

using Common.configuration;

using NodeLinkChart.Layout;
using NodeLinkChart.Model.ClusterChart;

namespace NodeLinkChart.configuration.ClusterChart
{
    /// <summary>
    /// Keys used by the parsers below. The switches compare them case-sensitively against the XML
    /// names, so each value must equal the XML name exactly.
    /// </summary>
    public sealed class ClusterChartLayoutProperties
    {
        public const String NodeHintColumn = "nodehintcolumn";

        public const String IntermediateConfigurations = "intermediateconfigurations";
        public const String ClusterLeafConfigurations = "clusterleafconfigurations";
        public const String PositionedLeafConfigurations = "positionedleafconfigurations";

        public const String Links = "links";

        public const String NodeChildStrategy = "nodechildstrategy";

        public const String Watermarks = "watermarks";
        public const String Watermark = "watermark";

        public const String AxisConfig = "axisconfig";

        public const String ExpandedNodeConfig = "expandednodeconfig";

        public const String NodeSizeValue = "nodesizevalue";
        public const String NodeXPositionValue = "nodexpositionvalue";
        public const String NodeYPositionValue = "nodeypositionvalue";

        public const String NodeXLabelTable = "nodexlabeltable";
        public const String NodeYLabelTable = "nodeylabeltable";

        public const String MaxXPosition = "maxxposition";
        public const String MaxYPosition = "maxyposition";

        public const String MinXPosition = "minxposition";
        public const String MinYPosition = "minyposition";

        public const String NodeShortTitle = "nodeshorttitle";
        public const String MaxLeafSizeFactor = "maxleafsizefactor";

        public const String ExpandedNodeMappingConfig = "expandednodemapping";
    }

    /// <summary>
    /// Attribute names accepted inside an axisconfig element by parseAxisConfig.
    /// </summary>
    public sealed class AxisConfigProperties
    {
        public const String AxisLabelColor = "axislabelcolor";

        public const String XAxisLabelTable = "xaxislabeltable";
        public const String YAxisLabelTable = "yaxislabeltable";

        public const String XAxisLabelIndexCol = "xaxislabelindexcolumn";
        public const String YAxisLabelIndexCol = "yaxislabelindexcolumn";

        public const String XAxisLabelCol = "xaxislabelcolumn";
        public const String YAxisLabelCol = "yaxislabelcolumn";

        public const String XSideTitle = "xsidetitle";
        public const String YSideTitle = "ysidetitle";
        public const String XAxisTitle = "xaxistitle";
        public const String YAxisTitle = "yaxistitle";

        public const String RotateXLabels = "rotatexlabels";

        public const String XAxisDDKK = "xaxisddkk";
        public const String YAxisDDKK = "yaxisddkk";
    }

    public class ClusterChartLayoutConfig : BaseChartLayoutConfig
    {
        public ClusterChartLayoutConfig()
            : base(root)
        {
        }

        /// <summary>
        /// Root element name passed to the base constructor. Because it is a const, the constructor
        /// initializer can use it.
        /// </summary>
        private const String root = "clusterchartlayout";

        #region BaseChartLayoutConfig Abstract memebers
        /// <summary>
        /// The cluster chart adds no top-level attributes, so unknown root attributes are reported
        /// as unhandled.
        /// </summary>
        public override bool parseExtendedAttribute(string name, string value)
        {
            return false;
        }

        /// <summary>
        /// Returns a new, unparsed list for each of the four cluster element names and null for any
        /// other name, which makes the base parseChildren report the element as unhandled. The
        /// intermediate and cluster leaf lists get a child parser for nested elements. The
        /// positioned leaf and link lists get none.
        /// </summary>
        public override IConfigurationItem parseExtendedConfigurations(System.Xml.XmlTextReader xmlDoc)
        {
            IConfigurationItem obj = null;
            switch (xmlDoc.Name)
            {
                case "intermediateconfigurations":
                    {
                        obj = new NamedItemListConfig<BaseNodeConfig>(this, xmlDoc.Name, Config, new NamedItemListConfig<BaseNodeConfig>.ParseAttribute(intermediateParser), intermediateChildParser);
                        break;
                    }
                case "positionedleafconfigurations":
                    {
                        obj = new NamedItemListConfig<BaseNodeConfig>(this, xmlDoc.Name, Config, new NamedItemListConfig<BaseNodeConfig>.ParseAttribute(positionedLeafParser));
                        break;
                    }
                case "clusterleafconfigurations":
                    {
                        obj = new NamedItemListConfig<BaseNodeConfig>(this, xmlDoc.Name, Config, new NamedItemListConfig<BaseNodeConfig>.ParseAttribute(clusterLeafParser), clusterLeafChildParser);
                        break;
                    }
                case "links":
                    {
                        obj = new NamedItemListConfig<BaseLinkConfig>( this, xmlDoc.Name, Config, new NamedItemListConfig<BaseLinkConfig>.ParseAttribute( linkParser ) );
                        break;
                    }
                default:
                    {
                        obj = null;
                        break;
                    }
            }
            return obj;
        }

        /// <summary>
        /// Reached through parseNode for every node list in this layout, not only defaultnode, so
        /// maxleafsizefactor is accepted on any node configuration and parsed with the invariant
        /// culture.
        /// </summary>
        protected override bool parseExtendedDefaultNode( string name, string val, IConfigurationItem obj )
        {
            switch (name)
            {
                case ClusterChartLayoutProperties.MaxLeafSizeFactor:
                    {
                        obj.setConfigurationValue<double>(name, double.Parse(val, CultureInfo.InvariantCulture));
                        return true;
                    }
            }
            return false;
        }

        /// <summary>
        /// Links and center nodes get no names beyond the shared ones.
        /// </summary>
        protected override bool parseExtendedDefaultLink( string name, string val, IConfigurationItem obj )
        {
            return false;
        }

        protected override bool parseExtendedCenterNode( string name, string val, IConfigurationItem obj )
        {
            return false;
        }
        #endregion

        #region Intermediate Node Parsers
        /// <summary>
        /// Handles child elements inside an intermediate node configuration. Watermarks always get
        /// a new list with the layout as parent, and axisconfig gets a new attribute item with the
        /// node as parent. For expandednodeconfig and embeddedlegendconfig, an item already stored
        /// on the node is reused, so repeated elements are parsed into the same object. The method
        /// returns true even for names it does not know, in which case nothing is parsed or stored.
        /// </summary>
        bool intermediateChildParser( System.Xml.XmlTextReader xmlDoc, BaseNodeConfig obj, object parent )
        {
            IConfigurationItem retObj = null;

            switch (xmlDoc.Name)
            {
                case "watermarks":
                    {
                        retObj = new NamedItemListConfig<WatermarkConfig>( this, ClusterChartLayoutProperties.Watermarks, ClusterChartLayoutProperties.Watermark, new NamedItemListConfig<WatermarkConfig>.ParseAttribute(WatermarkConfig.parseWatermark));
                        break;
                    }
                case "axisconfig":
                    {
                        retObj = new AttributeConfigItem( obj, ClusterChartLayoutProperties.AxisConfig, new AttributeConfigItem.ParseAttribute( parseAxisConfig ) );
                        break;
                    }
                case "expandednodeconfig":
                    {
                        if (!obj.getConfigurationValue<IConfigurationItem>(ClusterChartLayoutProperties.ExpandedNodeConfig, out retObj))
                        {
                            retObj = new ExpandedNodeConfig(ClusterChartLayoutProperties.ExpandedNodeConfig);
                        }
                        break;
                    }
                case "embeddedlegendconfig":
                    {
                        if (!obj.getConfigurationValue<IConfigurationItem>("embeddedlegendconfig", out retObj))
                        {
                            retObj = new EmbeddedLegendConfig("embeddedlegendconfig");
                        }
                        break;
                    }
                default:
                    {
                        retObj = null;
                        break;
                    }
            }
            if (retObj != null)
            {
                retObj.parseFrag(xmlDoc);
                obj.setConfigurationValue<IConfigurationItem>(xmlDoc.Name, retObj);
            }
            return true;
        }

        /// <summary>
        /// Shared node names come first. nodechildstrategy is checked only when parseNode,
        /// including parseExtendedDefaultNode, did not accept the name.
        /// </summary>
        private bool intermediateParser(string name, string val, BaseNodeConfig obj, Object parent)
        {
            bool bHandled = BaseChartLayoutConfig.parseNode( name, val, obj, parent );

            if (!bHandled)
            {
                switch (name)
                {
                    case ClusterChartLayoutProperties.NodeChildStrategy:
                        {
                            obj.setConfigurationValue<ChildLayoutStrategies>(name, parseChildLayoutStrategy(val));
                            return true;
                        }
                    default:
                        {
                            return false;
                        }
                }
            }
            return bHandled;
        }

        /// <summary>
        /// Null or empty text and any unrecognized word map to intermediate. Matching ignores case
        /// through ToLowerInvariant, so "Cluster_Wide" gives cluster_wide, while "tree" falls back
        /// to intermediate.
        /// </summary>
        private ChildLayoutStrategies parseChildLayoutStrategy( string val )
        {
            if (val == null || val.Length == 0)
            {
                return ChildLayoutStrategies.intermediate;
            }

            switch (val.ToLowerInvariant()) // Convert to lower case for the compare
            {
                case "grid":
                    {
                        return ChildLayoutStrategies.grid;
                    }
                case "plot":
                    {
                        return ChildLayoutStrategies.plot;
                    }
                case "histo":
                    {
                        return ChildLayoutStrategies.histo;
                    }
                case "cluster":
                    {
                        return ChildLayoutStrategies.cluster;
                    }
                case "cluster_wide":
                    {
                        return ChildLayoutStrategies.cluster_wide;
                    }
                default:
                    {
                        return ChildLayoutStrategies.intermediate;
                    }
            }
        }

        /// <summary>
        /// Static because it uses neither the layout nor parent. Label tables, index columns,
        /// titles and the other listed axis names are kept as raw strings. rotatexlabels passes
        /// true to parseBoolean, where showlabel, for example, passes false. Unknown names return
        /// false.
        /// </summary>
        static private bool parseAxisConfig(string name, string val, AttributeConfigItem obj, object parent)
        {
            switch (name)
            {
                case AxisConfigProperties.AxisLabelColor:
                    {
                        obj.setConfigurationValue<System.Windows.Media.Color>(name, ConfigUtilities.parseColor(val));
                        return true;
                    }
                case AxisConfigProperties.XAxisLabelTable:
                case AxisConfigProperties.YAxisLabelTable:
                case AxisConfigProperties.XAxisLabelIndexCol:
                case AxisConfigProperties.YAxisLabelIndexCol:
                case AxisConfigProperties.XAxisLabelCol:
                case AxisConfigProperties.YAxisLabelCol:
                case AxisConfigProperties.XSideTitle:
                case AxisConfigProperties.YSideTitle:
                case AxisConfigProperties.XAxisTitle:
                case AxisConfigProperties.YAxisTitle:
                case AxisConfigProperties.XAxisDDKK:
                case AxisConfigProperties.YAxisDDKK:
                    {
                        obj.setConfigurationValue<string>(name, val);
                        return true;
                    }
                case AxisConfigProperties.RotateXLabels:
                    {
                        obj.setConfigurationValue<bool>( name, ConfigUtilities.parseBoolean(val, true));
                        return true;
                    }
                default:
                    {
                        return false;
                    }
            }
        }
        #endregion

        #region Positioned Leaf Node Parser
        /// <summary>
        /// After the shared names, nodesizevalue, the two position value names and the two label
        /// table names are stored as raw strings. The min and max position bounds become doubles
        /// read with the invariant culture, so "12.5" parses the same everywhere and bad text
        /// throws.
        /// </summary>
        private bool positionedLeafParser(string name, string val, BaseNodeConfig obj, object parent)
        {
            bool bHandled = BaseChartLayoutConfig.parseNode( name, val, obj, parent );

            if (!bHandled)
            {
                switch (name)
                {
                    case ClusterChartLayoutProperties.NodeSizeValue:
                    case ClusterChartLayoutProperties.NodeXPositionValue:
                    case ClusterChartLayoutProperties.NodeYPositionValue:
                    case ClusterChartLayoutProperties.NodeXLabelTable:
                    case ClusterChartLayoutProperties.NodeYLabelTable:
                        {
                            obj.setConfigurationValue<string>(name, val);
                            return true;
                        }
                    case ClusterChartLayoutProperties.MaxXPosition:
                    case ClusterChartLayoutProperties.MinXPosition:
                    case ClusterChartLayoutProperties.MaxYPosition:
                    case ClusterChartLayoutProperties.MinYPosition:
                        {
                            obj.setConfigurationValue<double>(name, double.Parse(val, CultureInfo.InvariantCulture));
                            return true;
                        }
                    default:
                        {
                            return false;
                        }
                }
            }
            return bHandled;
        }


        #endregion

        #region Cluster Leaf Node Parser
        /// <summary>
        /// On top of the shared node names, cluster leaves add nodeshorttitle and nodesizevalue as
        /// strings and maxleafsizefactor as an invariant-culture double.
        /// </summary>
        private bool clusterLeafParser(string name, string val, BaseNodeConfig obj, object parent)
        {
            bool bHandled = BaseChartLayoutConfig.parseNode(name, val, obj, parent);

            if (!bHandled)
            {
                switch (name)
                {
                    case ClusterChartLayoutProperties.NodeShortTitle:
                    case ClusterChartLayoutProperties.NodeSizeValue:
                        {
                            obj.setConfigurationValue<string>(name, val);
                            return true;
                        }
                    case ClusterChartLayoutProperties.MaxLeafSizeFactor:
                        {
                            obj.setConfigurationValue<double>(name, double.Parse(val, CultureInfo.InvariantCulture));
                            return true;
                        }
                    default:
                        {
                            return false;
                        }
                }
            }
            return bHandled;
        }

        /// <summary>
        /// Only expandednodemapping is recognized inside a cluster leaf. An item already stored on
        /// the node is reused, so repeated elements fill the same object. Like
        /// intermediateChildParser, it returns true for every element, known or not.
        /// </summary>
        bool clusterLeafChildParser( System.Xml.XmlTextReader xmlDoc, BaseNodeConfig obj, object parent )
        {
            IConfigurationItem retObj = null;

            switch (xmlDoc.Name)
            {
                case ClusterChartLayoutProperties.ExpandedNodeMappingConfig:
                    {
                        if (!obj.getConfigurationValue<IConfigurationItem>(ClusterChartLayoutProperties.ExpandedNodeMappingConfig, out retObj))
                        {
                            retObj = new ExpandedNodeMappingConfig(ClusterChartLayoutProperties.ExpandedNodeMappingConfig);
                        }
                        break;
                    }
                default:
                    {
                        retObj = null;
                        break;
                    }
            }
            if (retObj != null)
            {
                retObj.parseFrag(xmlDoc);
                obj.setConfigurationValue<IConfigurationItem>(xmlDoc.Name, retObj);
            }
            return true;
        }
        #endregion

        #region Link Parser
        /// <summary>
        /// Links accept only the shared link names, because parseExtendedDefaultLink here returns
        /// false.
        /// </summary>
        private bool linkParser(string name, string val, BaseLinkConfig obj, Object parent)
        {
            return BaseChartLayoutConfig.parseLink(name, val, obj, parent);
        }
        #endregion
    }
}
