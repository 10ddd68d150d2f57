/*
 * Strategy model for the Zone layout. It adds two flags to the base class's SlidingLinkJoinPoint:
 * TopBottomPriority, default false, and CenterSingletons, default true.
 */
using System.Collections.Generic;
using NodeLinkChart.configuration;

namespace NodeLinkChart.Model.PearlChart
{
    public class ZoneLayoutStrategyModel : BasePearlStrategyModel
    {
        public bool TopBottomPriority { get; set; }
        public bool CenterSingletons { get; set; }

        public ZoneLayoutStrategyModel()
        {
            TopBottomPriority = false;
            CenterSingletons = true;
        }


        public override Layout.LayoutStrategies LayoutStrategy
        {
            get { return Layout.LayoutStrategies.Zone; }
        }

        public override void updateConfig(LayoutStrategyConfig configItem, HashSet<ModelChangeTypes> changedAspects)
        {
            // The base call handles the shared flag first and may already add Layout. Because
            // changedAspects is a HashSet, a second add below has no further effect.
            base.updateConfig(configItem, changedAspects);

            bool changed = false;
            bool val;
            // Each key is applied only when it is present and differs from the current value. The
            // single out variable is reused for both reads.
            if (configItem.Details.getConfigurationValue<bool>("topbottompriority", out val))
            {
                if (TopBottomPriority != val)
                {
                    TopBottomPriority = val;
                    changed = true;
                }
            }
            if (configItem.Details.getConfigurationValue<bool>("centersingletons", out val))
            {
                if (CenterSingletons != val)
                {
                    CenterSingletons = val;
                    changed = true;
                }
            }

            if (changed)
                changedAspects.Add(ModelChangeTypes.Layout);
        }

    }
} //end of namespace NodeLinkChart.Model.PearlChart
