/*
 * Maps a ChildLayoutStrategies value to the layout strategy and the leaf visual used for a cluster
 * chart's children. Plot and histo values get both a strategy and a matching leaf visual. Grid
 * gets only a matrix leaf visual and a null strategy, and any other value gets null from both
 * methods, so callers must handle null.
 */
using NodeLinkChart.Model.ClusterChart;
using NodeLinkChart.Visual;
using NodeLinkChart.Model;
using NodeLinkChart.Visual.ClusterChart;

namespace NodeLinkChart.Layout.ClusterChart
{
    public static class PlotLayoutFactory
    {
        public static IPlotLayoutStrategy createLayoutStrategy(ChildLayoutStrategies layoutType)
        {
            switch (layoutType)
            {
                case ChildLayoutStrategies.plot:
                    return new ScatterplotNodeLayoutStrategy();
                case ChildLayoutStrategies.histo:
                    return new StackedHistoLayoutStrategy();
                case ChildLayoutStrategies.grid:
                default:
                    return null;
            }
        }

        /// <summary>
        /// The element, parent node key and render provider are passed unchanged to whichever leaf
        /// visual is chosen.
        /// </summary>
        public static ISimpleNodeVisual createLayoutLeaves(ChildLayoutStrategies layoutType, INodeLinkElement element, string parentNodeKey, INodeRenderProvider nodeRenderProvider)
        {
            switch (layoutType)
            {
                case ChildLayoutStrategies.plot:
                    return new PlotLeafVisual(element, parentNodeKey, nodeRenderProvider);
                case ChildLayoutStrategies.histo:
                    return new StackedHistoLeafVisual(element, parentNodeKey, nodeRenderProvider);
                case ChildLayoutStrategies.grid:
                    return new MatrixLeafVisual(element, parentNodeKey, nodeRenderProvider);
                default:
                    return null;
            }
        }
    }
}
