/*
 * Attribute names of the <legend> element and the keys their values are stored under.
 */
namespace NodeLinkChart.configuration
{
    public class LegendConfigProperties
    {
        public const string ShowLegend = "showlegend";
        public const string LegendTitle = "legendtitle";
        public const string ColorRampId = "colorrampid";
    }
}
