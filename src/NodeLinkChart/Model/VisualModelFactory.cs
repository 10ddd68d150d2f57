/*
 * Maps a layout type to a new visual model, either pearl chart or cluster chart. Any other type
 * gives null, so callers must check the result.
 */
using NodeLinkChart.configuration.PearlChart;

namespace NodeLinkChart.Model {
    public static class VisualModelFactory {

        public static IVisualModel createVisualModel(NodeLinkChart.Layout.LayoutTypes type, string name, RootModel model) {
            switch (type) {
                case NodeLinkChart.Layout.LayoutTypes.PearlChartLayout: return new NodeLinkChart.Model.PearlChart.PearlChartVisualModel(name, model);
                case NodeLinkChart.Layout.LayoutTypes.ClusterChart: return new NodeLinkChart.Model.ClusterChart.ClusterChartVisualModel(name, model);
            }
            return null;
        }
    }
}
