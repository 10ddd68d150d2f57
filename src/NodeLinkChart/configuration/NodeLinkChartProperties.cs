/*
 * Lowercase XML names read by NodeLinkConfig: three child-section elements and the name property.
 */
namespace NodeLinkChart.configuration
{
    public class NodeLinkChartProperties
    {
        public const string Legend = "legend";
        public const string GraphData = "graphdata";
        public const string GraphLayout = "graphlayout";

        public const string Name = "name";

    }
}
