/*
 * Axis controls for the cluster chart. BaseAxisVisual holds the axis settings and a Canvas.
 * Setting AxisArea, the tick lists or the data range through setDataRange, or calling arrange,
 * clears the canvas and redraws through buildAxis, which dispatches on Type to buildCategorical or
 * buildContiguous. It also maps values to normalized 0–1 positions: categorical values go to
 * bucket centres, and linear values go through a RoundedTickFormat. XAxisVisual draws the
 * categorical case as a line plus rotated labels and records each label's centre as a major tick;
 * its contiguous build draws nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using NodeLinkChart.Model.ClusterChart;
using System.Windows;
using System.Windows.Media;
using CommonWPF;
using NodeLinkChart.Visual;

namespace NodeLinkChart.Visual
{
    public class BaseAxisVisual : UserControl
    {
        private Canvas _canvas;
        private List<System.Windows.Shapes.Line> _majorticks;
        private List<System.Windows.Shapes.Line> _minorticks;
        protected double _desiredfontsize;

        public double DesiredFontSize
        {
            get { return _desiredfontsize; }
            set { _desiredfontsize = value; }
        }

        protected Canvas DrawContainer
        {
            get
            {
                return _canvas;
            }
        }


        /// <summary>
        /// Assigning either line list triggers a full rebuild. These lists are separate from the
        /// _majortickspositions and _minortickspositions lists that getTicks returns.
        /// </summary>
        protected List<System.Windows.Shapes.Line> MajorTicks
        {
            get
            {
                return _majorticks;
            }
            set
            {
                _majorticks = value;
                buildAxis();
            }
        }
        protected List<System.Windows.Shapes.Line> MinorTicks
        {
            get
            {
                return _minorticks;
            }
            set
            {
                _minorticks = value;
                buildAxis();
            }
        }

        #region Getters and Setters
        public AxisDefinition Definition { get; set; }
        public AxisType Type { get; set; }

        Rect _axisarea;

        /// <summary>
        /// Setting the area rebuilds the axis but does not resize the canvas; only arrange copies
        /// AxisArea's width and height onto DrawContainer.
        /// </summary>
        public Rect AxisArea
        {
            get { return _axisarea; }
            set
            {
                _axisarea = value;
                buildAxis();
            }
        }

        System.Windows.Media.Brush _axislinestroke;
        /// <summary>
        /// Stroke, colour and thickness setters do not rebuild, so changes appear only at the next
        /// buildAxis.
        /// </summary>
        public Brush AxisLineStroke
        {
            get { return _axislinestroke; }
            set { _axislinestroke = value; }
        }
        Color _textcolor;
        public Color TextColor
        {
            get { return _textcolor; }
            set { _textcolor = value; }
        }
        Brush _majorticklinestroke;
        public Brush MajorTickLineStroke
        {
            get { return _majorticklinestroke; }
            set { _majorticklinestroke = value; }
        }
        Brush _minorticklinestroke;
        public Brush MinorTickLineStroke
        {
            get { return _minorticklinestroke; }
            set { _minorticklinestroke = value; }
        }

        double _axislinethickness;
        public double AxisLineThickness
        {
            get { return _axislinethickness; }
            set { _axislinethickness = value; }
        }
        double _majortickthickness;
        public double MajorTickThickness
        {
            get { return _majortickthickness; }
            set { _majortickthickness = value; }
        }
        double _minortickthickness;
        public double MinorTickThickness
        {
            get { return _minortickthickness; }
            set { _minortickthickness = value; }
        }
        protected List<string> _categoricallabels;
        public List<string> CategoricalLabels
        {
            get { return _categoricallabels; }
            set { _categoricallabels = value; }
        }

        //derived quantities
        public double BucketSize { get; protected set; }

        #endregion

        #region Member Functions


        /// <summary>
        /// Setting DataMin or DataMax alone does not rebuild; setDataRange sets both and then
        /// rebuilds.
        /// </summary>
        public double DataMin { get; set; }
        public double DataMax { get; set; }

        public void setDataRange(double datamin, double datamax)
        {
            DataMin = datamin;
            DataMax = datamax;
            buildAxis();
        }

        /// <summary>
        /// Gives the centre of the label's bucket. With 4 labels, "c" at index 2 maps to 0.5/4 +
        /// 2/4 = 0.625. A missing label has IndexOf -1 and maps to 0.125 - 0.25 = -0.125, which
        /// lies off the axis, and an empty list divides by zero.
        /// </summary>
        public double GetNormalizedPosition(string value)
        {
            return (0.5/(double)CategoricalLabels.Count())+(CategoricalLabels.IndexOf(value) / (double)CategoricalLabels.Count());
        }
        /// <summary>
        /// On a categorical axis the number is treated as a bucket index. Otherwise it is scaled by
        /// TickFormat, which the constructor creates only for Linear axes: with minimum 0 and range
        /// 10, the value 2.5 maps to 0.25.
        /// </summary>
        public double GetNormalizedPosition(double value)
        {
            if (Type == AxisType.Categorical)
            {
                return (0.5 / (double)CategoricalLabels.Count()) + (value / (double)CategoricalLabels.Count());
            }
            else
            {
                return (value - TickFormat.GetMinRange()) / TickFormat.GetRange();
            }
        }
        protected RoundedTickFormat TickFormat { get; set; }

        /// <summary>
        /// The tick-position lists are created here, before any build can Clear or fill them. The
        /// canvas becomes the control's content via AddChild.
        /// </summary>
        public BaseAxisVisual(AxisType type)
        {
            this.Definition = null;
            this.Background = new SolidColorBrush(Colors.Red);
            this.Type = type;
            if (type == AxisType.Linear)
            {
                TickFormat = new RoundedTickFormat();
            }
            CategoricalLabels = new List<string>();
            System.Windows.Media.SolidColorBrush defaultline = new SolidColorBrush(Colors.White);
            _canvas = new Canvas();
            AxisLineStroke = defaultline;
            MajorTickLineStroke = defaultline;
            MinorTickLineStroke = defaultline;
            this.AddChild(DrawContainer);
            _textcolor = Colors.White;
            _desiredfontsize = 9;
            this.FontSize = _desiredfontsize;
            _minortickspositions = new List<double>();
            _majortickspositions = new List<double>();
        }

        /// <summary>
        /// Clearing first keeps repeated builds from stacking duplicate shapes on the canvas.
        /// </summary>
        public virtual void buildAxis()
        {
            DrawContainer.Children.Clear();
            if (Type == AxisType.Categorical)
            {
                buildCategorical();
            }
            else
            {
                buildContiguous();
            }
        }

        protected virtual void buildCategorical() { }
        protected virtual void buildContiguous() { }

        public virtual void arrange()
        {
            DrawContainer.Width = AxisArea.Width;
            DrawContainer.Height = AxisArea.Height;
            buildAxis();
        }
        protected List<double> _majortickspositions;
        protected List<double> _minortickspositions;
        /// <summary>
        /// Returns the live lists rather than copies, so a later build that clears and refills them
        /// also changes what the caller holds.
        /// </summary>
        public virtual void getTicks(out List<double> major, out List<double> minor)
        {
            major = _majortickspositions;
            minor = _minortickspositions;
        }

        /// <summary>
        /// Reports where the value 0 falls on the axis. The return is true only for Linear axes,
        /// though val is still computed for other types.
        /// </summary>
        public virtual bool getAxisLine(out double val)
        {
            val = GetNormalizedPosition(0.0);
            return Type == AxisType.Linear;
        }
        #endregion
    }
    public class XAxisVisual : BaseAxisVisual
    {
        public XAxisVisual(AxisType type)
            : base(type)
        {
        }
        /// <summary>
        /// The axis line is drawn one pixel down across the full width, with its own white brush
        /// rather than AxisLineStroke.
        /// </summary>
        protected override void buildCategorical()
        {
            FontSize = _desiredfontsize;

            System.Windows.Shapes.Line axisline = new System.Windows.Shapes.Line();
            axisline.X1 = 0;
            axisline.X2 = AxisArea.Width;
            axisline.Y1 = 1;
            axisline.Y2 = 1;
            axisline.Stroke = new SolidColorBrush(Colors.White);
            DrawContainer.Children.Add(axisline);
            int numberoflabels = CategoricalLabels.Count;
            double minsize = FontSize;
            // With no labels only the line is drawn, and BucketSize and the tick positions keep
            // the values from the previous build.
            if (numberoflabels < 1)
            {
                return;
            }
            BucketSize = AxisArea.Width / numberoflabels;

            // Shrinks the font to fit a bucket. For example, a width of 60 with 10 labels gives
            // buckets of 6, less than the default size of 9, so FontSize becomes 6. A bucket of
            // 0.5 is clamped to 1, and fractional sizes are truncated by the int cast.
            if (minsize > BucketSize && minsize > 1)
            {
                if (BucketSize < 1)
                {
                    FontSize = 1;
                }
                else
                {
                    FontSize = (double)(int)(BucketSize);
                }
            }
            _majortickspositions.Clear();
            double pos = 0.0;
            for (int i=0;i<numberoflabels;i++)
            {

                TextBlock bl = new TextBlock();
                bl.Margin = new Thickness(0); 
                bl.Padding = new Thickness(0);
                bl.Text = CategoricalLabels[i];

                // The label is measured before the rotation is applied, so DesiredSize.Height is
                // the unrotated line height. Placement then offsets from the bucket centre by a
                // quarter of that height: with pos 0, bucket 30 and height 12, Left is 15 - 3 =
                // 12.
                bl.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                bl.LayoutTransform = new RotateTransform(-90);
                Canvas.SetLeft(bl, pos+(BucketSize/2) - (bl.DesiredSize.Height/4));
                Canvas.SetTop(bl, 3);

                // Duplicate labels all resolve to the first occurrence through IndexOf, so they
                // get the same tick position.
                _majortickspositions.Add(this.GetNormalizedPosition(CategoricalLabels[i]));

                bl.Foreground = new SolidColorBrush(TextColor);

                DrawContainer.Children.Add(bl);

                pos += BucketSize;
            }

        }
        protected override void buildContiguous()
        {
        }
    }
}
