/*
 * Lays out a categorical stacked histogram. Each x-axis category becomes a column, and each leaf
 * visual is stacked upward or downward from the zero line according to the sign of its YPos, with
 * a height taken from NodeTrueSize. updateData must run first: it rebuilds the per-column records,
 * sorts each column's leaves and finds the largest stacked total, which it pushes to the y axis as
 * a padded data range. resizePlot then turns those sizes into rectangles against the axes and
 * applies them to the visuals. Leaves with a negative NodeTrueSize are "opposite": they are drawn
 * narrower, stacked on the far side of the zero line, and framed by a hatched box when an
 * AnnotationHandler is set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using NodeLinkChart.Visual;
using NodeLinkChart.Visual.ClusterChart;

namespace NodeLinkChart.Layout.ClusterChart
{
    class StackedHistoLayoutStrategy : IPlotLayoutStrategy
    {
        public StackedHistoLayoutStrategy()
        {
            // The extremes start at sentinel values and keep them until computeStructureInvariants
            // runs against a categorical x axis, since a non-categorical axis returns before they
            // are written.
            this.MinYPos = double.MaxValue;
            this.MaxYPos = double.MinValue;
            this.YRange = 0;

            this.MinXPos = double.MaxValue;
            this.MaxXPos = double.MinValue;
            this.XRange = 0;
            this.ZeroLine = null;
            this.AnnotationHandler = null;
        }

        /**
         * Public members and methods
         */
        public void updateData(List<ISimpleNodeVisual> leafVisuals, XAxisVisual xAxis, YAxisVisual yAxis)
        {
            // note must change this if we ever support continuous-XAxis (eg pareto) charts!!
            // (CategoricalLabels test)
            this.computeStructureInvariants(leafVisuals, xAxis, yAxis);
            // these values will be used to automatically determine the effective
            // data range (should it not be already known)
            yAxis.DataMax = this.MaxYPos + this.YRange * 0.1;
            // Padding is 10% of the full range on each side. With a largest column total of 50,
            // MinYPos is -50 and YRange is 100, so the axis gets DataMin -60 and DataMax 60.
            yAxis.DataMin = this.MinYPos - this.YRange * 0.1;
        }

        public void resizePlot(double minNormalizedLeafSize, XAxisVisual xAxis, YAxisVisual yAxis)
        {
            // Order matters: positionleafs fills each LeafInfo and the column box fields, and
            // placeLeafs only copies those values onto the visuals and boxes. Both read the
            // columns built by updateData, so a resize before any updateData lays out nothing.
            this.positionleafs(minNormalizedLeafSize, xAxis, yAxis);
            this.placeLeafs();
        }

        /// <summary>
        /// Area of extreme positive y-values 
        /// </summary>
        public double MaxYPos { get; private set; }

        /// <summary>
        /// Area of extreme negative y-values
        /// </summary>
        public double MinYPos { get; private set; }
        /// <summary>
        /// YRange is a number of quantitative values, i.e,. YRange := maxYVal-minYVal
        /// </summary>
        public double YRange { get; private set; }

        /// <summary>
        /// x edges pertaining to extreme +/-
        /// Only used in quantitative x case
        /// </summary>
        public double MaxXPos { get; private set; }

        public double MinXPos { get; private set; }

        /// <summary>
        /// XRange is a number of quantitative values, i.e,. YRange := maxXVal-minXVal.
        /// Only used in quantitative x case
        /// </summary>
        public double XRange { get; private set; }

        /// <summary>
        /// When set, positionleafs stretches this line across the full axis width at the pixel row
        /// of y = 0.
        /// </summary>
        public Line ZeroLine { get; set; }


        /// <summary>
        /// Receives the hatched boxes created for opposite leaves; while it is null, placeLeafs
        /// creates and positions no boxes.
        /// </summary>
        public IAnnotationHandler AnnotationHandler { get; set; }
        
        public void cleanUp()
        {
            // Drops the leaf references and collapses any existing opposite boxes before the
            // dictionary is cleared. The boxes stay with the annotation handler, and placeLeafs
            // creates new ones for the next data.
            foreach (ColumnInfo ci in _columns.Values) {
                foreach (LeafInfo li in ci.sortedLeafs) {
                    li.Node = null;
                }
                if (ci.NegativeOppositeBox != null)
                    ci.NegativeOppositeBox.Visibility = Visibility.Collapsed;
                if (ci.PositiveOppositeBox != null)
                    ci.PositiveOppositeBox.Visibility = Visibility.Collapsed;
                ci.NegativeOppositeBox = null;
                ci.PositiveOppositeBox = null;
            }
            _columns.Clear();
        }

        /*
         * private members
         */
        static double _columnGap = 1;
        /// <summary>
        /// Opposite bars and their boxes take 80% of the column width and are centered in it, so a
        /// column 20 wide gets opposite bars 16 wide, offset 2 from its left edge.
        /// </summary>
        static double _oppositeShrinkPercent = 0.8;

        /// <summary>
        /// Largest stacked height over every column and every side, regular or opposite, in data
        /// units; it sets the symmetric y extents.
        /// </summary>
        private double _maxColumnTotal;

        /// <summary>
        /// Per-category layout record, keyed in _columns by its label. Index is the category's
        /// position in the axis labels and fixes the column's x offset.
        /// </summary>
        private class ColumnInfo
        {
            public string Label;
            public int Index;
            public double TotalPositiveHeight = 0;
            public double TotalNegativeHeight = 0;
            /// <summary>
            /// Opposite totals hold magnitudes, because the negative sizes are subtracted into
            /// them.
            /// </summary>
            public double TotalPositiveOppositeHeight = 0;
            public double TotalNegativeOppositeHeight = 0;
            // the caller should set the Height, Left, Top and Width values (or
            // call the sort method because the leafVisual points to it's
            // LeafInfo
            public List<LeafInfo> sortedLeafs = new List<LeafInfo>();

            public Rectangle NegativeOppositeBox = null;
            public Rectangle PositiveOppositeBox = null;
            /// <summary>
            /// HasNegOpp and HasPosOpp mark a side that has any opposite leaf and decide whether a
            /// box is computed and drawn there. The box Top and Height fields are filled by
            /// positionleafs in axis-area coordinates.
            /// </summary>
            public bool HasNegOpp = false;
            public double NegOppBoxTop;
            public double NegOppBoxHeight;

            public bool HasPosOpp = false;
            public double PosOppBoxTop;
            public double PosOppBoxHeight;

            public double OppositeWidth;
            public double OppositeLeft;
            /// <summary>
            /// Set by positionleafs when the bucket is too narrow to draw; placeLeafs then hides
            /// every leaf of the column.
            /// </summary>
            public bool Hidden;
            public ColumnInfo(int index, string label)
            {
                Index = index;
                Label = label;
            }

            public void sortLeaves()
            {
                sortedLeafs.Sort(LeafInfo.CompareTo);
            }
        }

        /// <summary>
        /// Rectangle computed for one leaf, relative to the axis area; opposite is set when
        /// NodeTrueSize is negative.
        /// </summary>
        private class LeafInfo
        {
            public StackedHistoLeafVisual Node;
            public double Width;
            public double Height;
            public double Top;
            public double Left;
            public bool opposite = false;
            public LeafInfo(StackedHistoLeafVisual leaf)
            {
                this.Node = leaf;
            }

            /// <summary>
            /// Orders by absolute YPos ascending, so the leaves closest to zero are stacked next to
            /// the zero line, and null entries or null nodes sort first. For example, YPos values
            /// -1, 3, -2 sort as -1, -2, 3.
            /// </summary>
            public static int CompareTo(object objA, object objB)
            {
                LeafInfo a = objA as LeafInfo;
                LeafInfo b = objB as LeafInfo;
                if (a == null)
                {
                    if (b == null)
                        return 0;
                    else return -1;
                }
                else if (b == null) return 1;
                if (a.Node == null)
                {
                    if (b.Node == null)
                        return 0;
                    else return -1;
                }
                else if (b.Node == null)
                    return 1;
                double res = Math.Abs(a.Node.YPos) - Math.Abs(b.Node.YPos);
                if (res < 0)
                    return -1;
                else if (res > 0)
                    return 1;
                else
                    return 0;
            }
        }
        private Dictionary<string, ColumnInfo> _columns = new Dictionary<string, ColumnInfo>();

        /// <summary>
        /// Compute the positive maximum and the negative minimum, and their "total"
        /// values (sum of node heights).  We only use the categorical axes, and
        /// assume (**NOTE**) that this is a histogram chart, not pareto or others.
        /// </summary>
        private void computeStructureInvariants(List<ISimpleNodeVisual> leafs, XAxisVisual xAxis, YAxisVisual yAxis)
        {
            // cleanUp runs first so that each call rebuilds the columns from scratch. This is also
            // why the opposite totals, which are never reset below, start at zero.
            cleanUp();
            // Only categorical x axes are laid out; any other axis leaves no columns, so the later
            // steps draw nothing.
            if (xAxis.Type != Visual.AxisType.Categorical)
                return;
            
            // initialize column entries in alphabetical order
            int i = 0;
            // Columns follow the order of CategoricalLabels. A repeated label keeps a single
            // entry, which takes the later index.
            foreach (string s in xAxis.CategoricalLabels)
            {
                _columns[s] = new ColumnInfo(i, s);
                i++;
            }
            foreach (ISimpleNodeVisual visual in leafs)
            {
                StackedHistoLeafVisual leaf = visual as StackedHistoLeafVisual;
                if (leaf != null)
                {
                    ColumnInfo ci;
                    // Leaves whose XPos matches no label, and visuals of any other type, are left
                    // out of the layout.
                    if (_columns.TryGetValue(leaf.XPos, out ci))
                    {
                        LeafInfo li = new LeafInfo(leaf);
                        ci.sortedLeafs.Add(li);
                        // A negative true size marks an opposite leaf; the sign of YPos still
                        // decides which side flag it raises.
                        if (leaf.NodeTrueSize < 0)
                        {
                            li.opposite = true;
                            if (leaf.YPos < 0)
                                ci.HasNegOpp = true;
                            else
                                ci.HasPosOpp = true;
                        }
                    }
                }
                // else should only be dealing with stackedhisto visuals!
            }

            foreach (ColumnInfo ci in _columns.Values)
                ci.sortLeaves();

            // hold regular & non-opposite totals in def, opp & (iff both) in opp
            _maxColumnTotal = 0;
            foreach (ColumnInfo ci in _columns.Values)
            {
                // Note that positive opposite height is reported as a
                // negative projection (e.g. as visually placed in the 
                // negative zone)
                ci.TotalPositiveHeight = 0;
                ci.TotalNegativeHeight = 0;
                foreach (LeafInfo li in ci.sortedLeafs)
                {
                    // A YPos of zero counts as the positive side, here and in positionleafs.
                    if (li.Node.YPos >= 0)
                    {
                        // Opposite sizes are negative, so subtracting adds their magnitude: sizes
                        // -3 and -2 give an opposite total of 5.
                        if (li.opposite)
                            ci.TotalPositiveOppositeHeight -= li.Node.NodeTrueSize;
                        else
                            ci.TotalPositiveHeight += li.Node.NodeTrueSize;
                    }
                    else
                    {
                        if (li.opposite)
                            ci.TotalNegativeOppositeHeight -= li.Node.NodeTrueSize;
                        else
                            ci.TotalNegativeHeight += li.Node.NodeTrueSize;
                    }

                }
                // For example, a column with regular sizes 10 and 20 above zero and an opposite
                // size of -5 gets TotalPositiveHeight 30 and TotalPositiveOppositeHeight 5, so it
                // contributes 30.
                _maxColumnTotal = Math.Max(_maxColumnTotal,
                                           Math.Max(ci.TotalPositiveHeight, 
                                                    ci.TotalNegativeHeight));
                _maxColumnTotal = Math.Max(_maxColumnTotal,
                                           Math.Max(ci.TotalPositiveOppositeHeight,
                                                    ci.TotalNegativeOppositeHeight));
            }

            // The extents are symmetric about zero even when every leaf lies on one side.
            this.MinYPos = -_maxColumnTotal;
            this.MaxYPos = _maxColumnTotal;
            this.YRange = this.MaxYPos - this.MinYPos;
        }

        /// <summary>
        /// Positions all leafs (positive and negative).
        /// </summary>
        private void positionleafs(double minNormalizedLeafSize, XAxisVisual xAxis, YAxisVisual yAxis)
        {
            double width;
            double x;
            double available;
            // nY is the normalized axis position of the value 0, and available turns it into a
            // distance from the top of the axis area, which is the zero line's row. With a height
            // of 200 and nY of 0.25, available is 150.
            double nY = yAxis.GetNormalizedPosition(0);

            available = yAxis.AxisArea.Height - (nY * yAxis.AxisArea.Height);
            // Each bucket loses _columnGap, half on each side of the column (see the x offset
            // below), so a bucket of 21 gives columns 20 wide.
            width = xAxis.BucketSize - _columnGap;
            {
                double oppWidth = _oppositeShrinkPercent * width;
                // Offset that centers the narrower opposite bar in the column, leaving 10% of the
                // width on each side.
                double oppColumnCenter = (width - oppWidth) / 2;

                // set the zero line (assuming at y=0
                if (this.ZeroLine != null)
                {
                    this.ZeroLine.X1 = 0;
                    this.ZeroLine.X2 = xAxis.AxisArea.Width;
                    this.ZeroLine.Y1 = available;
                    this.ZeroLine.Y2 = available;
                };
                foreach (ColumnInfo ci in _columns.Values)
                {
                    // Four stacking cursors start at the zero line. postop moves up for regular
                    // positive leaves and negtop moves down for regular negative ones. The two
                    // opposite cursors move the other way, so opposite leaves sit on the far side
                    // of zero from their YPos.
                    double negtop = available;
                    double postop = available;
                    double othernegtop = available;
                    double otherpostop = available;
                    
                    // For example, a BucketSize of 21 and an Index of 2 give x = 42.5.
                    x = xAxis.BucketSize * ci.Index + _columnGap / 2;
                    // width is the same for every column, so either all columns are hidden or none
                    // is.
                    if (width < .5)
                        ci.Hidden = true;
                    else
                    {
                        ci.Hidden = false;
                        foreach (LeafInfo li in ci.sortedLeafs)
                        {
                            // A leaf's height is the distance between the axis positions of its
                            // size and of zero. Abs keeps it positive for opposite leaves, whose
                            // sizes are negative.
                            double y = (yAxis.GetNormalizedPosition(li.Node.NodeTrueSize) - nY)*yAxis.AxisArea.Height;
                            li.Height = Math.Abs(y);
                            li.Left = x;
                            if (li.opposite)
                            {
                                li.Width = oppWidth;
                                li.Left += oppColumnCenter;
                                if (li.Node.YPos >= 0)
                                {
                                    // Positive-side opposite leaves hang down from the zero line,
                                    // each one below the previous.
                                    li.Top = otherpostop;
                                    otherpostop += li.Height;
                                }
                                else
                                {
                                    // Negative-side opposite leaves grow upward, so the cursor
                                    // moves before Top is read, because Top is the upper edge.
                                    othernegtop -= li.Height;
                                    li.Top = othernegtop;
                                }
                            }
                            else
                            {
                                li.Width = width;
                                if (li.Node.YPos >= 0)
                                {
                                    // Regular positive leaves stack upward: the cursor is
                                    // decreased first so that Top is the new upper edge.
                                    postop -= li.Height;
                                    li.Top = postop;
                                }
                                else
                                {
                                    // Regular negative leaves hang below the line: Top is the
                                    // current cursor, and then the cursor moves down.
                                    li.Top = negtop;
                                    negtop += li.Height;
                                }
                            }
                        }
                        ci.OppositeWidth = oppWidth;
                        ci.OppositeLeft = x + oppColumnCenter;

                        // Each box spans exactly that side's stack of opposite leaves. On the
                        // positive side it runs from the zero line down to the last leaf; on the
                        // negative side it runs up from the zero line to the last leaf.
                        if (ci.HasPosOpp)
                        {
                            ci.PosOppBoxTop = available;
                                ci.PosOppBoxHeight = otherpostop - available;
                        }
                        
                        if (ci.HasNegOpp)
                        {
                            ci.NegOppBoxTop = othernegtop;
                            ci.NegOppBoxHeight = available - othernegtop;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Place the leafs after their size, position, etc. has been set and
        /// normalized.  That is, each leaf has were Left, Top, Width and Height properties.
        /// The latter four are positions and dimensions relative to the axis.
        /// </summary>
        private void placeLeafs()
        {
            foreach (ColumnInfo ci in _columns.Values)
            {
                foreach (LeafInfo li in ci.sortedLeafs)
                {
                    // Hidden columns skip sizing and placement, so only their visibility changes.
                    if (ci.Hidden)
                        li.Node.getVisual().Visibility = Visibility.Hidden;
                    else
                    {
                        li.Node.getVisual().Visibility = Visibility.Visible;
                        li.Node.getVisual().Width = li.Width;
                        li.Node.getVisual().Height = li.Height;
                        li.Node.setLocation((double)li.Left, (double)li.Top);
                        // Opposite leaves are raised above regular ones, and the boxes at ZIndex 2
                        // sit above both.
                        if (li.opposite && li.Node != null)
                            Panel.SetZIndex(li.Node.getVisual(), 1);
                    }
                }
                if (AnnotationHandler != null)
                {
                    if (ci.HasNegOpp)
                    {
                        // A box is created once per column and then resized in place on later
                        // resizes; cleanUp drops it when the data changes.
                        if (ci.NegativeOppositeBox == null)
                            ci.NegativeOppositeBox = createOppositeBox(ci.OppositeWidth, ci.NegOppBoxHeight, false);
                        else
                            updateOppositeBox(ci.NegativeOppositeBox, ci.OppositeWidth, ci.NegOppBoxHeight, false);
                        Canvas.SetLeft(ci.NegativeOppositeBox, ci.OppositeLeft);
                        Canvas.SetTop(ci.NegativeOppositeBox, ci.NegOppBoxTop);
                        Panel.SetZIndex(ci.NegativeOppositeBox, 2);
                    }
                    if (ci.HasPosOpp)
                    {
                        if (ci.PositiveOppositeBox == null)
                            ci.PositiveOppositeBox = createOppositeBox(ci.OppositeWidth, ci.PosOppBoxHeight, true);
                        else
                            updateOppositeBox(ci.PositiveOppositeBox, ci.OppositeWidth, ci.PosOppBoxHeight, true);
                        Canvas.SetLeft(ci.PositiveOppositeBox, ci.OppositeLeft);
                        Canvas.SetTop(ci.PositiveOppositeBox, ci.PosOppBoxTop);
                        Panel.SetZIndex(ci.PositiveOppositeBox, 2);
                    }
                }
            } // foreach column (positive or negative)
        }


        private Rectangle createOppositeBox(double width, double height, bool posSide)
        {
            // frame shape to show the "total" (positive or negative) value...
            Rectangle rect = new Rectangle();
            // The stroke thickness is a tenth of the smaller side, so a 16 by 40 box gets 1.6.
            double st = Math.Min(width / 10, height / 10);

            // The box is not hit-testable, so pointer input reaches the leaves under the overlay.
            rect.IsHitTestVisible = false;
            rect.Stroke = Brushes.Black;
            rect.StrokeThickness = st;
            rect.Fill = createOppositeBrush(Colors.Transparent, Colors.Black);
            updateOppositeBox(rect, width, height, posSide);
            AnnotationHandler.addAnnotation(rect);
            return rect;
        }

        private void updateOppositeBox(Rectangle rect, double width, double height, bool posSide)
        {
            rect.Width = width;
            rect.Height = height;
            // Both casts rely on the brush and transform made by createOppositeBrush; a rectangle
            // filled any other way throws InvalidCastException here.
            LinearGradientBrush lgb = (LinearGradientBrush)rect.Fill;
            double max = Math.Max(width, height);
            if (posSide)
            {
                // change start & end points to respect rotation
                lgb.StartPoint = new Point(0, 0);
                // Relative points are scaled by the box's width and height, so this end point
                // becomes a 45-degree vector in pixels: for a 16 by 40 box it is (16, 16). The
                // negative side flips the vertical direction, so its stripes slant the other way.
                lgb.EndPoint = new Point(height / max, width / max);
            }
            else
            {
                lgb.StartPoint = new Point(0, width / max);
                lgb.EndPoint = new Point(height / max, 0);
            }
            ScaleTransform st = (ScaleTransform)lgb.RelativeTransform;
            double norm = Math.Sqrt(width * width + height * height);
            // The scale shrinks the repeating gradient relative to the box, so it shows as many
            // thin stripes. A 16 by 40 box has a diagonal of about 43.1 and gets a scale of about
            // 0.116, which replaces the 0.1 set by createOppositeBrush.
            double sc = 5.0 / norm;
            st.ScaleX = sc;
            st.ScaleY = sc;
        }

        private Brush createOppositeBrush(Color fill, Color stripes)
        {
            // Two hard-edged stops at 0.5, together with Repeat, turn the gradient into
            // alternating transparent and black bands. A new brush is made for each box because
            // updateOppositeBox edits it in place.
            LinearGradientBrush oppositeBrush = new LinearGradientBrush();
            oppositeBrush.StartPoint = new Point(0, 0);
            oppositeBrush.EndPoint = new Point(1, 1);
            oppositeBrush.SpreadMethod = GradientSpreadMethod.Repeat;
            GradientStop s = new GradientStop(System.Windows.Media.Colors.Transparent, 0);
            oppositeBrush.GradientStops.Add(s);
            s = new GradientStop(System.Windows.Media.Colors.Transparent, 0.5);
            oppositeBrush.GradientStops.Add(s);
            s = new GradientStop(System.Windows.Media.Colors.Black, 0.5);
            oppositeBrush.GradientStops.Add(s);
            s = new GradientStop(System.Windows.Media.Colors.Black, 1);
            oppositeBrush.GradientStops.Add(s);
            Transform t = new ScaleTransform(.1, .1);
            oppositeBrush.RelativeTransform = t;
            return oppositeBrush;
        }
    }
}
