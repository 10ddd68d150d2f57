/*
 * Draws one leaf of a matrix-style cluster chart as a circle centred in its area. applyProperties
 * reads a tooltip and column names from the model, and through LookupTableProvider it pulls this
 * element's column index, row index and size, plus the min and max index bounds. ArrangeOverride
 * sizes the circle as NodeNormalizedSize times the smaller side, and the alert state adds or
 * removes a glow on the circle.
 */
using System;
using System.Linq;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Effects;
using NodeLinkChart.Model;
using NodeLinkChart.Model.ClusterChart;

namespace NodeLinkChart.Visual.ClusterChart
{
    public class MatrixLeafVisual : BareNodeVisual
    {
        protected INodeLinkElement _element;
        private String _parentNodeKey;
        private Ellipse _oval;
        /// <summary>
        /// Subclasses that override createOval or initializeVisual reach the circle through this
        /// property.
        /// </summary>
        protected Ellipse oval { get { return _oval; } }

        //True size of node, based on data
        public double NodeTrueSize { get; private set; }

        //Normalized Node Size represents the percentage (as decimal) of the 
        //smaller dimension between the width and height this node should take up.
        public double NodeNormalizedSize { get; set; }

        public int ColumnIndex { get; private set; }
        public int RowIndex { get; private set; }

        public int MinXIndex { get; private set; }
        public int MaxXIndex { get; private set; }
        public int MinYIndex { get; private set; }
        public int MaxYIndex { get; private set; }

        public MatrixLeafVisual(NodeLinkChart.Model.INodeLinkElement element, String parentNodeKey, INodeRenderProvider nodeRenderProvider)
            : base(element, parentNodeKey, nodeRenderProvider)
        {
            Clickable = false;
            _element = element;
            _parentNodeKey = parentNodeKey;
            // createOval is virtual and is called from the constructor, so a subclass override
            // runs before that subclass's own constructor body.
            _oval = createOval();
            // The red fill lasts until a background color change replaces it with
            // BackgroundColorBrush.
            _oval.Fill = new SolidColorBrush(Colors.Red);
            this.Background = new SolidColorBrush(Colors.Transparent);
            initializeVisual();
            // The tooltip stays up for 3,600,000 ms, which is one hour.
            ToolTipService.SetShowDuration(this, 3600000);
            // The bounds start as the full int range, meaning no limit until the model sets them.
            MaxXIndex = int.MaxValue;
            MaxYIndex = int.MaxValue;
            MinXIndex = int.MinValue;
            MinYIndex = int.MinValue;
        }

        protected virtual void initializeVisual()
        {
            _oval.HorizontalAlignment = HorizontalAlignment.Center;
            _oval.VerticalAlignment = VerticalAlignment.Center;
            Content = _oval;
        }

        protected virtual Ellipse createOval()
        {
            return new Ellipse();
        }

        protected override void onBackgroundColorChanged()
        {
            base.onBackgroundColorChanged();
            // _oval can still be null if this runs before the constructor has assigned it.
            if (_oval != null)
                _oval.Fill = BackgroundColorBrush;
        }

        public override void applyProperties(NodeLinkChart.Model.BaseVisualModel model)
        {
            base.applyProperties(model);
            RootModel mainModel = model.Model.MainModel;
            Object tmpObj;
            INodeLinkElement element = getElement();
            if (model.getPropertyValue<Object>("tooltip", out tmpObj))
            {
                // Placeholders in the tooltip are filled through ReplaceText with this element and
                // its lookup table.
                this.ToolTip = model.Model.MainModel.ReplaceText(tmpObj.ToString(), getElement()
                               , this.LookupTable, true);
            }

            // The property value names a data column. If that column does not exist for this
            // element, ColumnIndex keeps its previous value.
            if (model.getPropertyValue<Object>("nodexpositionvalue", out tmpObj)
                && LookupTableProvider != null && LookupTableProvider.ColumnExists(element, tmpObj.ToString()))
            {
                int data = 0;
                LookupTableProvider.GetDataValue<int>(element, tmpObj.ToString(), ref data);
                ColumnIndex = data;
            }

            if (model.getPropertyValue<Object>("nodeypositionvalue", out tmpObj)
                && LookupTableProvider != null && LookupTableProvider.ColumnExists(element, tmpObj.ToString()))
            {
                int data = 0;
                LookupTableProvider.GetDataValue<int>(element, tmpObj.ToString(), ref data);
                RowIndex = data;
            }

            double tmpDbl;
            if (model.getPropertyValue<Object>("nodesizevalue", out tmpObj)
                && LookupTableProvider != null && LookupTableProvider.ColumnExists(element, tmpObj.ToString()))
            {
                double data = 0d;
                LookupTableProvider.GetDataValue<double>(element, tmpObj.ToString(), ref data);
                NodeTrueSize = data;
                // The normalized size starts equal to the raw data value, so a value of 0.25 draws
                // a circle across a quarter of the smaller side. Any rescaling has to go through
                // the public setter before arrange.
                NodeNormalizedSize = data;
            }
            if (model.getPropertyValue<Double>("minxposition", out tmpDbl))
            {
                // The double is truncated toward zero, so 3.9 becomes 3.
                MinXIndex = (int)tmpDbl;
            }
            if (model.getPropertyValue<Double>("maxxposition", out tmpDbl))
            {
                int val = (int)tmpDbl;
                // A max below the min is replaced by min plus 100. For example, a min of 50 with a
                // max of 10 gives a max of 150.
                if(val < MinXIndex)
                {
                    val = MinXIndex + 100;
                }
                MaxXIndex = val;
            }
            if (model.getPropertyValue<Double>("minyposition", out tmpDbl))
            {
                MinYIndex = (int)tmpDbl;
            }
            if (model.getPropertyValue<Double>("maxyposition", out tmpDbl))
            {
                int val = (int)tmpDbl;
                if (val < MinYIndex)
                {
                    val = MinYIndex + 100;
                }
                MaxYIndex = val;
            }
        }

        public override bool IsSimple
        {
            get { return true; }
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // Under infinite bounds the circle keeps its previous size.
            if ((!Double.IsInfinity(arrangeBounds.Width)) && (!Double.IsInfinity(arrangeBounds.Height)))
            {
                double smaller = Math.Min(arrangeBounds.Height, arrangeBounds.Width);
                _oval.Height = NodeNormalizedSize * smaller;
                _oval.Width = NodeNormalizedSize * smaller;
            }
            return base.ArrangeOverride(arrangeBounds);
        }

        protected override void updateAlertVisuals()
        {
            if (_oval != null)
            {
                if (ActiveAlertColor == null)
                    _oval.Effect = null;
                else
                    _oval.Effect = BareNodeVisual.createGlow(ActiveAlertColor ?? Colors.White, 10, 2, this);
            }
        }
    }
}
