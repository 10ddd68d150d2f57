/*
 * Strategy model for the ZoneClusters layout. It does not derive from the pearl base class, so it
 * has no SlidingLinkJoinPoint.
 */
using System.Collections.Generic;
using NodeLinkChart.configuration;

namespace NodeLinkChart.Model.PearlChart
{
    public class ZoneClusterLayoutStrategyModel : ILayoutStrategyModel
    {
        public Layout.LayoutStrategies LayoutStrategy
        {
            get { return Layout.LayoutStrategies.ZoneClusters; }
        }

        public void updateConfig(LayoutStrategyConfig configItem, HashSet<ModelChangeTypes> changedAspects)
        {
            // Reports a layout change on every call, whatever the configuration item holds.
            changedAspects.Add(ModelChangeTypes.Layout);
        }
    }

} //end of namespace NodeLinkChart.Model.PearlChart
