/*
 * Chooses histogram bin sizes and axis tick spacing so that every interval is a supported mantissa
 * times a power of the tick base, and rounds the axis bounds outward to multiples of the chosen
 * major interval. SetMinMax splits the data range into a bin count and rounds that bin size, while
 * SetMinMaxLength sizes major ticks from a pixel spacing hint and the axis length in pixels. Both
 * normally end in _roundBounds, which searches for a major interval that keeps the tick count
 * within limits and hands it to _applyMajorSize to set the range, tick counts, intervals and bin
 * count. IncrementBinFormat steps the bin size one mantissa up or down, and setAxisLength
 * re-derives the intervals after a zoom. All methods share the min/max, bin, radix/mantissa and
 * interval fields and read the mantissa list for the current tick base, which the code treats as
 * ascending with the largest entry last.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonWPF
{
    public class RoundedTickFormat : HistogramTickFormat
    {
        protected int m_minorPerMajor;
        /// <summary>
        /// Together with m_mantissa, describes the current bin size as m_mantissa × base^m_radix,
        /// for example mantissa 2 and radix 1 in base 10 give 20.
        /// </summary>
        protected int m_radix;
        protected int m_mantissa;
        protected RangeHint m_rangeHint;
        /// <summary>
        /// Fraction of the data range added below the minimum when bounds are computed, limited to
        /// 0..2 by setRangeHint; m_maxRangeExt does the same above the maximum.
        /// </summary>
        protected double m_minRangeExt;
        protected double m_maxRangeExt;
        /// <summary>
        /// Preferred number of pixels between major ticks; zero or less means the default of 48 (4
        /// × 12 pixels) is applied on next use.
        /// </summary>
        protected long m_majorIntervalHint;
        /// <summary>
        /// Minimum pixels between minor ticks; it is converted to data units with the
        /// units-per-pixel ratio before minor ticks are chosen.
        /// </summary>
        protected long m_minorIntervalMin;
        /// <summary>
        /// Axis length in pixels; -1 until a length-based method stores one, which also tells
        /// _roundBounds not to derive a tick limit from pixels.
        /// </summary>
        protected double m_axisLength;
        protected double m_majorInterval;
        protected double m_minorInterval;
        protected bool m_labelEachBin;
        /// <summary>
        /// Smallest allowed bin size; the default -1 never exceeds a positive size, so it has no
        /// effect until set.
        /// </summary>
        protected double m_minIncrement;
        protected bool m_doLabelBinCenter;
        /// <summary>
        /// When true, setAxisLength checks new major intervals against the whole range instead of
        /// against the current major interval.
        /// </summary>
        public bool m_tempCorrectScatterplotOnly;
        /// <summary>
        /// Cap on the bin count used by IncrementBinFormat when shrinking bins; zero or less means
        /// only the fixed lower bin size applies.
        /// </summary>
        protected int m_maxBins;
        protected bool m_bCheckForNan;
        protected bool m_bRoundMaxValue;

        public enum RangeHint { NoHint, WeakHint, StrongHit }

        #region LOW_LEVEL_METHODS
        //////////////// 
        // LOW LEVEL METHODS 
        protected void _chooseBinBounds(bool calcBinSize)
        {
            // An empty range resets to single-bin defaults but does not return; with calcBinSize
            // the bin size then becomes 0 and the early exit below sets both bounds to the single
            // value, for example min = max = 5 gives bounds 5..5.
            double range = m_maxVal - m_minVal;
            if (range == 0.0)
            {
                m_radix = m_mantissa = 1;
                m_numBins = 1;
                m_minorTicks = m_majorTicks = 1.0;
                m_majorInterval = 0.0;
                m_minorInterval = 0.0;
                m_minorPerMajor = 1;
            }
            if (calcBinSize)
            {
                // For example a range of 370 split into 10 bins gives 37, which the search below
                // rounds down to 20.
                m_binSize = range / m_numBins;
            }
            // A bin size of zero or less, such as from an empty or inverted range, leaves the
            // bounds at the raw data values with each interval equal to the range.
            if (m_binSize <= 0.0)
            {
                m_minRange = m_minVal;
                m_maxRange = m_maxVal;
                m_majorInterval = range;
                m_minorInterval = range;
                m_minorPerMajor = 1;
                return;
            }

            // The exponent is the logarithm in the tick base, truncated toward zero; for example
            // 37 in base 10 gives log 1.57 and power 1, so base_power is 10.
            int power = (int)(System.Math.Log10(m_binSize) / System.Math.Log10((int)m_tickBase));
            // Truncation toward zero rounds negative logarithms up, so sizes below 1 step down
            // once: 0.03 gives log -1.52, truncated to -1, then -2, so base_power is 0.01.
            if (m_binSize < 1.0)
                power--;

            double base_power = System.Math.Pow((int)m_tickBase, power);
            List<int> supportedMantissas = m_supportedMantissas[m_tickBase];
            // if it's 10, supported mantissas are { 1, 2, 5, 10 } -- so if we 
            // need a bigger mantissa, round the bin upward, appropriately 
            if (m_binSize > supportedMantissas[supportedMantissas.Count() - 1] * base_power)
            {
                // A bin above the largest mantissa times base_power moves to the next power with
                // mantissa 1, and the bounds are rounded to base × base_power.
                m_radix = power + 1;
                m_mantissa = 1;
                _roundBounds((int)m_tickBase * base_power, calcBinSize);
                return;
            }
            // Searching down from the second-largest mantissa, a hit at index i rounds down to
            // the mantissa at i, so with {1,2,5} a bin of 3.7 becomes 2.
            for (int i = supportedMantissas.Count() - 2; i >= 0; i--)
            {
                int mantissa = supportedMantissas[i];
                // The 1e-13 tolerance lets a floating result just below a mantissa product, such
                // as 0.19999999 for 2 × 0.1, still match it. If no entry matches, the method
                // returns without rounding the bounds.
                if (m_binSize >= mantissa * base_power ||
                    System.Math.Abs(m_binSize - mantissa * base_power) < 1e-13)
                {
                    m_radix = power;
                    int next_mantissa = supportedMantissas[i];
                    m_mantissa = next_mantissa;
                    _roundBounds(next_mantissa * base_power, calcBinSize);
                    return;
                }
            }
        }
        #endregion

        #region PUBLIC_METHODS
        // PUBLIC METHODS 

        public override void SetMinMax(double min, double max, bool resetNumBins)
        {
            // Stores the data range and derives the bin size from the current bin count, then
            // rounds it to a supported mantissa.
            double oldBinSize = m_binSize;

            m_minVal = min;
            m_maxVal = max;

            if (resetNumBins)
            {
                // Resetting makes the bin count equal to the integer value of the tick base, for
                // example 10 bins in base 10.
                m_numBins = (int)m_tickBase;
            }
            _chooseBinBounds(true);
        }

        public RoundedTickFormat()
        {
            _init( false );
        }

        public RoundedTickFormat(bool roundMaxValue)
        {
            _init(roundMaxValue);
        }

        /// <summary>
        /// m_minorIntervalMin is not set here, so it keeps the field default of 0 until
        /// setMinorIntervalMin is called.
        /// </summary>
        private void _init(bool roundMaxValue)
        {
            m_minRangeExt = 0.0;
            m_maxRangeExt = 0.0;
            m_rangeHint = RangeHint.NoHint;
            m_majorIntervalHint = -1;
            m_axisLength = -1;
            m_minorPerMajor = 1; m_majorInterval = 0.0;
            m_minorInterval = 0.0; m_labelEachBin = false;
            m_minIncrement = -1.0; m_doLabelBinCenter = false;
            m_tempCorrectScatterplotOnly = false;
            m_maxBins = -1; m_bCheckForNan = false;

            m_bRoundMaxValue = roundMaxValue;
        }

        /// <summary>
        /// Computes bins and ticks from an axis length in pixels; updateBinSize lets the bin size
        /// be recomputed, otherwise the existing bin size is kept and only the ticks and bounds
        /// follow it.
        /// </summary>
        public void SetMinMaxLength(double min, double max, double axisLength,
                                      bool updateBinSize, bool notify)
        {
            // On a degenerate axis SetMinMax is used instead of the length-based computation
            // below.
            if (axisLength <= 1)
            {
                SetMinMax(min, max);
                return;
            }

            double oldBinSize = m_binSize;

            double origMin = GetMinRange();
            double origMax = GetMaxRange();
            m_minVal = min;
            m_maxVal = max;

            _chooseBinBounds(axisLength, updateBinSize);

            // With the NaN check on, an undefined or infinite bin size leaves the format with no
            // bins instead of computing a count from it.
            if (m_bCheckForNan)
            {
                if (double.IsNaN(m_binSize) || double.IsInfinity(m_binSize))
                {
                    m_numBins = 0;
                    return;
                }
            }

            // The bin count is the rounded number of bins across the final range, for example a
            // range of 100 with bins of 20 gives 5.
            if (m_binSize > 0.0)
                m_numBins = (int)(GetRange() / m_binSize + .5);
        }

        

        /// <summary>
        /// Moves the bin size one mantissa up or down the supported list, wrapping into the next or
        /// previous power of the base at either end. A step that would make bins too coarse, too
        /// fine or below the minimum increment is undone by restoring the radix and mantissa, and
        /// the bin size is left as it was.
        /// </summary>
        public override void IncrementBinFormat(int increment)
        {
            double origBinSize = m_binSize;
            int origRadix = m_radix;
            int origMantissa = m_mantissa;

            List<int> supportedMantissas = m_supportedMantissas[m_tickBase];
            // Walking down the list, the first entry either wraps to the last entry of the
            // previous power or, on a match, the mantissa drops to the entry below; a mantissa not
            // in the list reaches the wrap.
            if (increment < 0)
            {
                for (int i = supportedMantissas.Count() - 1; i >= 0; i--)
                {
                    int mantissa = supportedMantissas[i];
                    if (mantissa == supportedMantissas[0])
                    {
                        m_radix--;
                        m_mantissa = supportedMantissas[supportedMantissas.Count() - 1];
                        break;
                    }
                    if (m_mantissa == mantissa)
                    {
                        m_mantissa = supportedMantissas[i - 1];
                        break;
                    }
                }
            }
            else if (increment > 0)
            {
                // Walking up the list, the last entry wraps to the first entry of the next power;
                // a match moves the mantissa to the entry above it.
                for (int i = 0; i < supportedMantissas.Count(); i++)
                {
                    int mantissa = supportedMantissas[i];
                    if (mantissa == supportedMantissas[supportedMantissas.Count() - 1])
                    {
                        m_radix++;
                        m_mantissa = supportedMantissas[0];
                        break;
                    }
                    if (m_mantissa == mantissa)
                    {
                        m_mantissa = supportedMantissas[i + 1];
                        break;
                    }
                }
            }

            double new_bin_size = System.Math.Pow((int)m_tickBase, m_radix) * m_mantissa;
            double range = System.Math.Abs(m_maxVal - m_minVal);

            // Without a bin cap the lowest accepted size is base^-3, for example 0.001 in base 10;
            // with a cap it is range / m_maxBins, so a range of 100 with at most 50 bins rejects
            // any bin of 2 or less.
            double min_bin_size = System.Math.Pow((int)m_tickBase, -3.0);
            double max_bin_size = m_maxBins <= 0 ? min_bin_size : range / m_maxBins;

            // For example with a range of 100, growing to 60 is rejected because it is more than
            // half the range.
            if ((new_bin_size > m_binSize && new_bin_size > range / 2.0) ||
               (new_bin_size < m_binSize && new_bin_size <= max_bin_size) ||
               (new_bin_size < m_minIncrement))
            {
                m_mantissa = origMantissa;
                m_radix = origRadix;
                return;
            }
            // An accepted size becomes the bin size and the bounds are rounded to it.
            _roundBounds(new_bin_size, true);
        }

        public void setRangeHint(RangeHint hint,double minRangeExt, double maxRangeExt)
        {
            m_rangeHint = RangeHint.NoHint;
            // Extensions outside 0..2 are replaced by 0, so a bad value disables that side's
            // extension instead of being clamped.
            m_minRangeExt = (minRangeExt < 0.0 || minRangeExt > 2.0) ?
                                         0.0 : minRangeExt;
            m_maxRangeExt = (maxRangeExt < 0.0 || maxRangeExt > 2.0) ?
                                         0.0 : maxRangeExt;
        }

        /// <summary>
        /// Picks a major interval from the pixel hint and axis length, splits it into minor ticks
        /// that divide it evenly, and uses the minor interval as the bin. Example with base 10,
        /// mantissas {1, 2, 5, 10}, a range of 100 and a 500 pixel axis: 0.2 units per pixel, so a
        /// 48 pixel hint gives 9.6, which rounds down to a major interval of 5.
        /// </summary>
        protected void _chooseBinBounds(double axisLength, bool calcBinSize)
        {
            m_axisLength = axisLength;

            double range_min = m_minVal - (m_maxVal - m_minVal) * m_minRangeExt;
            double range_max = m_maxVal + (m_maxVal - m_minVal) * m_maxRangeExt;
            double range;
            // Bounds already computed from an earlier pass are used when they differ; otherwise
            // the data range widened by the range extensions.
            if (m_minRange == m_maxRange)
            {
                range = range_max - range_min;
            }
            else
            {
                range = m_maxRange - m_minRange;
            }

            // An empty range sets single-bin defaults and continues; the later bin-size check
            // stops processing if the bin size is not positive.
            if (range == 0.0)
            {
                m_radix = m_mantissa = 1;
                m_numBins = 1;
                m_minorTicks = m_majorTicks = 1.0;
                m_majorInterval = 0.0;
                m_minorInterval = 0.0;
                m_minorPerMajor = 1;
            }

            double min_pixels_per_major = 12.0; // 12 pixels per major tick
            if (m_majorIntervalHint <= 0)
            {
                m_majorIntervalHint = (int)(min_pixels_per_major * 4);
            }
            // The hint is limited to half the axis so that at least two major intervals fit, and
            // never below 1 pixel.
            if (m_majorIntervalHint > m_axisLength / 2.0)
            {
                m_majorIntervalHint = (long)System.Math.Max(m_axisLength / 2.0, 1.0);
            }

            // Data units per pixel; multiplying a pixel spacing by it gives the same spacing in
            // data units.
            double range2length = range / m_axisLength;
            double majorSizeTemp = m_majorIntervalHint * range2length;
            // When each bin gets a label and the bin size is kept, the major interval starts from
            // the bin size instead of the pixel hint.
            if (m_labelEachBin && !calcBinSize && m_binSize > 0.0)
            {
                majorSizeTemp = m_binSize;
            }
            if (calcBinSize && m_minIncrement > majorSizeTemp)
            {
                majorSizeTemp = m_minIncrement;
            }

            // Same truncation rule as the count-based path: exponents are rounded toward zero, and
            // one is subtracted for sizes below 1.
            int power = (int)(System.Math.Log10(majorSizeTemp) / System.Math.Log10((int)m_tickBase));
            if (majorSizeTemp < 1.0)
                power--;

            double base_power = System.Math.Pow((int)m_tickBase, power);
            double mantissa_candidate = majorSizeTemp / base_power;
        
            List<int> supportedMantissas = m_supportedMantissas[m_tickBase];
            // A candidate above the largest mantissa moves to the next power with the smallest
            // mantissa.
            if (mantissa_candidate > supportedMantissas[supportedMantissas.Count() - 1])
            {
                power++;
                base_power = System.Math.Pow((int)m_tickBase, power);
                mantissa_candidate = supportedMantissas[0];
            }

            bool found_major_candidate=false;

            // skip the 1st supported mantissa, since below that, we won't get a 
            // valid next_mantissa 
            for (int i = 1; i < supportedMantissas.Count(); i++)
            {
                int mantissa = supportedMantissas[i];
                int lastMantissa = supportedMantissas[i - 1];
                // With labels on each bin the candidate rounds up to the smallest entry at or
                // above it, for example 3.7 becomes 5; the last entry is only reached through the
                // fallback below.
                if (m_labelEachBin && lastMantissa >= mantissa_candidate)
                {
                    majorSizeTemp = lastMantissa * base_power;
                    found_major_candidate = true;
                    break;
                }
                else if (!m_labelEachBin && mantissa_candidate >= lastMantissa && mantissa_candidate < mantissa)
                {
                    majorSizeTemp = lastMantissa * base_power;
                    found_major_candidate = true;
                    break;
                }
            }

            // No entry matched, so the largest mantissa is used at this power.
            if (!found_major_candidate)
            {
                int mantissa = supportedMantissas[supportedMantissas.Count() - 1];
                majorSizeTemp = mantissa * base_power;
            }

            int minorPerMajor = 1;
            if (!m_labelEachBin)
            {
                // compute prefered number of pixels between minor ticks here
                double pixels_between_minor_ticks_temp = 0.0;
                // Despite its name, this threshold is in data units: the minimum minor spacing in
                // pixels times units per pixel, which is 0 while m_minorIntervalMin keeps its
                // default.
                if (m_minorIntervalMin >= 0)
                {
                    pixels_between_minor_ticks_temp = m_minorIntervalMin * range2length;
                }
                else
                {
                    pixels_between_minor_ticks_temp = min_pixels_per_major * range2length;
                }

                // Tries the most minor ticks first and keeps the first count whose spacing meets
                // the threshold and divides the major interval evenly. For a major interval of 5
                // and a threshold of 2.4: 10 gives 0.5 and 5 gives 1, both too small, 2 gives 2.5
                // which divides 5, so 2. If nothing passes, the count left is the entry at index
                // 1.
                for (int i = supportedMantissas.Count() - 1; i > 0; i--)
                {
                    minorPerMajor = supportedMantissas[i];
                    double minor_interval_candidate = majorSizeTemp / minorPerMajor;
                    if (minor_interval_candidate >= pixels_between_minor_ticks_temp)
                    {
                        double r = majorSizeTemp % minor_interval_candidate;
                        if (System.Math.Abs(r) < 0.0001 || System.Math.Abs(minor_interval_candidate - r) < 0.001)
                        {
                            break;
                        }
                    }
                }
            }

            // The bin is one minor interval; a bin below the minimum increment falls back to one
            // minor tick per major, making the bin the whole major interval.
            double actual_bin = majorSizeTemp / minorPerMajor;
            if (calcBinSize && m_minIncrement > actual_bin)
            {
                minorPerMajor = 1;
                actual_bin = majorSizeTemp;
            }

            // set m_radix, m_mantissa 
            m_radix = (int)(System.Math.Log10(actual_bin) / System.Math.Log10((int)m_tickBase));
            if (actual_bin < 1.0)
                m_radix--;

            base_power = System.Math.Pow((int)m_tickBase, m_radix);

            // The mantissa is truncated to an integer, so a bin of 2.5 gives radix 0 and mantissa
            // 2.
            m_mantissa = (int)(actual_bin / base_power);
            if (m_mantissa > supportedMantissas[supportedMantissas.Count() - 1])
            {
                m_radix++;
                base_power = System.Math.Pow((int)m_tickBase, m_radix);
                m_mantissa = supportedMantissas[0];
            }

            // A recomputed bin size is raised to the minimum increment when it falls below it.
            if (calcBinSize)
            {
                m_binSize = actual_bin;
                if (m_binSize > 0.0 && m_binSize < m_minIncrement)
                {
                    m_binSize = m_minIncrement;
                    actual_bin = m_minIncrement;
                }
            }

            if (m_binSize <= 0.0)
            {
                m_minRange = m_minVal;
                m_maxRange = m_maxVal;
                m_majorInterval = range;
                m_minorInterval = range;
                m_minorPerMajor = 1;
                return;
            }
            // The chosen major size is passed on so that _roundBounds accepts it at once instead
            // of searching for one.
            _roundBounds(actual_bin, majorSizeTemp, calcBinSize);
        }

        /// <summary>
        /// Sets the bounds, tick counts, intervals and bin count for a chosen major size. With a
        /// kept bin size the upper bound is only extended to a whole number of bins; with a
        /// recomputed bin size it becomes the lowest multiple of the major size from min that
        /// reaches max.
        /// </summary>
        protected void _applyMajorSize(double min, double max,
                                      double majorSize,
                                      double minorPerMajor,
                                      bool calcBinSize)
        {
            // Rounded number of major intervals, for example a span of 23 with a major size of 5
            // gives (int)(4.6 + 0.5) = 5.
            int n = (int)((max - min) / majorSize + .5);
            m_minRange = min;
            if (!calcBinSize)
            {
                m_maxRange = max;
                double origRange = m_maxRange - m_minRange;
                double r = origRange % m_binSize;
                // A span that is not a whole number of bins, within tolerance, is extended to the
                // next whole bin, for example a span of 23 with bins of 5 ends at 25.
                if (System.Math.Abs(r) > 0.0001 && System.Math.Abs(m_binSize - r) > 0.001)
                {
                    m_maxRange = m_minRange + (int)(origRange / m_binSize) * m_binSize +
                                                           m_binSize;
                }
            }
            else
            {
                // Rounding n can fall short, for example max 21 with a major size of 5 gives n = 4
                // and an upper bound of 20, so the loop adds one more major to reach 25.
                m_maxRange = m_minRange + majorSize * n;
                while (m_maxRange < max)
                {
                    n++;
                    m_maxRange += majorSize;
                }
            }
            double range = m_maxRange - m_minRange;
            // Tick counts are interval counts and can be fractional when the bin-size path sets
            // the upper bound.
            m_majorTicks = range / majorSize;
            m_minorTicks = m_majorTicks * minorPerMajor;
            m_minorPerMajor = (int)minorPerMajor;
            m_majorInterval = majorSize;
            m_minorInterval = majorSize / minorPerMajor;

            if (m_labelEachBin)
            {
                // Labels centered on bins need half a bin of padding at each end, applied only
                // when the minimum increment equals the bin size.
                if (m_doLabelBinCenter && m_minIncrement == m_binSize)
                {
                    m_maxRange += m_binSize / 2.0;
                    m_minRange -= m_binSize / 2.0;
                }
                range = m_maxRange - m_minRange;
                m_majorTicks = m_minorTicks = range / m_binSize;
                m_minorPerMajor = 1;
                m_majorInterval = m_minorInterval = m_binSize;
            }

            // A bin size that is effectively zero gives no bins instead of a huge count.
            if (System.Math.Abs(m_binSize) < 1e-09)
            {
                m_numBins = 0;
                return;
            }
            m_numBins = (int)(range / m_binSize + .5);
        }

        /// <summary>
        /// Rounds the bounds with no major size given, so the search picks one starting from the
        /// current radix and mantissa.
        /// </summary>
        protected void _roundBounds(double rounding, bool calcBinSize)
        {
            _roundBounds(rounding, 0.0, calcBinSize);
        }

        /// <summary>
        /// Searches for a major interval from the current radix and mantissa, moving to coarser
        /// ones until the tick count fits, then works out how many bins fit in each major interval
        /// and applies the result. A positive providedMajorSize is accepted as is without
        /// searching; calcBinSize makes rounding the new bin size.
        /// </summary>
        protected void _roundBounds(double rounding, double providedMajorSize, bool calcBinSize)
        {
            bool providedMajorSizeValid = (providedMajorSize > 0 ? true : false);

            if (calcBinSize)
            {
                m_binSize = rounding;
            }

            List<int> supportedMantissas = m_supportedMantissas[m_tickBase];
            double majorSizeTemp = providedMajorSize;
            bool done = false;
            int candidate_radix = m_radix;
            int candidate_mantissa = m_mantissa;

            int candidate_numTicks;

            double range_min = m_minVal - (m_maxVal - m_minVal) * m_minRangeExt;
            double range_max = m_maxVal + (m_maxVal - m_minVal) * m_maxRangeExt;

            // Without an axis length the tick limit is the largest mantissa. With one, it is the
            // number of hint-sized intervals across the range plus 2, for example a range of 100
            // on 500 pixels with a 48 pixel hint gives 100 / 9.6 = 10.4, rounded to 10, plus 2 =
            // 12.
            int maxAllowableTicks = supportedMantissas[supportedMantissas.Count() - 1];
            if (m_axisLength > 1.0)
            {
                double min_pixels_per_major = 12.0;
                // 12 pixels per major tick 
                if (m_majorIntervalHint <= 0)
                {
                    m_majorIntervalHint = (int)(min_pixels_per_major * 4);
                }
                if (m_majorIntervalHint > m_axisLength / 2.0)
                {
                    m_majorIntervalHint = (long)(m_axisLength / 2.0);
                }

                double range2length = (range_max - range_min) / m_axisLength;
                double majorSizeTemp2 = m_majorIntervalHint * range2length;
                if (majorSizeTemp2 != 0.0)
                {
                    maxAllowableTicks = (int)((range_max - range_min) / majorSizeTemp2 + .5) + 2;
                }
            }

            // Each retry moves the candidate to a later mantissa or a higher radix, so the major
            // interval grows and the tick count falls.
            while (!done)
            {
                // chop range to multiple of rounding 
                if (!providedMajorSizeValid)
                {
                    majorSizeTemp = System.Math.Pow((int)m_tickBase, candidate_radix) * candidate_mantissa;
                }

                // Integer truncation moves toward zero, which rounds negative minimums up, so one
                // more major interval is subtracted when the minimum is negative, for example -7
                // with a major of 5 gives -5, then -10.
                double minRange = (int)(range_min / majorSizeTemp) * majorSizeTemp;

                if (m_minVal < 0.0)
                    minRange -= majorSizeTemp;

                // The upper bound is the next multiple above the maximum, for example 23 with a
                // major of 5 gives 23 + 5 - 3 = 25; a maximum of 25 already on a multiple gives
                // 30.
                double maxRange = range_max + majorSizeTemp - range_max % majorSizeTemp;

                if (m_bRoundMaxValue)
                {
                    // Optional rounding of the upper bound down to four decimal places.
                    if (maxRange > .01 || minRange < 0.0)
                    {
                        maxRange *= 10000.0;
                        maxRange = System.Math.Floor(maxRange);
                        maxRange /= 10000.0;
                    }
                }

                // count intervals = tick intervals 
                candidate_numTicks = (int)((m_maxVal - m_minVal) / majorSizeTemp + .5);

                // The tick count uses the unextended data range, while the bounds above use the
                // extended one.
                if (providedMajorSizeValid || candidate_numTicks <= maxAllowableTicks)
                {
                    done = true;
                    if (candidate_numTicks < 2)
                    {
                        candidate_numTicks = 2;
                    }

                    // Minor ticks per major is major / bin rounded down to a supported entry, for
                    // example 5 / 2.5 = 2; a bin larger than the major gives 1 and a ratio past
                    // the last entry gives the largest entry.
                    double minorPerMajor = majorSizeTemp / rounding;
                    if (minorPerMajor < 1)
                    {
                        // revert to single tick interval 
                        minorPerMajor = 1.0;
                    }
                    else
                    {
                        bool done_inner = false;
                        for (int i = 1; i < supportedMantissas.Count(); i++)
                        {
                            int mantissa = supportedMantissas[i];
                            int lastMantissa = supportedMantissas[i - 1];

                            if (minorPerMajor >= lastMantissa &&
                                minorPerMajor < mantissa)
                            {
                                minorPerMajor = lastMantissa;
                                done_inner = true;
                                break;
                            }
                        }
                        if (!done_inner)
                        {
                            minorPerMajor = supportedMantissas[supportedMantissas.Count() - 1];
                        }
                    }
                    _applyMajorSize(minRange, maxRange, majorSizeTemp, minorPerMajor, calcBinSize);
                }
                else
                {
                    // try a new candidate 
                    int mantissa_preference = supportedMantissas.IndexOf(candidate_mantissa);
                    // A mantissa not in the list, or the last entry, wraps to the first entry of
                    // the next power.
                    int next_mantissa_preference = mantissa_preference + 1;
                    // bump up to next gear 
                    if (next_mantissa_preference == supportedMantissas.Count() ||
                        mantissa_preference == -1)
                    {
                        next_mantissa_preference = 0;
                        candidate_radix++;
                    }
                    double candidate_binSize = supportedMantissas[next_mantissa_preference] *
                        System.Math.Pow((int)m_tickBase, candidate_radix);
                    // Skips candidates that are not exact multiples of the rounding size, for
                    // example with rounding 2 a candidate of 5 leaves remainder 1 and moves on to
                    // 10; the search stops if it returns to the starting entry.
                    while (candidate_binSize % rounding != 0.0 &&
                            next_mantissa_preference != mantissa_preference)
                    {
                        next_mantissa_preference++;
                        if (next_mantissa_preference == supportedMantissas.Count())
                        {
                            next_mantissa_preference = 0;
                            candidate_radix++;
                        }
                        candidate_binSize = supportedMantissas[next_mantissa_preference] *
                                          System.Math.Pow((int)m_tickBase, candidate_radix);
                    }
                    candidate_mantissa = supportedMantissas[next_mantissa_preference];
                }
            }
        }

        public virtual int getMinorPerMajor()
        {
            return m_minorPerMajor;
        }

        public virtual double getMajorInterval()
        {
            return m_majorInterval;
        }

        public virtual double getMinorInterval()
        {
            return m_minorInterval;
        }

        public bool getLabelEachBin()
        {
            return m_labelEachBin;
        }

        public void setLabelEachBin(bool val)
        {
            m_labelEachBin = val;
        }

        public double getMinBinIncrement()
        {
            return m_minIncrement;
        }

        public void setMinBinIncrement(double val)
        {
            m_minIncrement = val;
        }

        public bool getDoLabelBinCenter()
        {
            return m_doLabelBinCenter;
        }

        public void setDoLabelBinCenter(bool val)
        {
            m_doLabelBinCenter = val;
        }

        public int getMaxBins()
        {
            return m_maxBins;
        }

        public void setMaxBins(int val)
        {
            m_maxBins = val;
        }

        public virtual double getMajorIntervalHint()
        {
            return m_majorIntervalHint;
        }

        /// <summary>
        /// The hint is in pixels; zero or less is replaced by the default the next time intervals
        /// are computed.
        /// </summary>
        public virtual void setMajorIntervalHint(long val)
        {
            m_majorIntervalHint = val;
        }

        public virtual double getMinorIntervalMin()
        {
            return m_minorIntervalMin;
        }

        /// <summary>
        /// The minimum is in pixels and is converted to data units when minor ticks are chosen.
        /// </summary>
        public virtual void setMinorIntervalMin(long val)
        {
            m_minorIntervalMin = val;
        }

        public virtual double getAxisLength()
        {
            return m_axisLength;
        }

        //////////////// 
        // ABSTRACT METHODS 
        public override void setTickBase(TickFormat.TICK_BASE val)
        {
            // Bins are only recomputed when the base actually changes, using the count-based path
            // with the current bin count.
            bool changed = (val != m_tickBase);
            m_tickBase = val;
            if (changed)
            {
                _chooseBinBounds(true);
            }
        }

        /// <summary>
        /// Maps ddkk to a tick base without reading any field: zero and above give BASE_10, -1 to
        /// -35 give BASE_32, -36 to -66 give BASE_64, and anything lower gives BASE_10.
        /// </summary>
        public TickFormat.TICK_BASE getTickBase(int ddkk)
        {
            if (ddkk < 0)
            {
                if (ddkk >= -35)
                    return TickFormat.TICK_BASE.BASE_32;
                else if (ddkk >= -66)
                    return TickFormat.TICK_BASE.BASE_64;
                else
                    return TickFormat.TICK_BASE.BASE_10;
            }
            else
            {
                return TickFormat.TICK_BASE.BASE_10;
            }
        }
        
        /// <summary>
        /// Same as the four-argument overload with neither bin alignment option.
        /// </summary>
        public bool setAxisLength(double visibleLength, double zoomedLength)
        {
            return setAxisLength(visibleLength, zoomedLength, false, false);
        }

        /// <summary>
        /// Re-derives the major and minor intervals for a new axis length, keeping a new major
        /// interval a whole multiple or divisor of the current one, and returns true when the major
        /// interval changed. Only zoomedLength is stored as the axis length. alignBinToMajor,
        /// checked first, or alignBinToMinor makes the bin size follow that interval.
        /// </summary>
        public bool setAxisLength(double visibleLength, double zoomedLength,
                                  bool alignBinToMajor, bool alignBinToMinor)
        {
            bool changedMajor = false;

            m_axisLength = zoomedLength;

            double range_min = m_minVal - (m_maxVal - m_minVal) * m_minRangeExt;
            double range_max = m_maxVal + (m_maxVal - m_minVal) * m_maxRangeExt;
            double range;
            if (m_minRange == m_maxRange)
            {
                range = range_max - range_min;
            }
            else
            {
                range = m_maxRange - m_minRange;
            }

            // Nothing changes until a range and a major interval exist, for example before bins
            // were first computed.
            if (range == 0.0 || m_majorInterval <= 0.0)
            {
                return changedMajor;
            }
            // With labels on each bin every interval equals the bin size; the return reports
            // whether the major interval differed from it.
            if (m_labelEachBin)
            {
                if (m_majorInterval != m_binSize ||
                    m_majorInterval != m_binSize)
                {
                    changedMajor = true;
                }
                m_majorInterval = m_minorInterval = m_binSize;
                m_minorPerMajor = 1;
                m_minorTicks = m_majorTicks = range / m_majorInterval;
                return changedMajor;
            }

            // start w/ current values of majorInterval & minorInterval, which 
            // vary smoothly for lin/log zoom 
            // determine last constant tick values 
            List<int> supportedMantissas = m_supportedMantissas[m_tickBase];
            int power = (int)(System.Math.Log10(m_majorInterval) / System.Math.Log10((int)m_tickBase));
            if (m_majorInterval < 1.0)
                power--;

            double base_power = System.Math.Pow((int)m_tickBase, power);
            double mantissa_candidate = m_majorInterval / base_power;

            // calculate possible new ticks 
            double min_pixels_per_major = 12.0;
            // 12 pixels per major tick 
            if (m_majorIntervalHint <= 0)
            {
                m_majorIntervalHint = (int)(min_pixels_per_major * 4);
            }
            if (m_majorIntervalHint > m_axisLength / 2.0)
            {
                m_majorIntervalHint = (long)(m_axisLength / 2.0);
            }

            // The target major size comes from the pixel hint, for example a range of 100 on a 500
            // pixel axis with a 48 pixel hint targets 9.6.
            double range2length = range / m_axisLength;
            double majorSizeTemp = m_majorIntervalHint * range2length;

            // chop off at power of 10
            power = (int)(System.Math.Log10(majorSizeTemp) / System.Math.Log10((int)m_tickBase));
            if (majorSizeTemp < 1.0)
                power--;

            base_power = System.Math.Pow((int)m_tickBase, power);
            mantissa_candidate = majorSizeTemp / base_power;

            bool found_candidate = false;
            // The major interval stays unchanged unless a candidate below passes the divisibility
            // check.
            double candidate_majorInterval = m_majorInterval;

            // see if we need to switch ticks to preferred 
            if (m_majorInterval > majorSizeTemp)
            {
                //  existing tick is too large (since label interval is too small)
                //start @ top of supportedMantissas, since the current one 
                // is guaranteed to be less than the current maIn
                for (int i = supportedMantissas.Count() - 1; i > 0; i--)
                {
                    int mantissa = supportedMantissas[i];
                    // Coarse ticks shrink to the largest entry at or below the target that divides
                    // the current major interval, for example a major of 20 with a target of 9.6
                    // skips 10, since 9.6 is below it, and takes 5 because 20 % 5 = 0. Index 0 is
                    // never tried.
                    if (mantissa_candidate >= mantissa)
                    {
                        candidate_majorInterval = mantissa * base_power;
                        if (candidate_majorInterval < m_majorInterval)
                        {
                            // try tweaking to prefered major tick interval 
                            if (!m_tempCorrectScatterplotOnly)
                            {
                                double r = m_majorInterval % candidate_majorInterval;
                                if (System.Math.Abs(r) < 0.0001 ||
                                    System.Math.Abs(candidate_majorInterval - r) < 0.001)
                                {
                                    found_candidate = true;
                                    break;
                                }
                            }
                            else
                            {
                                // In scatterplot mode the candidate must instead divide the whole
                                // range evenly.
                                double r = range % candidate_majorInterval;
                                if (System.Math.Abs(r) < 0.0001 ||
                                    System.Math.Abs(candidate_majorInterval - r) < 0.001)
                                {
                                    found_candidate = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                if (found_candidate && candidate_majorInterval != m_majorInterval)
                {
                    changedMajor = true;
                    m_majorInterval = candidate_majorInterval;
                    m_majorTicks = range / m_majorInterval;
                }
            }
            else if (m_majorInterval < majorSizeTemp)
            {
                // existing ticks are now too small (label interval has increased) 
                for (int i = supportedMantissas.Count() - 1; i > 0; i--)
                {
                    int mantissa = supportedMantissas[i];
                    if (mantissa_candidate >= mantissa)
                    {
                        candidate_majorInterval = mantissa * base_power;
                        // Fine ticks grow to an entry that the current major interval divides, for
                        // example a major of 1 with a target of 9.6 takes 5. A major of 2 finds
                        // nothing, since 5 % 2 = 1 and 2 is not larger, so it is kept.
                        if (candidate_majorInterval > m_majorInterval)
                        {
                            // try tweaking to prefered major tick interval 
                            if (!m_tempCorrectScatterplotOnly)
                            {
                                double r = candidate_majorInterval %
                                                 m_majorInterval;
                                if (System.Math.Abs(r) < 0.0001 ||
                                    System.Math.Abs(m_majorInterval - r) < 0.001)
                                {
                                    found_candidate = true;
                                    break;
                                }
                            }
                            else
                            {
                                double r = range % candidate_majorInterval;
                                if (System.Math.Abs(r) < 0.0001 ||
                                    System.Math.Abs(candidate_majorInterval - r) < 0.001)
                                {
                                    found_candidate = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                if (found_candidate && candidate_majorInterval != m_majorInterval)
                {
                    changedMajor = true;
                    m_majorInterval = candidate_majorInterval;
                    m_majorTicks = range / m_majorInterval;
                }
            }

            int minorPerMajor = 0;
            double pixels_between_minor_ticks = 0.0;
            // The threshold is in data units, as in the length-based bin computation; with the
            // default minimum of 0 every spacing passes.
            if (m_minorIntervalMin >= 0)
            {
                pixels_between_minor_ticks = m_minorIntervalMin * range2length;
            }
            else
            {
                pixels_between_minor_ticks = min_pixels_per_major * range2length;
            }

            // Same search as in the length-based bin computation: the most minor ticks whose
            // spacing meets the threshold and divides the major interval, falling back to the
            // entry at index 1.
            for (int i = supportedMantissas.Count() - 1; i > 0; i--)
            {
                minorPerMajor = supportedMantissas[i];
                double minor_interval_candidate = m_majorInterval / minorPerMajor;
                if (minor_interval_candidate >= pixels_between_minor_ticks)
                {
                    double r = m_majorInterval % minor_interval_candidate;
                    if (System.Math.Abs(r) < 0.0001 ||
                            System.Math.Abs(minor_interval_candidate - r) < 0.001)
                    {
                        break;
                    }
                }
            }
            // Minor ticks are scaled from the major tick count, which is only recomputed above
            // when the major interval changed.
            m_minorPerMajor = minorPerMajor;
            m_minorInterval = m_majorInterval / m_minorPerMajor;
            m_minorTicks = m_majorTicks * minorPerMajor;

            if (alignBinToMajor)
            {
                m_binSize = m_majorInterval;
            }
            else if (alignBinToMinor)
            {
                m_binSize = m_minorInterval;
            }

            // A bin size that is effectively zero gives no bins; otherwise the count is the
            // rounded number of bins across the range.
            if (System.Math.Abs(m_binSize) < 1e-05)
            {
                m_numBins = 0;
            }
            else
            {
                m_numBins = (int)(range / m_binSize + .5);
            }

            return changedMajor;
        }
        #endregion
    }
}
