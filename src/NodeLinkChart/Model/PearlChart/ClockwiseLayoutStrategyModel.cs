/*
 * Pearl-chart strategy model that identifies itself as the Clockwise layout. Its configuration
 * handling is just the base class's, so only SlidingLinkJoinPoint is read.
 */
using System.Collections.Generic;
using NodeLinkChart.configuration;

namespace NodeLinkChart.Model.PearlChart
{
    public class ClockwiseLayoutStrategyModel : BasePearlStrategyModel 
    {
        public override Layout.LayoutStrategies LayoutStrategy
        {
            get { return Layout.LayoutStrategies.Clockwise; }
        }

        public override void updateConfig(LayoutStrategyConfig configItem, HashSet<ModelChangeTypes> changedAspects)
        {
            base.updateConfig(configItem, changedAspects);
        }
    }
} //end of namespace NodeLinkChart.Model.PearlChart
