namespace NodeLinkChart.Visual.ClusterChart
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    using NodeLinkChart.Properties;

    using CommonWPF;
    using Common.configuration;
    using NodeLinkChart.configuration;
    using NodeLinkChart.Layout;
    using NodeLinkChart.Layout.ClusterChart;
    using NodeLinkChart.Model;
    using NodeLinkChart.Model.ClusterChart;

    /// <summary>
    /// A visual node that arranges its children in a grid layout.
    /// </summary>
    public class MatrixNodeVisual :
        PlotNodeVisual
    {
        #region matrix nodes state

        // -------------------------
        // MATRIX NODES STATE
        // -------------------------

        // the index of the row is the delimiter between top and bottom quads
        private int _rowZero;

        // the index of the column is the delimiter between left and right quads        
        private int _columnZero;

        // a grid for presenting nodes and axes
        private Grid _leafGrid;

        // lines of axes
        private Canvas _xaxis;
        private Canvas _yaxis;

        // axis titles
        private Label _yaxisTitle;
        private Label _xaxisTitle;

        // watermarks
        private Dictionary<WatermarkLocation, ResizableLabel> _watermarkLabels;

        // retain axis title information for size computations
        private string XAxisTitle { get; set; }
        private string YAxisTitle { get; set; }        

        #endregion matrix nodes state

        #region matrix nodes private members

        //--------------------------------
        // MATRIX NODES PRIVATE MEMBERS
        //--------------------------------

        // ranges of indexes in the visual matrix
        private int _minXIndex = int.MaxValue;
        private int _maxXIndex = int.MinValue;
        private int _minYIndex = int.MaxValue;
        private int _maxYIndex = int.MinValue;

        // size of the visual matrix
        private int _numColumns = 100;
        private int _numRows = 100;

        // size range
        private double _minNodeSize = double.MaxValue;
        private double _maxNodeSize = double.MinValue;

        // normalization parameters
        private double _minNormalizedSize = 0.2;
        private double _normalizationSlope = 1.0;

        #endregion matrix nodes private members

        /// <summary>
        /// Creates the instance of MatrixNodeVisual with the given model object and the specified child
        /// layout strategy.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="parentNodeKey"></param>
        /// <param name="renderProvider"></param>
        /// <param name="nodeRenderProvider"></param>
        public MatrixNodeVisual (INodeLinkElement element, string parentNodeKey, IRenderContextProvider renderProvider,
            INodeRenderProvider nodeRenderProvider) :
            base (ChildLayoutStrategies.grid, element, parentNodeKey, renderProvider, nodeRenderProvider)
        {
            // set flags
            HasLinkJoint = true;

            // initialize axis titles as empty string
            XAxisTitle = "";
            YAxisTitle = "";

            // configure y-axis title label
            _yaxisTitle = new Label ();
            _yaxisTitle.FontSize = AxisTitleSize;
            _yaxisTitle.HorizontalAlignment = HorizontalAlignment.Right;
            _yaxisTitle.Padding = new Thickness (0.0);
            _yaxisTitle.Margin = new Thickness (0.0);

            // configure x-axis title label
            Point linearTransformCenter = new Point (0.5, 0.5);
            // LayoutTransform (not RenderTransform) makes the grid reserve the rotated, vertical
            // extent of the title.
            RotateTransform linearTransform = new RotateTransform (-90.0);
            _xaxisTitle = new Label ();
            _xaxisTitle.FontSize = AxisTitleSize;
            _xaxisTitle.VerticalAlignment = VerticalAlignment.Bottom;
            _xaxisTitle.RenderTransformOrigin = linearTransformCenter;
            _xaxisTitle.LayoutTransform = linearTransform;
            _xaxisTitle.Padding = new Thickness (0.0);
            _xaxisTitle.Margin = new Thickness (0.0);
        }

        /// <summary>
        /// Strategy-specific initialization.
        /// </summary>
        /// <param name="plotLayout"></param>
        /// <param name="plotArea"></param>
        override protected void strategyInit (IPlotLayoutStrategy plotLayout, Canvas plotArea)
        {
            // call base class
            base.strategyInit (plotLayout, plotArea);

            // add the leaf grid
            _leafGrid = new Grid ();
            plotArea.Children.Add (_leafGrid);
            _leafGrid.VerticalAlignment = VerticalAlignment.Stretch;
            _leafGrid.HorizontalAlignment = HorizontalAlignment.Stretch;

            // add the axes
            _xaxis = new Canvas ();
            _xaxis.Background = Brushes.White;
            _yaxis = new Canvas ();
            _yaxis.Background = Brushes.White;
            _watermarkLabels = new Dictionary<WatermarkLocation, ResizableLabel> ();
            _leafGrid.Children.Add (_xaxis);
            _leafGrid.Children.Add (_yaxis);
        }

        /// <summary>
        /// Strategy-specific add leaf.
        /// </summary>
        /// <param name="leaf"></param>
        override protected void addLeaf (ISimpleNodeVisual leaf)
        {
            _leafGrid.Children.Add (leaf.getVisual ());
        }

        public override void applyProperties (BaseVisualModel model)
        {
            // call base class first
            base.applyProperties (model);

            List<WatermarkDefinition> wms;
            if (model.getPropertyValue<List<WatermarkDefinition>> ("watermarks", out wms))
            {
                buildWatermarksVisuals (wms);
            }
        }

        public override void cleanUp ()
        {
            // call base class first
            base.cleanUp ();

            clearOptionsMatrix ();
            
            // clear watermark labels - they were created specifically for every matrix
            _watermarkLabels.Clear ();
        }

        override protected void buildAxisLabels (AxisDefinition axisdef)
        {
            // call base class first
            base.buildAxisLabels (axisdef);            
            
            // Stored even when null or empty. arrange checks these copies to decide whether to
            // update the title font sizes.
            YAxisTitle = axisdef.YAxisTitle;        //last value of the axis title
            XAxisTitle = axisdef.XAxisTitle;        //last value of the axis title

            if (axisdef.YAxisTitle != null && axisdef.YAxisTitle.Length > 0)
            {
                _yaxisTitle.Content = axisdef.YAxisTitle;
                _yaxisTitle.Foreground = new SolidColorBrush (axisdef.LabelColor);
                _yaxisTitle.Visibility = InitialLabelState;
                YAxisTitle = axisdef.YAxisTitle;      //last value of the axis title
            }

            if (axisdef.XAxisTitle != null && axisdef.XAxisTitle.Length > 0)
            {
                _xaxisTitle.Content = axisdef.XAxisTitle;
                _xaxisTitle.Foreground = new SolidColorBrush (axisdef.LabelColor);
                _xaxisTitle.Visibility = InitialLabelState;
                XAxisTitle = axisdef.XAxisTitle;      //last value of the axis title     
            }
        }

        private void addAxisLabels ()
        {
            if (_leafGrid == null)
            {
                return;
            }

            // compute indexes of the beginning and end column and row
            // relative to the painting quadrant
            int cols = _leafGrid.ColumnDefinitions.Count - _columnZero - 1;
            int rows = _leafGrid.RowDefinitions.Count - _rowZero - 1;

            // set axes visible
            bool hasYAxisTitle = false;
            // A title is added only when it has text and at least one cell lies past the axis in
            // each direction.
            if (_yaxisTitle.Content != null && _yaxisTitle.Content.ToString ().Length > 0 &&
                cols >= 1 && rows >= 1)
            {
                _leafGrid.Children.Add (_yaxisTitle);
                Grid.SetColumn (_yaxisTitle, _columnZero + 1);
                Grid.SetColumnSpan (_yaxisTitle, cols);
                Grid.SetRow (_yaxisTitle, _rowZero + 1);
                hasYAxisTitle = true;
            }

            bool hasXAxisTitle = false;
            if (_xaxisTitle.Content != null && _xaxisTitle.Content.ToString ().Length > 0 &&
                cols >= 1 && rows >= 1)
            {
                _leafGrid.Children.Add (_xaxisTitle);
                Grid.SetColumn (_xaxisTitle, _columnZero + 1);
                Grid.SetRow (_xaxisTitle, _rowZero + 1);
                Grid.SetRowSpan (_xaxisTitle, rows);
                hasXAxisTitle = true;
            }

            // get the font thickness, margin value is relative to the font size
            // defined in the properties
            double marginFontFactor = 2.0;

            // adjust the vertical axes title position to be centered relative to the width of the labels
            if (hasXAxisTitle == true && hasYAxisTitle == true)
            {
                _xaxisTitle.Margin = new Thickness (0, YAxis.FontSize + marginFontFactor, 0, 0);
                _yaxisTitle.Margin = new Thickness (XAxis.FontSize + marginFontFactor, 0, 0, 0);
            }
            else if (hasXAxisTitle == true)
            {
                _xaxisTitle.Margin = new Thickness (0, 2.0 * marginFontFactor, 0, 0);
            }
            else if (hasYAxisTitle == true)
            {
                _yaxisTitle.Margin = new Thickness (2.0 * marginFontFactor, 0, 0, 0);
            }
        }

        /// <summary>
        /// Make all watermarks ot the same size - compute optimal size and then resize all watermarks to fit
        /// that size.
        /// </summary>
        /// <param name="constraint"></param>
        private void resizeAllWatermarks (Size constraint)
        {
            // make sure that all watermarks are the same size
            double minHeight = double.MaxValue;
            double minWidth = double.MaxValue;

            foreach (KeyValuePair<WatermarkLocation, ResizableLabel> entry in _watermarkLabels)
            {
                // Finds the smallest desired width and height across all watermarks. These come
                // from the unconstrained measure in MeasureOverride.
                double height = entry.Value.Element.DesiredSize.Height;
                if (height < minHeight) minHeight = entry.Value.Element.DesiredSize.Height;
                double width = entry.Value.Element.DesiredSize.Width;
                if (width < minWidth) minWidth = entry.Value.Element.DesiredSize.Width;
            }

            // restore all widths (they will be fund)
            if (minHeight < minWidth)
            {
                foreach (KeyValuePair<WatermarkLocation, ResizableLabel> entry in _watermarkLabels)
                {
                    if (entry.Value.Viewbox.MaxHeight != minHeight)
                    {
                        entry.Value.Viewbox.MaxHeight = minHeight;
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<WatermarkLocation, ResizableLabel> entry in _watermarkLabels)
                {
                    if (entry.Value.Viewbox.MaxWidth != minWidth)
                    {
                        entry.Value.Viewbox.MaxWidth = minWidth;
                    }
                }
            }

        }

        public override void applySubProperties (Dictionary<string, BaseVisualModel> modelMap,
            Dictionary<string, BaseVisualModel> linkModelMap,
            BaseVisualModel defaultModel, BaseVisualModel defaultLinkModel)
        {
            // call base class first
            base.applySubProperties (modelMap, linkModelMap, defaultModel, defaultLinkModel);

            // reset the index computation to a well know state - 
            // all variables have unrealistic initial values to guarantee
            // that they will be set with meaningful values at the first 
            // computation. After they are set, all subsequent updates will
            // be done as smart comparisons.
            _maxXIndex = _maxYIndex = int.MinValue;
            _minXIndex = _minYIndex = int.MaxValue;

            // iterate over leaf visuals
            foreach (MatrixLeafVisual plotNode in LeafVisuals)
            {
                // update ranges
                updateMinMaxRange (plotNode);
                updateMinMaxNodeSize (plotNode);
            }
            // Ranges are inclusive. For example, indices -2..5 give 8 columns.
            _numColumns = _maxXIndex - _minXIndex + 1;
            _numRows = _maxYIndex - _minYIndex + 1;
            
            // this is the row where the bottom and top quad of the graph are divided as
            // a function of the prominence of the region above and the region below
            // the x axis
            _rowZero = _numRows + _minYIndex - 1;

            // this is the column where the level and right quad of the graph are divided
            // as a function of the prominence of the region left and right of the y axis
            _columnZero = -_minXIndex;

            // Maps true sizes [_minNodeSize, _maxNodeSize] linearly onto [_minNormalizedSize, 1].
            // For example, with sizes 10..50 the slope is 0.8 / 40 = 0.02, so size 10 becomes 0.2
            // and size 50 becomes 1.0.
            _normalizationSlope = (_maxNodeSize > _minNodeSize) ?
                (1 - _minNormalizedSize) / (_maxNodeSize - _minNodeSize) : 0.0;

            // build options matrix
            buildOptionsMatrix ();
        }

        override protected Size MeasureOverride (Size constraint)
        {
            // all the watermarks should be of the same size
            foreach (KeyValuePair<WatermarkLocation, ResizableLabel> entry in _watermarkLabels)
            {
                // reset settings for the following size computation
                entry.Value.Viewbox.MaxHeight = Double.PositiveInfinity;
                entry.Value.Viewbox.MaxWidth = Double.PositiveInfinity;

                // do actual size measurement
                entry.Value.Element.Measure (constraint);
            }

            // call base class
            return base.MeasureOverride (constraint);
        }

        public override void arrange (Size arrangeSize, OutCodes side)
        {
            // call base to ensure that distortion, if any, is performed and work with the
            // distorted size
            base.arrange (arrangeSize, side);

            // only arrange the sub-matrix if it was initialized and it is not empty
            if (_leafGrid != null)
            {
                Canvas.SetTop (_leafGrid, 0.0);
                Canvas.SetLeft (_leafGrid, 0.0);

                // always full area
                _leafGrid.Width = XAxis.AxisArea.Width;
                _leafGrid.Height = YAxis.AxisArea.Height;


                // do watermarks - resize depending on final size
                resizeAllWatermarks (arrangeSize);

                // apply font size
                if (XAxisTitle != null && XAxisTitle.Length > 0)
                {
                    _xaxisTitle.FontSize = XAxis.FontSize;
                }

                if (YAxisTitle != null && YAxisTitle.Length > 0)
                {
                    _yaxisTitle.FontSize = YAxis.FontSize;
                }
            }
        }

        private void clearOptionsMatrix ()
        {
            // clear all elements from the matrix
            _leafGrid.ColumnDefinitions.Clear ();
            _leafGrid.RowDefinitions.Clear ();
            // This also removes the axes, titles and watermarks. buildOptionsMatrix adds each of
            // them back on every rebuild.
            _leafGrid.Children.Clear ();
        }

        // basd on computed ranges of i, and j values, make a matrix and lay
        // out all the dots in this matrix.
        private void buildOptionsMatrix ()
        {
            // reset the matrix to start all over
            clearOptionsMatrix ();

            int i;

            // initialize the number of columns
            for (i = 0; i < _numColumns; i++)
            {
                System.Windows.Controls.ColumnDefinition column = new System.Windows.Controls.ColumnDefinition ();

                // if this column contains the zero of the X Axis, 
                // make it the size of the axis        
                if (i == _columnZero)
                {
                    // The axis column is a fixed pixel width rather than a star share.
                    // updateInnerLineThickness later replaces it with the link line thickness.
                    column.Width = new GridLength (BorderThickness.Left, GridUnitType.Pixel);
                }

                _leafGrid.ColumnDefinitions.Add (column);
            }

            // initialize the number of rows
            for (i = 0; i < _numRows; i++)
            {
                RowDefinition row = new RowDefinition ();

                // if this row contains the zero of the Y Axis, 
                // make it the size of the axis
                if (i == _rowZero)
                {
                    row.Height = new GridLength (BorderThickness.Left, GridUnitType.Pixel);
                }

                _leafGrid.RowDefinitions.Add (row);
            }

            // this is the last chance for watermarks because they should be set first,
            // before the dots are added to the matrix
            addWatermarks ();
            addAxisLabels ();

            // add dots to the matrix placeholder - do not add null dots, that represent
            // pixels that do not contain a dot.
            MatrixLeafVisual dot;
            int j;
            int dotRow;
            double normalizedTrueSize;
            foreach (ISimpleNodeVisual plotNode in LeafVisuals)
            {
                dot = plotNode as MatrixLeafVisual;

                // compute value of normalized true value as a linear function of the available value
                // normalization is done and remembered in the visual node so that the size can be
                // recalculated as necessary (when distortion is applied and then reverted)
                normalizedTrueSize = _normalizationSlope * (dot.NodeTrueSize - _maxNodeSize) + 1.0;
                dot.NodeNormalizedSize = normalizedTrueSize;

                // if this point has zero way-overs, add it to the matrix, otherwise skip it
                if ((dot.ColumnIndex >= _minXIndex) && (dot.ColumnIndex <= _maxXIndex) &&
                   (dot.RowIndex >= _minYIndex) && (dot.RowIndex <= _maxYIndex))
                {
                    // add to grid
                    _leafGrid.Children.Add (dot);

                    // adjust for negative indexes
                    j = dot.ColumnIndex - _minXIndex;
                    dotRow = dot.RowIndex - _minYIndex;
                    Grid.SetColumn (dot, j);
                    // Rows are flipped so larger RowIndex values appear higher. WPF grid row 0 is
                    // at the top.
                    Grid.SetRow (dot, _numRows - dotRow - 1);
                }
            } // for each dot in list

            // ensure that the axes are visible
            if (_rowZero > 0 && _rowZero < _numRows)
            {
                _leafGrid.Children.Add (_xaxis);
                Grid.SetColumn (_xaxis, 0);
                Grid.SetColumnSpan (_xaxis, _numColumns);
                Grid.SetRow (_xaxis, _rowZero);
            }

            if (_columnZero > 0 && _columnZero < _numColumns)
            {
                _leafGrid.Children.Add (_yaxis);
                Grid.SetRow (_yaxis, 0);
                Grid.SetRowSpan (_yaxis, _numRows);
                Grid.SetColumn (_yaxis, _columnZero);
            }
        }

        // update current ranges of i and j values based on the x, y and way-over i and j indexes of the current
        // dot
        private void updateMinMaxRange (MatrixLeafVisual dot)
        {
            // update ranges of i and j
            if (dot.ColumnIndex > _maxXIndex)
            {
                _maxXIndex = dot.ColumnIndex;
            }
            if (dot.ColumnIndex < _minXIndex)
            {
                _minXIndex = dot.ColumnIndex;
            }
            if (dot.RowIndex > _maxYIndex)
            {
                _maxYIndex = dot.RowIndex;
            }
            if (dot.RowIndex < _minYIndex)
            {
                _minYIndex = dot.RowIndex;
            }

            // update way-overs
            bool isDotXOverLandMaxXIndex = (dot.MaxXIndex != int.MaxValue)
                && (dot.MaxXIndex > _maxXIndex);
            if (isDotXOverLandMaxXIndex)
            {
                _maxXIndex = dot.MaxXIndex;
            }

            bool isDotYOverLandMaxYIndex = (dot.MaxYIndex != int.MaxValue)
                && (dot.MaxYIndex > _maxYIndex);
            if (isDotYOverLandMaxYIndex)
            {
                _maxYIndex = dot.MaxYIndex;
            }

            // int.MinValue is the matching no-extent marker for the lower bounds.
            bool isDotXUnderLandMinXIndex = (dot.MinXIndex != int.MinValue)
                && (dot.MinXIndex < _minXIndex);
            if (isDotXUnderLandMinXIndex)
            {
                _minXIndex = dot.MinXIndex;
            }

            bool isDotYUnderLandMinYIndex = (dot.MinYIndex != int.MinValue)
                && (dot.MinYIndex < _minYIndex);
            if (isDotYUnderLandMinYIndex)
            {
                _minYIndex = dot.MinYIndex;
            }

        } // updateMinMaxRange

        // update current ranges of node sizes used to normalize sizes in the final matrix sub-layout
        private void updateMinMaxNodeSize (MatrixLeafVisual dot)
        {
            // update ranges of node sizes
            if (dot.NodeTrueSize > _maxNodeSize)
            {
                _maxNodeSize = dot.NodeTrueSize;
            }
            if (dot.NodeTrueSize < _minNodeSize)
            {
                _minNodeSize = dot.NodeTrueSize;
            }
        } // updateMinMaxNodeSize

        // prepare the labels for the watermarks
        private void buildWatermarksVisuals (List<WatermarkDefinition> wms)
        {
            // clean watermark labels - they could have been created for a previous
            // matrix and we only need the ones that were carrefully parsed from the
            // model object.
            _watermarkLabels.Clear ();

            ResizableLabel rlabel;
            foreach (WatermarkDefinition wm in wms)
            {
                rlabel = new ResizableLabel ();
                rlabel.Label.Content = wm.Value;
                rlabel.Label.Foreground = new SolidColorBrush (wm.WmColor);
                rlabel.Label.FontWeight = FontWeights.Bold;
                rlabel.Viewbox.Stretch = Stretch.Uniform;

                // Dictionary.Add throws ArgumentException if two definitions share a Location.
                _watermarkLabels.Add (wm.Location, rlabel);
            }
        }

        // add watermarks if enabled to the matrix so that all the quadrants get added
        private void addWatermarks ()
        {
            // trivial evaluation
            if (_rowZero <= 0 || _rowZero >= _numRows ||
               _columnZero <= 0 || _columnZero >= _numColumns)
            {
                return;
            }

            foreach (KeyValuePair<WatermarkLocation, ResizableLabel> entry in _watermarkLabels)
            {
                switch (entry.Key)
                {
                    // Quad1 is top-right, starting at the y-axis column and covering the rows
                    // above the x axis.
                    case WatermarkLocation.Quad1:
                        Grid.SetColumn (entry.Value.Element, _columnZero);
                        Grid.SetColumnSpan (entry.Value.Element, _numColumns - _columnZero);
                        Grid.SetRow (entry.Value.Element, 0);
                        Grid.SetRowSpan (entry.Value.Element, _rowZero);
                        break;

                    // Quad2 is top-left.
                    case WatermarkLocation.Quad2:
                        Grid.SetColumn (entry.Value.Element, 0);
                        Grid.SetColumnSpan (entry.Value.Element, _columnZero);
                        Grid.SetRow (entry.Value.Element, 0);
                        Grid.SetRowSpan (entry.Value.Element, _rowZero);
                        break;

                    // Quad3 is bottom-left, starting at the x-axis row.
                    case WatermarkLocation.Quad3:
                        Grid.SetColumn (entry.Value.Element, 0);
                        Grid.SetColumnSpan (entry.Value.Element, _columnZero);
                        Grid.SetRow (entry.Value.Element, _rowZero);
                        Grid.SetRowSpan (entry.Value.Element, _numRows - _rowZero);
                        break;

                    // Quad4 is bottom-right.
                    case WatermarkLocation.Quad4:
                        Grid.SetColumn (entry.Value.Element, _columnZero);
                        Grid.SetColumnSpan (entry.Value.Element, _numColumns - _columnZero);
                        Grid.SetRow (entry.Value.Element, _rowZero);
                        Grid.SetRowSpan (entry.Value.Element, _numRows - _rowZero);
                        break;

                    case WatermarkLocation.HalfLeft:
                        Grid.SetColumn (entry.Value.Element, 0);
                        Grid.SetColumnSpan (entry.Value.Element, _columnZero);
                        Grid.SetRow (entry.Value.Element, 0);
                        Grid.SetRowSpan (entry.Value.Element, _numRows);
                        break;

                    case WatermarkLocation.HalfRight:
                        Grid.SetColumn (entry.Value.Element, _columnZero);
                        Grid.SetColumnSpan (entry.Value.Element, _numColumns - _columnZero);
                        Grid.SetRow (entry.Value.Element, 0);
                        Grid.SetRowSpan (entry.Value.Element, _numRows);
                        break;

                    case WatermarkLocation.HalfTop:
                        Grid.SetColumn (entry.Value.Element, 0);
                        Grid.SetColumnSpan (entry.Value.Element, _numColumns);
                        Grid.SetRow (entry.Value.Element, 0);
                        Grid.SetRowSpan (entry.Value.Element, _rowZero);
                        break;

                    case WatermarkLocation.HalfBottom:
                        Grid.SetColumn (entry.Value.Element, 0);
                        Grid.SetColumnSpan (entry.Value.Element, _numColumns);
                        Grid.SetRow (entry.Value.Element, _rowZero);
                        Grid.SetRowSpan (entry.Value.Element, _numRows - _rowZero);
                        break;

                    case WatermarkLocation.Center:
                    // Any unrecognised location spans the whole grid.
                    default:
                        Grid.SetColumn (entry.Value.Element, 0);
                        Grid.SetColumnSpan (entry.Value.Element, _numColumns);
                        Grid.SetRow (entry.Value.Element, 0);
                        Grid.SetRowSpan (entry.Value.Element, _numRows);
                        break;
                }

                _leafGrid.Children.Add (entry.Value.Element);
            }
        }

        /// <summary>
        /// This method should be overriden if the visual has attributes that rely on line thickness from
        /// the link scheme (axis, etc.)
        /// </summary>
        /// <param name="thickness">Line thickness to set.</param>
        override protected void updateInnerLineThickness (double thickness)
        {
            // call base class
            base.updateInnerLineThickness (thickness);

            // update axis, if they are available
            if (_leafGrid != null)
            {
                // update column thickness
                if (_columnZero >= 0 && _columnZero < _leafGrid.ColumnDefinitions.Count)
                {
                    // The index is checked against the current definitions because this can run
                    // before the matrix is built.
                    _leafGrid.ColumnDefinitions[_columnZero].Width =
                        new GridLength (thickness, GridUnitType.Pixel);
                }
                // update row thickness
                if (_rowZero >= 0 && _rowZero < _leafGrid.RowDefinitions.Count)
                {
                    _leafGrid.RowDefinitions[_rowZero].Height =
                        new GridLength (thickness, GridUnitType.Pixel);
                }
            }
        }

        /// <summary>
        /// This method should be overriden if the visual has attributes that rely on line color from
        /// the link scheme (axis, etc.)
        /// </summary>
        /// <param name="brush">Line color to set.</param>
        override protected void updateInnerLineColor (Brush brush)
        {
            // call base class
            base.updateInnerLineColor (brush);

            // update axis, if they are available
            _xaxis.Background = brush;
            _yaxis.Background = brush;
        }

    } // class MatrixNodeVisual
} // ns
