/*
 * Keeps a set of covered ranges on a circular span from _min to _max, stored as two parallel lists
 * of starts and ends that stay sorted and non-overlapping. addInterval folds input back into the
 * span, splits a range that crosses the end into two pieces, and merges overlapping or touching
 * ranges. The query methods then test whether a value is covered, or find the nearest covered edge
 * on either side of it. reset clears all ranges and sets a new span.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace NodeLinkChart.Layout
{
    public class LayoutIntervals
    {
        private bool wraps = false;
        private double _min = 0;
        private double _max = 1;
        /// <summary>
        /// mins[i] and maxs[i] together form one range; both lists keep the same length and
        /// ascending order.
        /// </summary>
        private List<double> mins = new List<double>();
        private List<double> maxs = new List<double>();
        /// <summary>
        /// Scratch list reused by addInterval to collect the indices of ranges merged into the new
        /// one.
        /// </summary>
        private List<int> toReplace = new List<int>();

        public LayoutIntervals()
        {
        }

        public LayoutIntervals(double min, double max)
        {
            _min = min;
            _max = max;
        }


        public void reset(double min, double max)
        {
            _min = min;
            _max = max;
            mins.Clear();
            maxs.Clear();
        }

        /// <summary>
        /// Example on a 0..360 span: addInterval(350, 370) folds 370 to 10, finds start &gt; end,
        /// and adds [350,360] and [0,10] separately.
        /// </summary>
        public void addInterval(double min, double max)
        {
            if (min < _min)
            {
                min = _max - (_min - min);
            }
            if (min > _max)
            {
                min = min - _max + _min;
            }
            if (max < _min)
            {
                max = _max - (_min - max);
            }
            if (max > _max)
            {
                max = max - _max + _min;
            }
            if (min > max)
            {
                wraps = true;
                addInterval(min, _max);
                addInterval(_min, max);
                return;
            }
            else if (min < _min && max > _max)
            {
                wraps = true;
                addInterval(_min, _max);
                return;
            }
            else if (min < _min)
            {
                wraps = true;
                addInterval(_min, max);
                addInterval(_max - (_min - min), _max);
                return;
            }
            else if (max > _max)
            {
                wraps = true;
                addInterval(min, _max);
                addInterval(_min, _min + (max - _max));
                return;
            }

            toReplace.Clear();
            double newMax = max;
            double newMin = min;

            int i;
            // Scans from the highest range down. A range ending before min stops the scan, since
            // all earlier ones lie further left. A range starting at or before min supplies the
            // new start and stops the scan. A range starting before max overlaps and is merged. A
            // range starting at or after max is passed over.
            for (i = maxs.Count - 1; i >= 0; i--)
            {
                if (maxs[i] < min)
                {
                    //empty space
                    break;
                }
                else if (mins[i] <= min)
                {
                    newMin = mins[i];
                    newMax = Math.Max(maxs[i], newMax);
                    toReplace.Add(i);
                    break;
                }
                else if (mins[i] < max)
                {
                    newMax = Math.Max(maxs[i], newMax);
                    toReplace.Add(i);
                }
            }
            if (toReplace.Count == 0)
            {
                // With no overlap, i is the last range ending before min, or -1, so inserting at
                // i+1 keeps the order: [0,10],[20,30] plus [12,15] gives [0,10],[12,15],[20,30].
                mins.Insert(i + 1, newMin);
                maxs.Insert(i + 1, newMax);
            }
            else
            {
                // toReplace holds indices in descending order, so removing all but the last from
                // the top down leaves the lowest index valid; that slot then receives the merged
                // bounds.
                for (int j = 0; j < toReplace.Count - 1; j++)
                {
                    mins.RemoveAt(toReplace[j]);
                    maxs.RemoveAt(toReplace[j]);
                }
                mins[toReplace[toReplace.Count - 1]] = newMin;
                maxs[toReplace[toReplace.Count - 1]] = newMax;
            }
            // Coverage that touches both ends of the span is also marked as wrapping.
            if (!wraps && mins.Count > 0 && mins[0] == _min && maxs[maxs.Count - 1] == _max)
            {
                wraps = true;
            }
        }

        public bool inInterval(double test, bool exclusive)
        {
            double min = 0;
            double max = 0;
            return inInterval(test, exclusive, ref min, ref max);
        }

        /// <summary>
        /// Folds test into the span and looks for a covering range, using strict bounds when
        /// exclusive is true; on success min and max receive that range's bounds, otherwise they
        /// are left unchanged.
        /// </summary>
        public bool inInterval(double test, bool exclusive, ref double min, ref double max) {
            if (test < _min)
            {
                test = _max - (_min - test);
            }
            if (test > _max)
            {
                test = test - _max + _min;
            }
            if (exclusive)
            {
                for (int i = maxs.Count - 1; i >= 0; i--)
                {
                    if (maxs[i] > test && mins[i] < test)
                    {
                        min = mins[i];
                        max = maxs[i];
                        return true;
                    }

                }
            }
            else
            {
                for (int i = maxs.Count - 1; i >= 0; i--)
                {
                    if (maxs[i] >= test && mins[i] <= test)
                    {
                        min = mins[i];
                        max = maxs[i];
                        return true;
                    }
                }
            }
            return false;

        }

        /// <summary>
        /// Returns the start of the first range that ends at or after test, or _max when none does;
        /// on a 0..360 span with [0,10],[20,30], test 15 gives 20, test 5 gives 0 and test 35 gives
        /// 360.
        /// </summary>
        public double smallestBiggerThan(double test)
        {
            if (test < _min)
            {
                return smallestBiggerThan(_max - (_min - test));
            }
            if (test > _max)
            {
                return smallestBiggerThan(_min + (test - _max));
            }
            double min = _max;
            for (int i = maxs.Count - 1; i >= 0; i--)
            {
                if (test > maxs[i])
                    break;
                min = mins[i];
            }
            return min;
        }

        /// <summary>
        /// Mirror of smallestBiggerThan: returns the end of the last range that starts at or before
        /// test, or _min when none does; with [0,10],[20,30], test 15 gives 10 and test 25 gives
        /// 30.
        /// </summary>
        public double biggestSmallerThan(double test)
        {
            if (test < _min)
            {
                return biggestSmallerThan(_max - (_min - test));
            }
            if (test > _max)
            {
                return biggestSmallerThan(_min + (test - _max));
            }
            double max = _min;
            for (int i = 0; i < mins.Count; i++)
            {
                if (test < mins[i])
                    break;
                max = maxs[i];
            }
            return max;
        }

        public override string ToString()
        {
            // The capacity is only an estimate of about ten characters per range.
            StringBuilder result = new StringBuilder("Intervals: ".Length + (mins.Count * 10));

            result.Append("Intervals: ");
            for (int i = 0; i < mins.Count; i++)
            {
                if (i > 0)
                {
                    result.Append(", ");
                }
                result.Append("[").Append(mins[i]).Append(",").Append(maxs[i]).Append("]");
            }
            return result.ToString();
        }

        public bool isEmpty()
        {
            return (mins.Count == 0);
        }

    }



}
