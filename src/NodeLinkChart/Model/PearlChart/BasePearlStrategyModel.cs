/*
 * Shared base for pearl-chart layout strategy models. It owns the SlidingLinkJoinPoint flag, which
 * defaults to true, and reads it from a strategy configuration item.
 */
using NodeLinkChart.Layout;
using NodeLinkChart.configuration;
using System.Collections.Generic;


namespace NodeLinkChart.Model.PearlChart
{
    public abstract class BasePearlStrategyModel : ILayoutStrategyModel
    {
        public abstract LayoutStrategies LayoutStrategy { get; }

        public bool SlidingLinkJoinPoint { get; set; }


        public BasePearlStrategyModel()
        {
            SlidingLinkJoinPoint = true;
        }

        public virtual void updateConfig(LayoutStrategyConfig configItem, HashSet<ModelChangeTypes> changedAspects)
        {
            bool changed = false;

            bool val;
            // The flag changes only when the key is present and its value differs. Only then is
            // Layout added to changedAspects, so unchanged configuration reports nothing.
            if (configItem.Details.getConfigurationValue<bool>("slidinglinkjoinpoint", out val))
            {
                if (SlidingLinkJoinPoint != val)
                {
                    SlidingLinkJoinPoint = val;
                    changed = true;
                }
            }

            if (changed)
                changedAspects.Add(ModelChangeTypes.Layout);
        }
    }
} //end of namespace NodeLinkChart.Model.PearlChart
