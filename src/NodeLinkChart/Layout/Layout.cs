/*
 * Two factories turn a LayoutStrategies value first into its settings model and then, from that
 * model's LayoutStrategy, into the matching layout strategy over a new NLElementDataProvider for
 * the given RootModel. The event args type carries the parent key of a finished scroll animation.
 */
using System;
using NodeLinkChart.Layout.ClusterChart;
using NodeLinkChart.Layout.PearlChart;
using NodeLinkChart.Model;
using NodeLinkChart.Model.PearlChart;

namespace NodeLinkChart.Layout
{
    public static class LayoutStrategyModelFactory
    {
        public static ILayoutStrategyModel createLayoutStrategyModel(LayoutStrategies type)
        {
            switch (type)
            {
                case LayoutStrategies.Clockwise:
                    return new ClockwiseLayoutStrategyModel();
                case LayoutStrategies.Zone:
                    return new ZoneLayoutStrategyModel();
                case LayoutStrategies.ZoneClusters:
                    return new ZoneClusterLayoutStrategyModel();
            }
            // Any value other than the three handled ones yields null, so callers must check the
            // result.
            return null;
        }
    }
    public static class LayoutStrategyFactory
    {
        public static INodeLinkLayoutStrategy createLayoutStrategy(ILayoutStrategyModel strategyModel, RootModel model)
        {
            // The strategy is chosen from the model's own LayoutStrategy, so a null strategyModel
            // throws here. Unmatched values fall through to the null below.
            switch(strategyModel.LayoutStrategy)
            {
                case LayoutStrategies.Clockwise:
                    return new ClockwiseLayoutStrategy(new NLElementDataProvider(null, model));
                case LayoutStrategies.Zone:
                    return new ZoneLayoutStrategy(new NLElementDataProvider(null, model));
                case LayoutStrategies.ZoneClusters:
                    return new ZoneClusterLayoutStrategy(new NLElementDataProvider(null, model));
            }
            return null;
        }
    }
    public class ScrollAnimationDoneEventArgs : EventArgs
    {
        public string ParentKey
        {
            get;
            private set;
        }
        public ScrollAnimationDoneEventArgs(string parentKey)
        {
            ParentKey = parentKey;
        }
    }
}
