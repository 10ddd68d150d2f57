/*
 * Parses the XML configuration that node-link chart layouts share and stores typed values on the
 * config object, with abstract hooks that let each concrete layout accept more names. The
 * constructor passes parseChildren and parseAttribute to SimpleConfigItem as callbacks. Each known
 * attribute is converted by type and stored under its own name, and each known child element
 * becomes a nested configuration item stored under the element name. parseNode and parseLink are
 * shared converters for node and link attributes, and subclasses also call them from their own
 * list parsers. Names these parsers do not know go to the matching parseExtended method of the
 * layout config, where false means not handled.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Media;
using System.Xml;

using Common.configuration;

using NodeLinkChart.Layout;

namespace NodeLinkChart.configuration
{
    public abstract class BaseChartLayoutConfig : SimpleConfigItem
    {
        /// <summary>
        /// Passed as the third argument to the center configuration list here and to the
        /// subclasses' own node and link lists.
        /// </summary>
        protected const string Config = "config";

        public BaseChartLayoutConfig( string root )
            : base(root, new ParseChild(parseChildren), new ParseAttribute(parseAttribute) )
        {
        }

        /// <summary>
        /// Numbers are parsed with the invariant culture, so "0.5" reads the same on any machine,
        /// and malformed text throws instead of returning false. Names outside the switch go to the
        /// subclass's parseExtendedAttribute only when obj is a BaseChartLayoutConfig. For any
        /// other SimpleConfigItem they return false.
        /// </summary>
        static private bool parseAttribute(string name, string value, SimpleConfigItem obj)
        {
            switch (name)
            {
                case "layoutname":
                case "centernodeid":
                case "contextmenu":
                case "nodehintcolumn":
                case "moretooltiplabel":
                    {
                        obj.setConfigurationValue<string>(name, value);
                        return true;
                    }
                case "moreanimationms":
                    {
                        obj.setConfigurationValue<double>(name, Double.Parse(value, CultureInfo.InvariantCulture));
                        return true;
                    }
                case "defaulttooltipbackground":
                case "defaulttooltiptextcolor":
                    {
                        obj.setConfigurationValue<System.Windows.Media.Color>(name, ConfigUtilities.parseColor(value));
                        return true;
                    }
                case "sendmoredatasignalonresize":
                    {
                        obj.setConfigurationValue<bool>(name, ConfigUtilities.parseBoolean(value,false));
                        return true;
                    }
                default:
                    {
                        if (obj is BaseChartLayoutConfig)
                        {
                            return ((BaseChartLayoutConfig)obj).parseExtendedAttribute(name, value);
                        }
                        break;
                    }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the element became a configuration item stored under its element name.
        /// Returns false when neither this switch nor the subclass knew the name.
        /// </summary>
        static private bool parseChildren(System.Xml.XmlTextReader xmlDoc, SimpleConfigItem obj)
        {
            IConfigurationItem returnObj = null;

            // If an item is already stored under this element name, that same item parses the new
            // fragment and is stored again. A repeated element therefore goes into the existing
            // item instead of a fresh one.
            if (obj.getConfigurationValue<IConfigurationItem>(xmlDoc.Name, out returnObj ) )
            {
                returnObj.parseFrag(xmlDoc);
                obj.setConfigurationValue<IConfigurationItem>(xmlDoc.Name, returnObj);

                return true;
            }

            switch( xmlDoc.Name )
            {
                case "layoutstrategy" :
                {
                    returnObj = new LayoutStrategyConfig();
                    break;
                }
                case "defaultnode":
                {
                    // obj is passed as the parent; parseDefaultNode later casts that parent to
                    // BaseChartLayoutConfig before it calls the subclass hook.
                    returnObj = new AttributeConfigItem(obj, "defaultnode", new AttributeConfigItem.ParseAttribute(parseDefaultNode));
                    break;
                }
                case "defaultlink":
                {
                    returnObj = new AttributeConfigItem(obj, "defaultlink", new AttributeConfigItem.ParseAttribute(parseDefaultLink));
                    break;
                }
                case "centerconfigurations":
                {
                    returnObj = new NamedItemListConfig<BaseNodeConfig>( obj, "centerconfigurations", Config, new NamedItemListConfig<BaseNodeConfig>.ParseAttribute(centerNodeParser), centerNodeChildParser );
                    break;
                }
                default:
                {
                    // Unknown elements go to parseExtendedConfigurations. A null from it, or an
                    // obj that is not a chart layout config, makes this method return false.
                    if( obj is BaseChartLayoutConfig)
                    {
                        returnObj = ((BaseChartLayoutConfig)obj).parseExtendedConfigurations(xmlDoc);
                    }
                    else
                    {
                        returnObj = null;
                    }
                    break;
                }
            }
            if (returnObj != null)
            {
                returnObj.parseFrag(xmlDoc);

                obj.setConfigurationValue<IConfigurationItem>(xmlDoc.Name, returnObj);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Shared by default nodes, center nodes and each subclass's node list parsers, so a name
        /// added here is accepted for every kind of node. parent must be a BaseChartLayoutConfig,
        /// because names outside the switch cast it and call parseExtendedDefaultNode. A subclass's
        /// extra default-node names are therefore also accepted on every list that goes through
        /// parseNode.
        /// </summary>
        static protected bool parseNode(String name, string val, IConfigurationItem obj, object parent )
        {
            switch (name)
            {
                case "nodetable":
                case "nodetitle":
                case "nodesubtitle":
                case "leftcolumntext":
                case "rightcolumntext":
                case "bottomtext":
                case "backgroundramp":
                case "backgroundrampvalue":
                case "borderramp":
                case "borderrampvalue":
                case "tooltip":
                case "contextmenu":
                case "nodetype":
                case "nodelabel":
                case "lefttable":
                case "leftitem":
                case "newstable":
                case "newsitem":
                case "bottomtable":
                case "bottomitem":
                case "nodeclickstring":
                case "hintoverride":
                case "alertglowcolorramp":
                case "alertglowcolorvalue":
                case "tablelistitemstartstring":
                    {
                        obj.setConfigurationValue<string>(name, val);
                        return true;
                    }
                case "showlabel":
                case "nodeclickable":
                case "dynamicbordercolor":
                case "showdividerline":
                    {
                        obj.setConfigurationValue<bool>(name, ConfigUtilities.parseBoolean(val, false));
                        return true;
                    }
                // These two flags pass true to parseBoolean, where the flags above pass false.
                case "allowclickablehighlight":
                case "shownodecontrols":
                    {
                        obj.setConfigurationValue<bool>(name, ConfigUtilities.parseBoolean(val, true));
                        return true;
                    }
                case "maxitemsinlist":
                    {
                        // int.Parse and double.Parse throw on malformed text. Decimals are read in
                        // the invariant culture, so a decimal point is expected on every machine.
                        obj.setConfigurationValue<int>(name, int.Parse(val));
                        return true;
                    }
                case "nodesize":
                case "borderthickness":
                case "newsperiod":
                case "minnormleafsize":
                case "lefttextratio":
                    {
                        obj.setConfigurationValue<double>(name, double.Parse(val, CultureInfo.InvariantCulture));
                        return true;
                    }
                case "negativetextcolor":
                case "positivetextcolor":
                case "novaltextcolor":
                case "unchangedtextcolor":
                case "background":
                case "bordercolor":
                case "titletextcolor":
                case "subtitletextcolor":
                case "lefttextcolor":
                case "righttextcolor":
                case "clickablehighlightcolor":
                case "alertglowcoloroverride":
                case "bottomtextcolor":
                case "tooltipbackground":
                case "tooltiptextcolor":
                case "dividerlinecolor":
                    {
                        obj.setConfigurationValue<System.Windows.Media.Color>(name, ConfigUtilities.parseColor(val));
                        return true;
                    }
                case "leftlayout":
                case "rightlayout":
                case "bottomlayout":
                    {
                        obj.setConfigurationValue<CenterNodeLayout>(name, CenterNodeLayoutConfig.parseCenterNodeLayout(val));
                        return true;
                    }
                case "borderlinestyle":
                    {
                        obj.setConfigurationValue<System.Windows.Media.DashStyle>(name, ConfigUtilities.parseLineStyle(val, DashStyles.Solid));
                        return true;
                    }
                case "titlehorizontalalignment":
                case "subtitlehorizontalalignment":
                    {
                        obj.setConfigurationValue<System.Windows.HorizontalAlignment>(name, ConfigUtilities.parseHorizontalAlignment(val, System.Windows.HorizontalAlignment.Stretch));
                        return true;
                    }
            }
            return ((BaseChartLayoutConfig)parent).parseExtendedDefaultNode( name, val, obj );
        }

        /// <summary>
        /// Follows the same pattern as parseNode for link attributes. orderoverride is read with
        /// Int32.Parse in the current culture and throws on bad text. Unknown names go to the
        /// parent's parseExtendedDefaultLink, so parent must again be a BaseChartLayoutConfig.
        /// </summary>
        static protected bool parseLink(String name, string val, IConfigurationItem obj, object parent )
        {
            switch (name)
            {
                case "linktype":
                    {
                        obj.setConfigurationValue<string>(name, val);
                        return true;
                    }
                case "linethickness":
                    {
                        obj.setConfigurationValue<double>(name, double.Parse(val, CultureInfo.InvariantCulture));
                        return true;
                    }
                case "linecolor":
                    {
                        obj.setConfigurationValue<System.Windows.Media.Color>(name, ConfigUtilities.parseColor(val));
                        return true;
                    }
                case "linestyle":
                    {
                        obj.setConfigurationValue<System.Windows.Media.DashStyle>(name, ConfigUtilities.parseLineStyle(val, DashStyles.Solid));
                        return true;
                    }
                case "orderoverride":
                    {
                        obj.setConfigurationValue<int>(name, Int32.Parse(val));
                        return true;
                    }
            }
            return ((BaseChartLayoutConfig)parent).parseExtendedDefaultLink(name, val, obj );
        }

        /// <summary>
        /// Adapter with the AttributeConfigItem.ParseAttribute shape, so the default node item
        /// reuses the shared node converter.
        /// </summary>
        static private bool parseDefaultNode(string name, string val, AttributeConfigItem obj, object parent)
        {
            return parseNode(name, val, obj, parent);
        }

        /// <summary>
        /// Adapter with the AttributeConfigItem.ParseAttribute shape, so the default link item
        /// reuses the shared link converter.
        /// </summary>
        static private bool parseDefaultLink(string name, string val, AttributeConfigItem obj, object parent)
        {
            return parseLink(name, val, obj, parent);
        }

        /// <summary>
        /// Center nodes first try the shared node names, which already include the subclass's
        /// default-node extensions, and only after that parseExtendedCenterNode.
        /// </summary>
        static private bool centerNodeParser(string name, string val, BaseNodeConfig obj, object parent)
        {
            bool bHandled = parseNode(name, val, obj, parent);

            if (!bHandled)
            {
                bHandled = ((BaseChartLayoutConfig)parent).parseExtendedCenterNode(name, val, obj);
            }
            return bHandled;
        }
        /// <summary>
        /// Returns false for every element, so child elements inside a center node configuration
        /// are not turned into items here.
        /// </summary>
        static private bool centerNodeChildParser(System.Xml.XmlTextReader xmlDoc, BaseNodeConfig obj, object parent)
        {
            return false;
        }

        /// <summary>
        /// Hooks for each layout: return true only after storing a value for the name, and return
        /// null from parseExtendedConfigurations for an unknown element.
        /// </summary>
        public abstract bool parseExtendedAttribute(string name, string value);
        public abstract IConfigurationItem parseExtendedConfigurations(System.Xml.XmlTextReader xmlDoc);
        protected abstract bool parseExtendedDefaultNode( string name, string val, IConfigurationItem obj );
        protected abstract bool parseExtendedDefaultLink( string name, string val, IConfigurationItem obj );
        protected abstract bool parseExtendedCenterNode( string name, string val, IConfigurationItem obj );
    }
}
