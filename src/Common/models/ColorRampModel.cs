/*
 * Turns ramp definitions into color lookups. The factory picks either a numeric ramp, which blends
 * colors between sorted split points, or a categorical ramp, which maps exact string values to
 * colors. Both models fill Splits in loadSplits, sort them through the splits' CompareTo, and take
 * StartValue and EndValue from the ends. A registry stores ramps by id, and callers call Add
 * repeatedly and then DoneAdding to publish the batch of changed ids in one event.
 */
using Common.configuration;
using System.Windows.Media;
using System.Collections.Generic;
using System;
using Common.models;

namespace Common.models
{
    public static class ColorRampFactory
    {
        public static IColorRampModel createColorRamp(IRampDefinition ramp)
        {
            if (ramp.IsCategorical)
            {
                return new CategoricalColorRampModel(ramp);
            }
            else
            {
                return new ColorRampModel(ramp);
            }
        }
    }

    public class BaseSplit<T> : ISplit<T>, IComparable where T : IComparable
    {
        public BaseSplit(T location, Color centerCol, String name)
        {
            Location = location;
            CenterColor = centerCol;
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Orders splits by Location, so List.Sort puts them in ascending order. Any object that is
        /// not a BaseSplit of the same T makes this return 1, so that object sorts before this one.
        /// </summary>
        public virtual int CompareTo(object val)
        {
            var split = val as BaseSplit<T>;

            if (split == null)
            {
                return 1;
            }

            return Location.CompareTo(split.Location);
        }

        public T Location { get; private set; }

        public Color CenterColor { get; private set; }
    }

    public class Split : BaseSplit<double>
    {
        public Split(double location, Color upColor, Color downColor, Color centerColor, String name) : base(location, centerColor, name) 
        {
            UpColor = upColor;
            DownColor = downColor;
        }


        public Color UpColor { get; private set; }

        public Color DownColor { get; private set; }

    }

    public class RampCategory : BaseSplit<string>
    {
        public RampCategory(String location, Color centerColor, string name, int? priority) : base(location, centerColor, name)
        {
            this.priority = priority;
        }

        public int? priority
        {
            get;
            private set;
        }

        /// <summary>
        /// When both categories carry a priority, the lower number sorts first regardless of
        /// Location. If either lacks one, the Location strings are compared instead. For example,
        /// priorities 2 and 5 give -1, while priority 2 against null falls back to comparing the
        /// two Locations.
        /// </summary>
        public override int CompareTo(object val)
        {
            var cat = val as RampCategory;

            if (cat == null)
            {
                return 1;
            }

            if (this.priority != null && cat.priority != null)
            {
                if (this.priority == cat.priority)
                {
                    return 0;
                }
                else if (this.priority < cat.priority)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return this.Location.CompareTo(cat.Location);
            }
          
        }

    }

    public abstract class BaseColorRampModel<T> : ITypedColorRampModel<T>, IColorRampModel where T : IComparable
    {
        /// <summary>
        /// Construction runs in a fixed order: the subclass's loadSplits fills Splits, the list is
        /// sorted, and only then are StartValue and EndValue read from the ends. With no splits,
        /// both stay default(T), which is 0 or null.
        /// </summary>
        public BaseColorRampModel(IRampDefinition rampDefinition, bool cat)
        {
            IsCategorical = cat;
            StartValue = default(T);
            EndValue = default(T);
            RampId = rampDefinition.rampId;
            Splits = new List<ISplit<T>>();

            loadSplits(rampDefinition);

            Splits.Sort();

            if (Splits.Count > 0)
            {
                StartValue = Splits[0].Location;
                EndValue = Splits[Splits.Count - 1].Location;
            }
        }

        public string RampId { get; private set; }
        
        public bool IsCategorical { get; private set; }

        public List<ISplit<T>> Splits { get; private set; }
        
        public T StartValue { get; private set; }

        public T EndValue { get; private set; }

        protected abstract void loadSplits(IRampDefinition rampDefinition);

        public abstract bool HasPoint(T point, out Color color);

        public abstract Color GetPointColor(T point);
    }

    public class ColorRampModel : BaseColorRampModel<double>
    {
        public ColorRampModel(IRampDefinition rampDefinition) : base(rampDefinition, false)
        {
        }

        protected override void loadSplits(IRampDefinition ramp)
        {
            var fullRamp = ramp as RampDefinition<double>;

            if (fullRamp == null)
            {
                return;
            }

            // Elements that are not SplitDefinition are skipped. A missing colorAbove or
            // colorBelow falls back to colorOn, so a split defined with colorOn alone shows one
            // color on both sides.
            foreach (var iSplit in fullRamp.splits)
            {
                var split = iSplit as SplitDefinition;

                if (split != null)
                {
                    ISplit<double> rampSplit = new Split(split.location,
                                                         split.colorAbove ?? split.colorOn,
                                                         split.colorBelow ?? split.colorOn,
                                                         split.colorOn,
                                                         split.name);
                    Splits.Add(rampSplit);
                }
            }
        }

        public override bool HasPoint(double point, out Color color)
        {
            color = GetPointColor(point);
            return true;
        }

