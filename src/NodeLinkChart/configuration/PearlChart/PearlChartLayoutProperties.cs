/*
 * Holds the configuration key names for pearl chart layouts as string constants, so code reading
 * levels, leaves and arrow settings shares one spelling.
 */
namespace NodeLinkChart.configuration.PearlChart {
    public sealed class PearlChartLayoutProperties {

        public const string LevelOneLinks = "levelonelinks";
        public const string LevelOneNodes = "levelonenodes";
        public const string LevelTwoLinks = "leveltwolinks";
        public const string LeafConfigurations = "leafconfigurations";
        public const string ShowArrow = "showarrow";
        public const string LeafTallAspect = "leaftallaspect";

    }
}
