/*
 * Configures the pearl chart layout by adding four element lists to the shared chart parser. Two
 * link lists accept only the shared link names, level-one nodes also take showarrow, and leaf
 * nodes also take leaftallaspect. All its extension hooks return false, so default nodes, default
 * links and center nodes accept only the names BaseChartLayoutConfig knows.
 */
using System;
using System.Windows;

using Common.configuration;

namespace NodeLinkChart.configuration.PearlChart
{
    public class PearlChartLayoutConfig : BaseChartLayoutConfig
    {
         private const String root = "pearlchartlayout";
         public PearlChartLayoutConfig()
            : base(root)
        { }

        public override bool parseExtendedAttribute(string name, string value)
        {
             return false;
        }

        /// <summary>
        /// Called by the base parseChildren for element names it does not know. Each of the four
        /// known names gets a new list built with only an attribute parser, and any other name
        /// returns null, so the base reports that element as unhandled.
        /// </summary>
        public override IConfigurationItem parseExtendedConfigurations(System.Xml.XmlTextReader xmlDoc)
        {
            IConfigurationItem obj = null;
            switch (xmlDoc.Name)
            {
                case "levelonelinks":
                    {
                        obj = new NamedItemListConfig<BaseLinkConfig>( this, "levelonelinks", Config, new NamedItemListConfig<BaseLinkConfig>.ParseAttribute( linkParser ));
                        break;
                    }
                case "levelonenodes":
                    {
                        obj = new NamedItemListConfig<BaseNodeConfig>( this, "levelonenodes", Config, new NamedItemListConfig<BaseNodeConfig>.ParseAttribute(levelOneNodeParser));
                        break;
                    }
                case "leveltwolinks":
                    {
                        obj = new NamedItemListConfig<BaseLinkConfig>( this, "leveltwolinks", Config, new NamedItemListConfig<BaseLinkConfig>.ParseAttribute(linkParser));
                        break;
                    }
                case "leafconfigurations":
                    {
                        obj = new NamedItemListConfig<BaseNodeConfig>( this, "leafconfigurations", Config, new NamedItemListConfig<BaseNodeConfig>.ParseAttribute(leafParser));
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
        /// Both link lists use this adapter, so level-one and level-two links accept the same
        /// names.
        /// </summary>
        static private bool linkParser(string name, string val, BaseLinkConfig obj, object parent)
        {
            return BaseChartLayoutConfig.parseLink(name, val, obj, parent);
        }

        /// <summary>
        /// The shared names are tried first. Because parseExtendedDefaultNode returns false here,
        /// an unknown name comes back from parseNode as false and reaches this switch, where
        /// showarrow is parsed with false passed to parseBoolean.
        /// </summary>
        static private bool levelOneNodeParser(string name, string val, BaseNodeConfig obj, object parent)
        {
            bool bHandled = BaseChartLayoutConfig.parseNode(name, val, obj, parent);
            if (!bHandled)
            {
                switch (name)
                {
                    case "showarrow":
                        {
                            obj.setConfigurationValue<bool>( name, ConfigUtilities.parseBoolean(val, false));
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
        /// Follows the same pattern as levelOneNodeParser, with leaftallaspect as the only extra
        /// name; any other unknown name returns false.
        /// </summary>
        static private bool leafParser(string name, string val, BaseNodeConfig obj, object parent)
        {
            bool bHandled = BaseChartLayoutConfig.parseNode( name, val, obj, parent );
            if (!bHandled)
            {
                switch (name)
                {
                    case "leaftallaspect":
                        {
                            obj.setConfigurationValue<bool>(name, ConfigUtilities.parseBoolean(val, false));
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

        protected override bool parseExtendedDefaultNode(string name, string val, IConfigurationItem obj)
        {
            return false;
        }

        protected override bool parseExtendedDefaultLink(string name, string val, IConfigurationItem obj)
        {
            return false;
        }

        protected override bool parseExtendedCenterNode(string name, string val, IConfigurationItem obj)
        {
            return false;
        }

    }
}
