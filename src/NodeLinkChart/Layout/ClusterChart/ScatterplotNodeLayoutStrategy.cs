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
    // Layout strategy for scatterplots, which have node size dependent on available area,
    // and y axis position based on assigned values.
    class ScatterplotNodeLayoutStrategy : IPlotLayoutStrategy
    {
        // By how much to scale the node diameter vs using the full rectangle.
        private const double NODE_SIZE_RATIO = 15;
        private const double MAX_NODE_SIZE = 8;
        private const double MIN_NODE_SIZE = 0;

        // Stored leaf list for recalculation during resize.
        private List<ISimpleNodeVisual> _leafVisuals;

        // Connecting line, used when there is a transition between old/new data, to maintain
        // the error bar reference lines between the original data and the new data when transitioning.
        public Polyline ConnectLine { get; set; }

        /// <summary>
        /// Starts inverted so the first visited node sets both bounds; with no PlotLeafVisual in
        /// the list they stay inverted.
        /// </summary>
        private double _minNodeSize = double.MaxValue;
        private double _maxNodeSize = double.MinValue;

        /// <summary>
        /// Y bounds also start inverted, so YRange is negative until at least one leaf has been
        /// seen.
        /// </summary>
        public ScatterplotNodeLayoutStrategy()
        {
            ConnectLine = null;
            MinYPos = double.MaxValue;
            MaxYPos = double.MinValue;
        }

        #region IPlotLayoutStrategy Members

        public IAnnotationHandler AnnotationHandler { get; set; }

        public double MaxYPos { get; private set; }

        public double MinYPos { get; private set; }

        public double YRange 
        {
            get
            {
                return MaxYPos - MinYPos;
            }
        }

        /// <summary>
        /// The X extent is not tracked by this strategy; it is always reported as zero.
        /// </summary>
        public double MaxXPos
        {
            get
            {
                return 0;
            }
        }

        public double MinXPos
        {
            get
            {
                return 0;
            }
        }

        public double XRange
        {
            get
            {
                return 0;                
            }
        }

        // Called when new data is being populated, to update the base y axis display after we have discovered
        // our Y value range, so we know what to set it to.
        public void updateData(List<ISimpleNodeVisual> leafVisuals, XAxisVisual xAxis, YAxisVisual yAxis)
        {
            _leafVisuals = leafVisuals;
            // Bounds only ever widen here and are never reset, so values from earlier data sets
            // remain in the min and max.
            foreach (var visual in leafVisuals)
            {
                if (visual is PlotLeafVisual)
                {
                    updateMinMaxNodeSize(visual as PlotLeafVisual);
                }
            }
            foreach (var visual in leafVisuals)
            {
                if (visual is PlotLeafVisual)
                {
                    updateMinMaxYPos(visual as PlotLeafVisual);
                }
            }

            // Set the y axis display bounds to our max/min values, padded by a tenth of the range.
            yAxis.DataMax = MaxYPos + (YRange * 0.1);
            yAxis.DataMin = MinYPos - (YRange * 0.1);
        } // end updateData

        // This method gets invoked when the chart area is resized.
        public void resizePlot(double minNormalizedLeafSize, XAxisVisual xAxis, YAxisVisual yAxis)
        {
            // Does nothing until updateData has supplied leaves, or after cleanUp has cleared
            // them.
            if (_leafVisuals != null)
                buildChart(_leafVisuals, minNormalizedLeafSize, xAxis, yAxis);
        }

        public void cleanUp()
        {
            if (_leafVisuals != null)
                _leafVisuals = null;
            ConnectLine = null;
        }

        #endregion;

        // Given the axis areas, figure out where and how large to place all the leaves.
        // Sets each leaf to the position of its x and y values on the axes.
        private void buildChart(List<ISimpleNodeVisual> plotLeafVisuals, double minNormalizedSize, XAxisVisual XAxis, YAxisVisual YAxis)
        {
            PointCollection points = new PointCollection();
            foreach (ISimpleNodeVisual visual in plotLeafVisuals)
            {
                PlotLeafVisual leafData = visual as PlotLeafVisual;
                if (leafData != null)
                {
                    // When every node has the same true size, the scaled formula would divide by
                    // zero, so the fixed size based on the axis area is used instead.
                    bool adjustNodeSize = (_maxNodeSize - _minNodeSize) != 0;
                    // Maps true size linearly so the largest node gets MAX_NODE_SIZE and the
                    // smallest gets MAX_NODE_SIZE times minNormalizedSize. For example, with min
                    // 2, max 10 and minNormalizedSize 0.5, the span becomes 16 and the floor -6,
                    // so size 2 gives 8*8/16 = 4 and size 10 gives 8. A minNormalizedSize of 1
                    // divides by zero.
                    double nodeSize = MAX_NODE_SIZE * (leafData.NodeTrueSize - (_maxNodeSize - ((_maxNodeSize - _minNodeSize) / (1 - minNormalizedSize)))) / ((_maxNodeSize - _minNodeSize) / (1 - minNormalizedSize));
                    if (!adjustNodeSize)
                    {
                        Rect axisDims = XAxis.AxisArea;
                        double dim = Math.Min(axisDims.Width, YAxis.AxisArea.Height);
                        // For example, a 300 by 120 area gives 120/15 = 8, and the result is then
                        // clamped to the range 0 to 8.
                        nodeSize = dim / NODE_SIZE_RATIO;
                        nodeSize = Math.Min(MAX_NODE_SIZE, Math.Max(MIN_NODE_SIZE, nodeSize));
                    }
                    leafData.NodeNormalizedSize = nodeSize;
                    nodeSize /= 2; // stored value divided by 2 so that we can position around a dot position, not just its edges

                    // Place dot centered on its normalized x and y positions within the axis areas.

                    // down from the top of the chart.
                    double posx = XAxis.GetNormalizedPosition(leafData.XPos) * XAxis.AxisArea.Width;
                    // Y is flipped because canvas coordinates grow downward while the axis grows
                    // upward.
                    double posy = YAxis.AxisArea.Height - YAxis.GetNormalizedPosition(leafData.YPos) * YAxis.AxisArea.Height;
                    
                    // The offset by half the size centers the dot on its data point instead of
                    // placing its top-left corner there.
                    Canvas.SetLeft(leafData, posx - nodeSize);
                    Canvas.SetTop(leafData, posy - nodeSize);

                    // Points are collected in leaf order, so the connecting line follows list
                    // order rather than X order.
                    points.Add(new Point(posx, posy));

                } // end if cast to nodevisual succeeded.
            } // end for each node.

            // The line points are replaced only when a line is attached; the points are still
            // computed even without one.
            if (ConnectLine != null)
            {
                ConnectLine.Points = points;
            }
        } // end buildChart()

        // keeps track of the minimum and maximum node size, so that it can size the node dynamically based on 
        // our size ratio.
        private void updateMinMaxNodeSize(PlotLeafVisual dot)
        {
            if (dot.NodeTrueSize > _maxNodeSize)
            {
                _maxNodeSize = dot.NodeTrueSize;
            }
            if (dot.NodeTrueSize < _minNodeSize)
            {
                _minNodeSize = dot.NodeTrueSize;
            }
        }

        // keeps track of the minimum and maximum y positions, for display purposes.
        private void updateMinMaxYPos(PlotLeafVisual dot)
        {
            if (dot.YPos > MaxYPos)
            {
                MaxYPos = dot.YPos;
            }
            if (dot.YPos < MinYPos)
            {
                MinYPos = dot.YPos;
            }
        }

    } // End class ScatterplotNodeLayoutStrategy
} // end namespace NodeLinkChart.Layout.ClusterChart
