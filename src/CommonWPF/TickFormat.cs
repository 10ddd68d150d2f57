/*
 * Keeps an axis range and its major and minor tick counts, and hands value-to-scale conversion to
 * a pluggable TickFunction, which is linear by default. HistogramTickFormat adds bins on top of
 * this. SetMinMax picks the default row of a fixed format table, and IncrementBinFormat steps
 * through that table. Bins are either evenly spaced in scaled space or start at per-bin fractions
 * stored through SetBinOffsetPercent. WhichBin and the bin-bound getters go through GetScaledValue
 * and GetValue. Until SetMinMax runs, a histogram has zero bins and WhichBin returns -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonWPF
{
    public class TickFormat
    {
        /// <summary>
        /// Pairs a tick position with a major or minor flag. The fields are private and have no
        /// accessors, so they can only be set through the constructor.
        /// </summary>
        public struct TTickDef
        {
            private double m_tickValue;
            private bool m_isMajor;

            public TTickDef(double val, bool isMajor)
            {
                m_tickValue = val;
                m_isMajor = isMajor;
            }
        }

        public enum TICK_BASE
        {
            BASE_10 = 10,
            BASE_32 = 32,
            BASE_64 = 64,
            BASE_128 = 128,
            BASE_256 = 256
        }

        public TickFormat()
        {
            // Maps each tick base to the mantissas it allows: base 10 gets 1, 2 and 5.
            m_supportedMantissas = new Dictionary<TICK_BASE, List<int>>();
            m_markerValues = new List<TTickDef>();

            m_minRange = 0;
            m_maxRange = 0;
            m_maxVal = 0;
            m_minVal = 0;
            m_majorTicks = 5;
            m_minorTicks = 10;
            List<int> v = new List<int>();
            v.Add(1);
            v.Add(2);
            v.Add(5);
            m_supportedMantissas.Add(TICK_BASE.BASE_10, v);
            // For i = 5..8, pow is 16, 32, 64 and 128, the key is pow*2 (32 to 256), and the list
            // is the powers of two up to pow; for example, BASE_32 gets 1, 2, 4, 8 and 16.
            for (int i = 5; i <= 8; i++)
            {
                v = new List<int>();
                int pow = (int)System.Math.Pow(2, i - 1);
                for (int j = 1; j <= pow; j *= 2)
                {
                    v.Add(j);
                }
                m_supportedMantissas.Add((TICK_BASE)(pow * 2), v);
            }

            m_tickBase = TICK_BASE.BASE_10;
            m_pTickFunction = new TickLinearFunction();
            m_markerValues.Clear();
        }

        public virtual void SetMinMax(double min, double max)
        {
            // Passes true, which the base overload does not read.
            SetMinMax(min, max, true);
        }

        /// <summary>
        /// Sets the display range and the value bounds to the same pair and resets the tick counts
        /// to 5 major and 10 minor.
        /// </summary>
        public virtual void SetMinMax(double min, double max, bool resetNumBins)
        {
            m_minRange = m_minVal = min;
            m_maxRange = m_maxVal = max;
            m_majorTicks = 5;
            m_minorTicks = 10;
        }

        public double GetMajorTicks() { return m_majorTicks; }
        public double GetMinorTicks() { return m_minorTicks; }

        public double GetMinRange() { return m_minRange; }
        public double GetMaxRange() { return m_maxRange; }
        /// <summary>
        /// This is negative if max was set below min.
        /// </summary>
        public double GetRange() { return m_maxRange - m_minRange; }

        public double GetMinVal() { return m_minVal; }
        public double GetMaxVal() { return m_maxVal; }


        public TICK_BASE getTickBase() { return m_tickBase; }
        public virtual void setTickBase(TICK_BASE val) { m_tickBase = val; }


        public Dictionary<TICK_BASE, List<int>> getSupportedMantissas()
        {
            return m_supportedMantissas;
        }

        public virtual double GetScaledValue(double value)
        {
            // The conversion is relative to the current min and max range, so SetMinMax changes
            // the result for the same input.
            double scaledValue = m_pTickFunction.getScaledValue(value, m_minRange, m_maxRange);
            return scaledValue;
        }

        public virtual double GetValue(double scaledValue)
        {
            double val = m_pTickFunction.getValue(scaledValue, m_minRange, m_maxRange);
            return val;
        }

        public virtual void SetTickFunction(TickFunction pTickFunction)
        {
            m_pTickFunction = pTickFunction;
        }

        public virtual TickFunction GetTickFunction()
        {
            return m_pTickFunction;
        }

        public virtual bool isMarkerListSupplied()
        {
            // The base class never supplies markers; subclasses that do can override this.
            return false;
        }

        public virtual List<TTickDef> GetMarkerList()
        {
            return m_markerValues;
        }

        protected double m_minRange;
        protected double m_maxRange;

        protected double m_maxVal;
        protected double m_minVal;

        protected double m_majorTicks;
        protected double m_minorTicks;

        protected Dictionary<TICK_BASE, List<int>> m_supportedMantissas;
        protected TICK_BASE m_tickBase;

        protected TickFunction m_pTickFunction;

        protected List<TTickDef> m_markerValues;


    }

    public class HistogramTickFormat : TickFormat
    {
        /// <summary>
        /// A bin size of -1 and zero bins mark the state before SetMinMax; with zero bins WhichBin
        /// returns -1.
        /// </summary>
        public HistogramTickFormat()
        {
            m_binSize = -1.0;
            m_numBins = 0;
            m_binOffsets = new List<double>();
        }

        public int getTickFormatIndex()
        {
            return m_tickFormatIndex;
        }

        public int WhichBin(double val)
        {
            if (m_numBins == 0 || val < m_minRange)
            {
                return -1;
            }
            // This is the value at scaled position 1.0, the top of the last bin; anything above it
            // falls outside every bin.
            double endValue = GetBinUpperValue(m_numBins - 1);
            if (val > endValue)
            {
                return -1;
            }
            else if (m_numBins == 1)
            {
                return 0;
            }
            else if (val >= m_maxRange)
            {
                // Values at or above the range maximum that are still within the last bin's top go
                // to the last bin.
                return m_numBins - 1;
            }

            double scaledValue = GetScaledValue(val);
            int pos = -1;
            if (m_binOffsets.Count() == 0)
            {
                // For even bins, the index is floor(numBins * scaled), nudged up when within 1e-7
                // of the next integer; for example, with 10 bins and scaled 0.29999999, result1 is
                // 2.9999999, pos is 2, and the nudged value is 3, so pos becomes 3.
                double result1 = ((double)m_numBins) * scaledValue;
                pos = (int)result1;
                if ((int)(result1 + 1e-07) > pos)
                {//"snap" smalle errors to the next bin.
                    ++pos;
                }
            }
            else if (m_numBins == m_binOffsets.Count())
            {
                pos = m_numBins - 1;
                // i and pos start at the last bin and fall together; the first offset at or below
                // the scaled value gives the bin, and if none is found the loop stops at bin 0. If
                // the offset count matches neither zero nor numBins, pos stays -1.
                for (int i = m_binOffsets.Count() - 1; i > 0 && pos > 0; --pos, --i)
                {//"walk backwards" until we find our lower limit that's below the scaled value
                    double prevUpper = m_binOffsets[i];
                    if (prevUpper <= scaledValue)
                    {
                        break;//this is our starting position.
                    }
                }
            }
            return pos;
        }

        public override void SetMinMax(double min, double max, bool resetNumBins)
        {
            // This resets to the default table row (10 bins, 5 major, 10 minor ticks) and drops
            // any custom offsets; resetNumBins is not read. For a range of 0..100, the bin size is
            // 10.
            m_tickFormatIndex = DEFAULT_TICK_FORMAT_INDEX;
            m_minRange = m_minVal = min;
            m_maxRange = m_maxVal = max;
            m_majorTicks = ALLOWABLE_TICK_FORMATS[m_tickFormatIndex].majorTicks;
            m_minorTicks = ALLOWABLE_TICK_FORMATS[m_tickFormatIndex].minorTicks;
            m_numBins = ALLOWABLE_TICK_FORMATS[m_tickFormatIndex].binCount;
            m_binOffsets.Clear();
            m_binSize = ((m_maxRange - m_minRange) / (double)(m_numBins));
        }

        public void SetMinMaxEx(double min, double max, bool resetNumBins)
        {
            // This calls the virtual SetMinMax, so an override in a further subclass still runs.
            this.SetMinMax(min, max, resetNumBins);
        }

        public virtual void IncrementBinFormat(int increment)
        {
            // The index is clamped to the table bounds, so from row 14 an increment of 3 ends at
            // row 15 (100 bins). The range is kept, but custom offsets are cleared.
            m_tickFormatIndex += increment;
            if (m_tickFormatIndex < 0)
            {
                m_tickFormatIndex = 0;
            }
            if (m_tickFormatIndex > HistogramTickFormat.NUM_ALLOWABLE_TICK_FORMATS - 1)
            {
                m_tickFormatIndex = HistogramTickFormat.NUM_ALLOWABLE_TICK_FORMATS - 1;
            }
            m_majorTicks = ALLOWABLE_TICK_FORMATS[m_tickFormatIndex].majorTicks;
            m_minorTicks = ALLOWABLE_TICK_FORMATS[m_tickFormatIndex].minorTicks;
            m_numBins = ALLOWABLE_TICK_FORMATS[m_tickFormatIndex].binCount;
            m_binOffsets.Clear();
            m_binSize = ((m_maxRange - m_minRange) / (double)(m_numBins));

        }

        public double GetBinUpperValue(int bin)
        {
            // The top of a bin is the fraction (bin+1)/numBins mapped back through the tick
            // function, so with 10 bins on a linear 0..100 range, bin 2 ends at 30. Custom offsets
            // are not consulted.
            double val = GetValue((double)(bin + 1) / m_numBins);
            return val;
        }


        public double GetBinLowerValue(int bin)
        {
            double val = GetValue((double)(bin) / m_numBins);
            return val;
        }

        public double GetBinThicknessPercent(int bin)
        {
            // Even spacing gives each bin 1/numBins of the range.
            if (m_binOffsets.Count == 0)
            {
                return 1.0 / (double)m_numBins;
            }
            double binThickness = -1;
            double binOffsetStart = GetBinOffsetPercent(bin);
            if (binOffsetStart >= 0)
            {
                if (bin == m_numBins - 1)
                {
                    // The last bin runs to 1.0; for example, a start of 0.6 gives a thickness of
                    // 0.4. An invalid bin leaves -1.
                    binThickness = 1.0 - binOffsetStart;
                }
                else
                {
                    binThickness = m_binOffsets[bin + 1] - binOffsetStart;
                }

            }
            return binThickness;
        }

        public bool SetBinOffsetPercent(int bin, double offset)
        {
            if (bin < 0 || bin >= this.m_numBins)
            {
                return false;
            }
            // The first edit fills the list with even starts i/numBins, so 4 bins give 0, 0.25,
            // 0.5 and 0.75.
            if (m_binOffsets.Count() != m_numBins)
            {
                m_binOffsets.Clear();
                for (int i = 0; i < this.m_numBins; i++)
                {
                    m_binOffsets.Add((double)i / this.m_numBins);
                }
            }
            double x = m_binOffsets[bin];
            if (x == offset)
            {
                return true;
            }
            if (bin == 0)
            {
                // The first bin is clamped only to at least 0 and the last bin only to at most
                // 1.0; neither is compared with its neighbour.
                m_binOffsets[bin] = Math.Max(offset, 0.0);
                return true;
            }
            else if (bin == m_binOffsets.Count() - 1)
            {
                m_binOffsets[bin] = Math.Min(offset, 1.0);
                return true;
            }
            // Interior bins are held between their neighbours' starts; for example, with 4 bins,
            // moving bin 2 from 0.5 to 0.1 stores max(0.1, 0.25) = 0.25.
            if (offset < x)
            {
                double prevmax = m_binOffsets[bin - 1];
                m_binOffsets[bin] = Math.Max(offset, prevmax);
            }
            else if (offset > x)
            {
                double nextMin = m_binOffsets[bin + 1];
                m_binOffsets[bin] = Math.Min(offset, nextMin);
            }
            return true;
        }

        //0 -1 percent
        public double GetBinOffsetPercent(int bin)
        {
            // Bins outside 0..numBins-1 return -1. With no custom offsets the start is
            // bin/numBins, so bin 3 of 10 starts at 0.3.
            if (bin < 0 || bin >= this.m_numBins)
            {
                return -1.0;
            }
            if (m_binOffsets.Count == 0)
            {//empty .  equally spaced bins.
                return bin * (1.0 / this.m_numBins);
            }
            else if (bin < m_binOffsets.Count)
            {
                return m_binOffsets[bin];
            }
            return -1;
        }

        /// <summary>
        /// This is the width of one even bin in value units, recomputed whenever the bin count or
        /// range changes.
        /// </summary>
        protected double m_binSize;
        /// <summary>
        /// This is either empty, meaning even spacing, or holds one start fraction per bin, where
        /// entry 0 is bin 0's start.
        /// </summary>
        protected List<double> m_binOffsets;
        protected int m_numBins;

        /// <summary>
        /// Each row of the format table sets the bin count and the tick counts used with it.
        /// </summary>
        public struct AllowableTickFormat
        {
            public int binCount;
            public int majorTicks;
            public int minorTicks;

            public AllowableTickFormat(int bin, int major, int minor)
            {
                binCount = bin;
                majorTicks = major;
                minorTicks = minor;
            }
        }

        /// <summary>
        /// The 16 rows are in increasing bin count; from 40 bins upward, the minor tick count is
        /// half the bin count.
        /// </summary>
        public static AllowableTickFormat[] ALLOWABLE_TICK_FORMATS = { new AllowableTickFormat(3, 3, 3), new AllowableTickFormat(4, 4, 4), new AllowableTickFormat(5, 5, 5), new AllowableTickFormat(6, 6, 6), new AllowableTickFormat(8, 4, 8), new AllowableTickFormat(10, 5, 10), new AllowableTickFormat(12, 6, 12), new AllowableTickFormat(15, 3, 15), new AllowableTickFormat(20, 4, 20), new AllowableTickFormat(25, 5, 25), new AllowableTickFormat(30, 6, 30), new AllowableTickFormat(40, 4, 20), new AllowableTickFormat(50, 5, 25), new AllowableTickFormat(60, 6, 30), new AllowableTickFormat(80, 4, 20), new AllowableTickFormat(100, 5, 25) };
        /// <summary>
        /// This must equal the table length, because IncrementBinFormat clamps with it.
        /// </summary>
        private static int NUM_ALLOWABLE_TICK_FORMATS = 16;
        private static int DEFAULT_TICK_FORMAT_INDEX = 5;//bins count 10
        /// <summary>
        /// This is the row in ALLOWABLE_TICK_FORMATS currently applied; it is 0 until SetMinMax
        /// sets the default.
        /// </summary>
        protected int m_tickFormatIndex;
    }
}
