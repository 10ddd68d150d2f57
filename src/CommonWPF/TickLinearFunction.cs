/*
 * Maps a value to its linear fraction of a range and back, with the same empty-range,
 * reversed-bound and clamping rules in both directions.
 */
using System;

namespace CommonWPF
{
    public class TickLinearFunction : TickFunction
    {

        public override double getScaledValue(double val, double minRange, double maxRange)
        {
            if(minRange == maxRange)
                return 0;
            double temp;
            if (minRange > maxRange)
            {
                temp = minRange;
                minRange = maxRange;
                maxRange = temp;
            }

            if (val < minRange)
                return 0;
            if (val > maxRange)
                return 1;


            // After clamping, the fraction already lies within 0 to 1; e.g. min 2, max 6, val 3
            // gives 0.25.
            double result = Math.Abs(((double)val - minRange) / (maxRange - minRange));

            return result;
        }

        public override double getValue(double scaledValue, double minRange, double maxRange)
        {

            // An empty range returns its single bound, while getScaledValue gives 0 for it.
            if (minRange == maxRange)
                return minRange;

            double temp;
            if (minRange > maxRange)
            {
                temp = minRange;
                minRange = maxRange;
                maxRange = temp;
            }

            if (scaledValue >= 1)
                return maxRange;
            if(scaledValue <= 0)
                return minRange;

            // Inverse of getScaledValue: min 2, max 6, scaled 0.25 gives 3.
            double result = minRange + scaledValue * (maxRange - minRange);
            return result;
        }
    }
}
