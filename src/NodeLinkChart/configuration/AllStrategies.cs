/*
 * Reads the layout strategy section of an XML configuration. A child element named after a
 * strategy selects the LayoutStrategies value, and a strategy-specific parser reads that element's
 * attributes into an AttributeConfigItem, which is kept as Details. The constant classes hold the
 * element and attribute names matched during parsing, and the enum value each strategy element
 * maps to. The zone and clockwise parsers share the sliding link join point attribute through
 * parseBasePearlStrategy.
 */
using Common.configuration;
using NodeLinkChart.Layout;
using NodeLinkChart.Layout.PearlChart;

namespace NodeLinkChart.configuration
{
    public sealed class LayoutStrategyConfigProperties
    {
        public const string LayoutStrategyType = "strategy";
    }

    public sealed class BasePearlStrategyConfigProperties
    {
        public const string SlidingLinkJoinPoint = "slidinglinkjoinpoint";
    }

    public sealed class ClockwiseStrategyConfigProperties
    {
        /// <summary>
        /// This element name is matched in parseLayoutStrategies, and Strategy is the value stored
        /// when it matches.
        /// </summary>
        public const string StrategyType = "clockwise";
        public const LayoutStrategies Strategy = LayoutStrategies.Clockwise;
    }
    public sealed class ZoneStrategyConfigProperties
    {
        public const string StrategyType = "zone";
        public const LayoutStrategies Strategy = LayoutStrategies.Zone;
        public const string TopBottomPriority = "topbottompriority";
        public const string CenterSingletons = "centersingletons";
    }
    public sealed class ZoneClustersStrategyConfigProperties
    {
        public const string StrategyType = "zoneclusters";
        public const LayoutStrategies Strategy = LayoutStrategies.ZoneClusters;
    }

    public class LayoutStrategyConfig : SimpleConfigItem
    {
        #region Public Methods

        public LayoutStrategies Strategy
        {
            get;
            private set;
        }

        public IConfigurationItem Details
        {
            get;
            private set;
        }

        /// <summary>
        /// Registers the section as "layoutstrategy", with parseLayoutStrategies handling child
        /// elements and parseAttributes handling the section's own attributes.
        /// </summary>
        public LayoutStrategyConfig() :
            base("layoutstrategy", parseLayoutStrategies, parseAttributes)
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Rejects every attribute by returning false for any name.
        /// </summary>
        public static bool parseAttributes(string name, string value, SimpleConfigItem obj)
        {
            return false;
        }
        public static bool parseLayoutStrategies(System.Xml.XmlTextReader xmlDoc, SimpleConfigItem obj)
        {
            // The cast requires obj to be a LayoutStrategyConfig and throws InvalidCastException
            // otherwise.
            LayoutStrategyConfig layoutStrategyConfig = (LayoutStrategyConfig)obj;
            IConfigurationItem result = null;
            // The element name must match exactly, since a string switch is case-sensitive, so
            // "Zone" falls to default. Each match overwrites both Strategy and Details.
            switch (xmlDoc.Name)
            {
                case ZoneStrategyConfigProperties.StrategyType:
                    layoutStrategyConfig.Strategy = ZoneStrategyConfigProperties.Strategy;
                    result = new AttributeConfigItem(obj, xmlDoc.Name, parseZoneStrategy);
                    break;
                case ClockwiseStrategyConfigProperties.StrategyType:
                    layoutStrategyConfig.Strategy = ClockwiseStrategyConfigProperties.Strategy;
                    result = new AttributeConfigItem(obj, xmlDoc.Name, parseClockwiseStrategy);
                    break;
                case ZoneClustersStrategyConfigProperties.StrategyType:
                    layoutStrategyConfig.Strategy = ZoneClustersStrategyConfigProperties.Strategy;
                    result = new AttributeConfigItem(obj, xmlDoc.Name, parseZoneClustersStrategy);
                    break;
                default:
                    break;
            }
            // An unknown element returns false without touching Strategy or Details. A known one
            // has its attributes read by parseFrag before being stored.
            if (result != null)
            {
                result.parseFrag(xmlDoc);
                layoutStrategyConfig.Details = result;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when it handled the attribute, so the calling parser tries its own names
        /// only when this one did not.
        /// </summary>
        private static bool parseBasePearlStrategy(string name, string value, AttributeConfigItem item, object parent)
        {
            switch (name)
            {
                case BasePearlStrategyConfigProperties.SlidingLinkJoinPoint:
                    // Passes true as parseBoolean's second argument. The zone topbottompriority
                    // attribute below passes false instead.
                    item.setConfigurationValue(name, ConfigUtilities.parseBoolean(value, true));
                    return true;
            }
            return false;
        }
        private static bool parseZoneStrategy(string name, string value, AttributeConfigItem item, object parent)
        {
            if(parseBasePearlStrategy(name, value, item, parent))
            {
                return true;
            }
            switch (name)
            {
                case ZoneStrategyConfigProperties.TopBottomPriority:
                    item.setConfigurationValue(name, ConfigUtilities.parseBoolean(value, false));
                    return true;
                case ZoneStrategyConfigProperties.CenterSingletons:
                    item.setConfigurationValue(name, ConfigUtilities.parseBoolean(value, true));
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Clockwise has no attributes of its own, so only the shared base attribute is accepted.
        /// </summary>
        private static bool parseClockwiseStrategy(string name, string value, AttributeConfigItem item, object parent)
        {
            if (parseBasePearlStrategy(name, value, item, parent))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Accepts no attributes, so every attribute on the zoneclusters element is refused.
        /// </summary>
        private static bool parseZoneClustersStrategy(string name, string value, AttributeConfigItem item, object parent)
        {
            return false;
        }

        #endregion
    }
}
