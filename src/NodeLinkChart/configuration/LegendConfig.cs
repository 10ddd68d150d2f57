/*
 * Reads the attributes of a <legend> element into configuration values.
 */
using Common.configuration;

namespace NodeLinkChart.configuration
{
    public class LegendConfig : AttributeConfigItem
    {
        private const string root = "legend";
        public LegendConfig()
            : base(null, root, parseAttributes)
        {
        }

        private static bool parseAttributes(string name, string val, AttributeConfigItem item, object parent)
        {
            // showlegend is converted with ConfigUtilities.parseBoolean and stored as a bool; the
            // title and color ramp id stay raw strings; any other attribute name returns false.
            switch (name)
            {
                case LegendConfigProperties.ShowLegend:
                    item.setConfigurationValue<bool>(LegendConfigProperties.ShowLegend, ConfigUtilities.parseBoolean(val, false));
                    return true;
                case LegendConfigProperties.LegendTitle:
                    item.setConfigurationValue(LegendConfigProperties.LegendTitle, val);
                    return true;
                case LegendConfigProperties.ColorRampId:
                    item.setConfigurationValue(LegendConfigProperties.ColorRampId, val);
                    return true;
                default:
                    return false;
            }
        }
    }
}
