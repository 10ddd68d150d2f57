/*
 * Maps a value in a range to a 0-to-1 position by cube root, and maps a position back by cubing,
 * so values near the lower end, or near zero, get more of the span. Both methods treat an empty
 * range, reorder reversed bounds and clamp out-of-range input first. They then pick one of three
 * cases: the range lies wholly at or below zero, wholly at or above zero, or straddles zero. When
 * it straddles zero, zero sits at an inner position set by the cube root of the shorter side over
 * the longer side.
 */
using System;
using System.Linq;

namespace CommonWPF
{
    class TickCubedRootFunction : TickFunction
    {
        public override double getScaledValue(double val, double minRange, double maxRange)
        {
            double result = 0;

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

               // Look at acdm_util.cpp for C++ implementation

                double range = Math.Abs(maxRange - minRange);
                double scale = 1.0;

                double tmp = 0;
                double neg_val = 0;
                double neg_value_skew = 0;
                double pos_val = 0;
                double pos_value_skew = 0;
                double location = 0;

                // When the range lies on one side of zero, the result is the cube root of the
                // linear fraction; e.g. min 0, max 8, val 1 gives fraction 0.125 and result 0.5.
                if (maxRange <= 0)
                {
                    neg_val = range;
                    scale = 1.0;
                    neg_value_skew = 0;
                    pos_value_skew = 0;

                    location = (val - minRange) / (maxRange - minRange);
                }
                else if (minRange >= 0)
                {
                    pos_val = range;
                    scale = 1.0;
                    pos_value_skew = 1.0;
                    neg_value_skew = 0;

                    location = (val - minRange) / (maxRange - minRange);
                }
                else if ((minRange < 0) && (maxRange > 0))
                {
                    // Zero lands at skew divided by scale; e.g. min -1, max 8 gives skew cbrt(1/8)
                    // = 0.5 and scale 1.5, so val 0 maps to 1/3, val 8 to 1 and val -1 to 0.
                    neg_val = Math.Abs(minRange);
                    pos_val = maxRange;

                    if (pos_val > neg_val)
                    {
                        pos_value_skew = 1.0;
                        neg_value_skew = Math.Pow((neg_val / pos_val), (1.0 / 3.0));
                        scale = 1.0 + neg_value_skew;
                    }
                    else
                    {
                        neg_value_skew = 1.0;
                        pos_value_skew = Math.Pow((pos_val / neg_val), (1.0 / 3.0));
                        scale = 1.0 + pos_value_skew;
                    }
                    // Dividing by the longer side keeps location within -1 to 1.
                    location = val / Math.Max(neg_val, pos_val);
                }

                // The absolute value is taken because Math.Pow returns NaN for a negative base
                // with a fractional exponent; the branch below restores the sign.
                tmp = Math.Pow(Math.Abs(location), (1.0 / 3.0));

                if (location >= 0)
                {
                    result = (neg_value_skew + tmp) / scale;
                }
                else
                {
                    result = (neg_value_skew - tmp) / scale;
                }

                return result;
        }

        public override double getValue(double scaledValue, double minRange, double maxRange)
        {
            double value = 0;

            if (minRange == maxRange)
                return minRange;

            double temp;
            if (minRange > maxRange)
            {
                temp = minRange;
                minRange = maxRange;
                maxRange = temp;
            }

            // Positions at or beyond either end return the bounds exactly.
            if (scaledValue >= 1)
                return maxRange;
            if (scaledValue <= 0)
                return minRange;

            // Look at acdm_util.cpp for C++ implementation

            double range = Math.Abs(maxRange - minRange);
            double scale = 0.0;

            double neg_val = 0;
            double neg_value_skew = 0;
            double pos_val = 0;
            double pos_value_skew = 0;
            double distance;

            // Inverts the one-sided case by cubing the position; e.g. min 0, max 8, scaled 0.5
            // gives 0.125 of the span, i.e. 1.
            if (maxRange <= 0)
            {
                scale = 1.0;
                pos_value_skew = 0.0;
                distance = -pos_value_skew + (scaledValue * scale);
                value = minRange + (Math.Pow(distance, 3) * (maxRange - minRange));
            }
            else if (minRange >= 0)
            {
                scale = 1.0;
                neg_value_skew = 1.0;
                pos_value_skew = 0.0;
                distance = -pos_value_skew + (scaledValue * scale);
                value = minRange + (Math.Pow(distance, 3) * (maxRange -minRange));
            }
            else if ((minRange < 0) && (maxRange > 0))
            {
                // Here pos_value_skew holds the offset of zero's position, so distance is 0 at
                // zero; e.g. min -1, max 8 gives offset 0.5 and scale 1.5, so scaled 0.1 gives
                // distance -0.35 and value -0.343, which getScaledValue maps back to 0.1.
                neg_val = Math.Abs(minRange);
                pos_val = maxRange;

                if (pos_val > neg_val)
                {
                    neg_value_skew = 1.0;
                    pos_value_skew = Math.Pow(neg_val / pos_val, (1.0 / 3.0));
                    scale = 1.0 + pos_value_skew;
                }
                else
                {
                    pos_value_skew = 1.0;
                    neg_value_skew = Math.Pow(pos_val / neg_val, (1.0 / 3.0));
                    scale = 1.0 + neg_value_skew;
                }
                distance = -pos_value_skew + (scaledValue * scale);
                // Math.Pow keeps the sign of a negative distance because the exponent 3 is an
                // integer.
                value =  Math.Pow(distance, 3) * (Math.Max(pos_val, neg_val));
            }

            

            return value;
        }
    }
}