        /// <summary>
        /// Walks the sorted splits to find the last split below the point and the first split above
        /// it. For example, splits at 0 and 10 with point 4 give prevSplit 0, nextSplit 10 and
        /// ratio 0.4.
        /// </summary>
        public override Color GetPointColor(double point)
        {
            Split prevSplit = null;
            Split nextSplit = null;

            foreach (Split split in Splits)
            {
                if (split.Location.CompareTo(point) == 0)
                {
                    // exact match
                    return split.CenterColor;
                }

                if (prevSplit == null)
                {
                    if (0 <= point.CompareTo(split.Location))
                    {
                        prevSplit = split;
                        continue;
                    }
                    
                    nextSplit = split;
                    break;
                }

                if (0 <= point.CompareTo(split.Location))
                {
                    prevSplit = split;
                    continue;
                }

                nextSplit = split;
                break;
            }

            if (prevSplit == null && nextSplit == null)
            {
                return Color.FromArgb(255, 90, 90, 90);
            }

            // A point below the first split takes that split's DownColor, and a point above the
            // last split takes its UpColor, with no blending.
            if (prevSplit == null)
            {
                return nextSplit.DownColor;
            }

            if (nextSplit == null)
            {
                return prevSplit.UpColor;
            }

            // An equal location has already returned, so prevSplit.Location is less than the point
            // and the point is less than nextSplit.Location. The divisor is therefore positive and
            // the ratio lies between 0 and 1.
            var ratio = (point - prevSplit.Location) / (nextSplit.Location - prevSplit.Location);

            var retColor = new Color();

            // Each channel blends from the lower split's UpColor to the upper split's DownColor,
            // and the byte cast truncates. For example, alpha going from 0 to 255 at ratio 0.5
            // gives 127.
            retColor.A = (byte)((nextSplit.DownColor.A - prevSplit.UpColor.A) * ratio + prevSplit.UpColor.A);
            retColor.B = (byte)((nextSplit.DownColor.B - prevSplit.UpColor.B) * ratio + prevSplit.UpColor.B);
            retColor.G = (byte)((nextSplit.DownColor.G - prevSplit.UpColor.G) * ratio + prevSplit.UpColor.G);
            retColor.R = (byte)((nextSplit.DownColor.R - prevSplit.UpColor.R) * ratio + prevSplit.UpColor.R);

            return retColor;
        }
    }

    public class CategoricalColorRampModel : BaseColorRampModel<string>
    {
        public CategoricalColorRampModel(IRampDefinition rampDefinition) : base(rampDefinition, true)
        {
        }

        protected override void loadSplits(IRampDefinition ramp)
        {
            var fullRamp = ramp as RampDefinition<string>;

            if (fullRamp == null)
            {
                return;
            }

            // Every definition entry becomes a category using its location, colorOn and name. Only
            // CatDefinition entries supply a priority; other entries get null and sort by
            // Location.
            foreach (var iSplit in fullRamp.splits)
            {
                var split = iSplit as CatDefinition;
                
                ISplit<string> rampSplit = new RampCategory(iSplit.location, iSplit.colorOn, iSplit.name, split != null ? split.priority : null);

                Splits.Add(rampSplit);
            }
           
        }

        /// <summary>
        /// Matching is exact, case-sensitive string equality. An unknown value yields Transparent
        /// and false.
        /// </summary>
        public override bool HasPoint(string point, out Color val)
        {
            foreach (var split in Splits)
            {
                if (split.Location == point)
                {
                    val = split.CenterColor;
                    return true;
                }
            }

            val = Colors.Transparent;

            return false;
        }

        /// <summary>
        /// The found flag is ignored, so an unknown value simply renders Transparent.
        /// </summary>
        public override Color GetPointColor(string point)
        {
            Color val;

            HasPoint(point, out val);

            return val;
        }

        /// <summary>
        /// Returns the category's own priority, or its index in the sorted Splits when it has none;
        /// for example, the third entry without a priority returns 2. An unknown value returns
        /// null.
        /// </summary>
        public int? GetPointPriority(string point)
        {
            var i = 0;

            foreach (var split in Splits)
            {
                if (split.Location == point)
                {
                    var rampCat = split as RampCategory;
                    return rampCat != null ? (rampCat.priority ?? i) : i;
                }
                ++i;
            }
            // catch all so its last because all the others will have priority
            return null;
        }
    }

    public class ColorRampModelsChangedEventArgs : EventArgs
    {
        private HashSet<string> changedModels;

        public ColorRampModelsChangedEventArgs(string changedModel)
        {
            changedModels = new HashSet<string>();
            changedModels.Add(changedModel);
        }

        public ColorRampModelsChangedEventArgs(HashSet<string> changedModelsIn)
        {
            changedModels = changedModelsIn;
        }

        public HashSet<String> ChangedModels {
            get { return changedModels; }
        }
    }

    public class ColorRampModels
    {
        public event EventHandler<ColorRampModelsChangedEventArgs> Changed;

        public ColorRampModels()
        {
            ColorRamps = new Dictionary<string, IColorRampModel>();
        }

        public Dictionary<String, IColorRampModel> ColorRamps { get; private set; }

        /// <summary>
        /// Holds the ids added since the last DoneAdding; null means no batch is pending.
        /// </summary>
        private HashSet<string> changedRamps;

        /// <summary>
        /// Replaces any model already stored under the id and records the id, so adding the same id
        /// twice reports it only once.
        /// </summary>
        public void Add(string id, IColorRampModel model)
        {
            ColorRamps[id] = model;
            if (changedRamps == null)
            {
                changedRamps = new HashSet<string>();
            }
            changedRamps.Add(id);
        }

        /// <summary>
        /// Raises Changed once with every id added since the previous call, handing over the set
        /// itself, and then starts a fresh batch. Nothing is raised when nothing was added or no
        /// one listens, and when no one listens the pending ids are dropped.
        /// </summary>
        public void DoneAdding()
        {
            if (changedRamps != null && Changed != null)
            {
                ColorRampModelsChangedEventArgs eventArgs = new ColorRampModelsChangedEventArgs(changedRamps);
                Changed(this, eventArgs);
            }
            changedRamps = null;
        }

        /// <summary>
        /// Removes all ramps without raising Changed and without touching ids still pending for
        /// DoneAdding.
        /// </summary>
        public void Clear()
        {
            ColorRamps.Clear();
        }
    }
}
