/*
 * Draws a vertical axis into DrawContainer in one of two modes, both overrides of the base axis
 * build methods. In categorical mode, labels sit in equal buckets stacked from the bottom. In
 * contiguous mode, a numeric scale is laid out by TickFormat and drawn as ticks with formatted
 * labels. Both modes draw a white axis line, then refill _majortickspositions with one fraction
 * per tick.
 */
using Common.data;
using Common.utilities;
using System.Windows.Media;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Controls;

namespace NodeLinkChart.Visual
{
    public class YAxisVisual: BaseAxisVisual
    {
        public bool RightAxis { get; set; }

        /// <summary>
        /// A right axis is the default, and its line sits at the left edge of AxisArea.
        /// </summary>
        public YAxisVisual(AxisType type)
            : base(type)
        {
            RightAxis = true;
        }

        protected override void buildCategorical()
        {
            this.FontSize = _desiredfontsize;

            // draw main line up the side
            Line axis = new Line();
            axis.X1 = 1;
            axis.X2 = 1;
            axis.Y1 = 0;
            axis.Y2 = AxisArea.Height;
            axis.Stroke = new SolidColorBrush(Colors.White);
            DrawContainer.Children.Add(axis);

            // With no labels, only the axis line is drawn.
            int numcats = CategoricalLabels.Count;
            if (numcats < 1)
                return;

            BucketSize = AxisArea.Height / numcats;

            double fntsize = this.FontSize;

            // Shrinks the font to fit one bucket, truncated and never below 1. Height 120 with 10
            // labels gives buckets of 12, so a font of 14 becomes 12; height 5 gives buckets of
            // 0.5 and a font of 1.
            if (fntsize > BucketSize && fntsize > 1)
                if (BucketSize < 1)
                    this.FontSize = 1;
                else this.FontSize = (int)BucketSize;

            _majortickspositions.Clear(); 

            double curr = 0;

            for (int i = 0; i < numcats; i++)
            {
                TextBlock tile = new TextBlock();
                tile.Margin = new Thickness(0);
                tile.Padding = new Thickness(0);
                tile.Text = CategoricalLabels[i];
                tile.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity)); // so you can get the desired width / height

                // Label i is centred in the i-th bucket from the bottom. With buckets of 12 on
                // height 120, the first label's top is at 120 - 6 = 114, raised by a quarter of
                // its height.
                Canvas.SetTop(tile, AxisArea.Height - (curr + BucketSize / 2) - tile.DesiredSize.Height / 4);
                Canvas.SetLeft(tile, 3); // guess we could call this a "margin"

                _majortickspositions.Add(GetNormalizedPosition(CategoricalLabels[i]));

                tile.Foreground = new SolidColorBrush(TextColor);

                DrawContainer.Children.Add(tile);

                curr += BucketSize;
            }
        }

        protected override void buildContiguous()
        {
            Line axis = new Line();

            // A right axis draws at x 0 and a left axis at the far edge; ticks and labels extend
            // rightward from that x in both cases.
            double cleft = RightAxis ? 0 : AxisArea.Width;

            axis.X1 = cleft;
            axis.X2 = cleft;
            axis.Y1 = 0;
            axis.Y2 = AxisArea.Height;
            axis.Stroke = new SolidColorBrush(Colors.White);
            DrawContainer.Children.Add(axis);

            TickFormat.setMajorIntervalHint(50);
            TickFormat.setMinBinIncrement(10);
            TickFormat.SetMinMax(0, 0);
            TickFormat.SetMinMaxLength(DataMin, DataMax, AxisArea.Height, true, false);

            // This is a truncated count of major intervals, and the loop draws one tick more. A
            // range of 0 to 100 with interval 20 gives ticks at 0, 20, 40, 60, 80 and 100.
            int numtics = (int)(TickFormat.GetRange() / TickFormat.getMajorInterval());
            double majorint = TickFormat.getMajorInterval();
            double mininc = TickFormat.getMinorInterval();
            double minrange = TickFormat.GetMinRange();
            double maxrange = TickFormat.GetMaxRange();

            double p = minrange;

            // An empty or inverted range draws no ticks and leaves the earlier tick positions in
            // place.
            if (minrange != maxrange && minrange <= maxrange)
            {
                _majortickspositions.Clear();
                for (int i = 0; i <= numtics; i++)
                {
                    // Flips the normalized value so larger values sit higher: height 200 and a
                    // normalized 0.25 give y 150. The stored fraction is therefore measured from
                    // the top.
                    double pos = AxisArea.Height * (1 - GetNormalizedPosition(p));
                    Line tic = new Line();
                    tic.X1 = cleft;
                    tic.X2 = cleft + 3;
                    tic.Y1 = pos;
                    tic.Y2 = pos;
                    tic.Stroke = new SolidColorBrush(Colors.White);

                    _majortickspositions.Add(pos / AxisArea.Height);
                    DrawContainer.Children.Add(tic);

                    TextBlock tbl = new TextBlock();
                    tbl.Margin = new Thickness(0);
                    tbl.Padding = new Thickness(0);

                    if (Definition != null && Definition.HasYAxisDDKK)
                        tbl.Text = StringUtils.FormatNumber(p, true, Definition.YAxisDDKK, true);
                    else
                    {
                        // Without a Definition override, major intervals below 1 or at least
                        // 500000 use the two-argument format, and all others pass 0 as the third
                        // argument.
                        if (majorint < 1 || majorint >= 500000)
                            tbl.Text = StringUtils.FormatNumber(p, true);
                        else
                            tbl.Text = StringUtils.FormatNumber(p, true, 0, true);
                    }

                    tbl.VerticalAlignment = VerticalAlignment.Center;

                    tbl.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity)); // so you can get the desired width / height

                    Canvas.SetLeft(tbl, cleft + 5);
                    Canvas.SetTop(tbl, pos - tbl.DesiredSize.Height/4);
                    tbl.Foreground = new SolidColorBrush(TextColor);


                    DrawContainer.Children.Add(tbl);

                    p += majorint;
                }
            }
        }
    }
}
