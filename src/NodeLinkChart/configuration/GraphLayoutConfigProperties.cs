/*
 * Child element names of <graphlayout>, also used as the keys of their parsed config items.
 */
namespace NodeLinkChart.configuration
{
    public class GraphLayoutConfigProperties
    {
        public const string PearlChartLayout = "pearlchartlayout";
        public const string ClusterChartLayout = "clusterchartlayout";
    }
}
