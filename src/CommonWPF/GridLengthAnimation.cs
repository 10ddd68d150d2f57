/*
 * Animates a GridLength, such as a grid row or column size, by linear interpolation between the
 * From and To dependency properties. WPF's animation system calls GetCurrentValue on each frame
 * with a clock whose progress runs from 0 to 1. The base origin and destination values passed in
 * are not used, so only From and To decide the result. The result always takes the unit type of
 * From, even when To uses a different unit.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation; 


namespace CommonWPF
{
    internal class GridLengthAnimation : AnimationTimeline
    {
        /// <summary>
        /// From and To are registered once for the type so that each can be set, bound and frozen
        /// like any other animation property.
        /// </summary>
        static GridLengthAnimation()
        {
            FromProperty = DependencyProperty.Register("From",
                                              typeof(GridLength),
                                              typeof(GridLengthAnimation));

            ToProperty = DependencyProperty.Register("To",
                                            typeof(GridLength),
                                            typeof(GridLengthAnimation));
        }

        public override Type TargetPropertyType
        {
            get { return typeof(GridLength); }
        }

        /// <summary>
        /// Freezable needs a factory for new instances when it clones or freezes the animation.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new GridLengthAnimation();
        }

        public static readonly DependencyProperty FromProperty;
        public static readonly DependencyProperty ToProperty;

        public GridLength From
        {
            get
            {
                return((GridLength)GetValue(FromProperty));
            }
            set
            {
                SetValue(FromProperty, value);
            }
        }

        public GridLength To
        {
            get
            {
                return((GridLength)GetValue(ToProperty));
            }
            set
            {
                SetValue(ToProperty, value);
            }
        }

        public override Object GetCurrentValue(Object defaultOriginValue,
                       Object defaultDestinationValue,
                       AnimationClock animationClock)
        {
            Double fromVal, toVal;
            GridUnitType retUnit;

            GridLength fromLength = (GridLength)GetValue(FromProperty);
            fromVal = fromLength.Value;

            GridLength toLength = (GridLength)GetValue(ToProperty);
            toVal = toLength.Value;

            // Only From's unit is used; a To in another unit contributes just its number.
            retUnit = ((GridLength)GetValue(FromProperty)).GridUnitType;

            // If this is a reverse transition, we need to recalculate.
            if (fromVal > toVal)
            {
                // Counts down from From by the progress share of the distance, for example From
                // 100, To 40 at progress 0.25 gives 0.75 × 60 + 40 = 85.
                return (new GridLength(
                 ((1 - animationClock.CurrentProgress.Value) * (fromVal - toVal)) + toVal,
                 retUnit));
            }
            else
            {
                // For example From 0, To 200 at progress 0.25 gives 0.25 × 200 + 0 = 50.
                return (new GridLength(animationClock.CurrentProgress.Value * (toVal - fromVal) + fromVal, retUnit));
            }
        }
    }
}
