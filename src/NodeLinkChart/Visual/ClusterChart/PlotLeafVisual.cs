/*
 * A leaf node of the cluster chart, drawn as a filled ellipse centred on a transparent background.
 * applyProperties reads data-driven values from lookup-table columns named in the visual model: a
 * numeric Y position, a string X position and a size that scales the ellipse. It also reads an
 * allowed range of X indices. Background colour changes refill the ellipse, and an active alert
 * colour adds a glow effect to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using NodeLinkChart.Model;

namespace NodeLinkChart.Visual.ClusterChart
{
    public class PlotLeafVisual : BareNodeVisual
    {
        private Ellipse _oval;
#pragma warning disable
        /// <summary>
        /// Gives subclasses read-only access to the ellipse.
        /// </summary>
        protected Ellipse oval { get { return _oval; } }
#pragma warning restore
        private Size _nodeSize;
        /// <summary>
        /// Holds the raw size value as both width and height; unlike NodeNormalizedSize it never
        /// resizes the ellipse.
        /// </summary>
        public double NodeTrueSize
        {
            get { return _nodeSize.Width; }
            private set
            {
                _nodeSize.Width = value;
                _nodeSize.Height = value;
            }
        }
        private double _nodeNormalizedSize;
        public double NodeNormalizedSize
        {
            get { return _nodeNormalizedSize; }
            set
            {
                // Negative sizes are ignored, so both the stored value and the ellipse keep their
                // previous size.
                if (value < 0)
                    return;
                _nodeNormalizedSize = value;
                
                _oval.Height = value;
                _oval.Width = value;
            }
        }
        public double YPos { get; private set; }

        public string XPos { get; private set; }

        public int MinXIndex { get; private set; }
        public int MaxXIndex { get; private set; }

        public PlotLeafVisual(INodeLinkElement element, string parentNodeKey, INodeRenderProvider nodeRenderProvider):base(element, parentNodeKey, nodeRenderProvider)
        {
            Clickable = false;
            // createOval runs before initializeVisual so the virtual layout hook finds _oval
            // already set; the red fill lasts until a background colour change replaces it.
            _oval = createOval();
            _oval.Fill = new SolidColorBrush(Colors.Red);
            Background = new SolidColorBrush(Colors.Transparent);
            initializeVisual();
            // 3600000 ms keeps the tooltip open for an hour.
            ToolTipService.SetShowDuration(this, 3600000);
            // The default range spans all of int until minxposition or maxxposition is supplied.
            MaxXIndex = int.MaxValue;
            MinXIndex = int.MinValue;
            NodeTrueSize = 1;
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
            if (_oval != null)
            {
                // The node's colour is shown as the ellipse fill, not only behind it.
                _oval.Fill = BackgroundColorBrush;
            }
        }

        public override void applyProperties(BaseVisualModel model)
        {
            base.applyProperties(model);
            RootModel mainModel = model.Model.MainModel;
            object objValue;
            INodeLinkElement e = getElement();

            if (model.getPropertyValue("tooltip", out objValue))
            {
                // Placeholders in the tooltip text are resolved against this element and its
                // lookup table.
                this.ToolTip = model.Model.MainModel.ReplaceText(objValue.ToString(), getElement(), LookupTable, true, null);
            }
            double doubleValue;
            // A value is read only when the model names a column, a provider exists and the column
            // exists for this element; otherwise YPos keeps its previous value.
            if (model.getPropertyValue("nodeypositionvalue", out objValue) && LookupTableProvider != null && LookupTableProvider.ColumnExists(e, objValue.ToString()))
            {
                doubleValue = 0;
                LookupTableProvider.GetDataValue(e, objValue.ToString(), ref doubleValue);
                YPos = doubleValue;
            }
            string stringValue;
            if (model.getPropertyValue("nodexpositionvalue", out objValue) && LookupTableProvider != null && LookupTableProvider.ColumnExists(e, objValue.ToString()))
            {
                stringValue = "";
                LookupTableProvider.GetDataValue(e, objValue.ToString(), ref stringValue);
                XPos = stringValue;
            }

            if (model.getPropertyValue("nodesizevalue", out objValue) && LookupTableProvider != null && LookupTableProvider.ColumnExists(e, objValue.ToString()))
            {
                doubleValue = 0;
                LookupTableProvider.GetDataValue(e, objValue.ToString(), ref doubleValue);
                // Both sizes come from the same raw value, but a negative value updates
                // NodeTrueSize while NodeNormalizedSize ignores it and leaves the ellipse
                // unchanged.
                NodeTrueSize = doubleValue;
                NodeNormalizedSize = doubleValue;
            }

            if (model.getPropertyValue("minxposition", out doubleValue))
            {
                // The cast truncates toward zero, e.g. 3.9 becomes 3.
                MinXIndex = (int)doubleValue;
            }
            if (model.getPropertyValue("maxxposition", out doubleValue))
            {
                int val = (int)doubleValue;
                // A maximum below the minimum is replaced by minimum plus 100, e.g. min 50 and max
                // 20 give MaxXIndex 150; minxposition is read first in the same call so the
                // comparison uses it.
                if (val < MinXIndex)
                {
                    val = MinXIndex + 100;
                }
                MaxXIndex = val;
            }
        }

        public override bool IsSimple
        {
            get { return true; }
        }

        protected override void updateAlertVisuals()
        {
            if (_oval != null)
            {
                // With no alert colour the glow is removed; otherwise a glow in the alert colour
                // is applied to the ellipse only.
                if (ActiveAlertColor == null)
                {
                    _oval.Effect = null;
                }
                else
                {
                    _oval.Effect = createGlow(ActiveAlertColor ?? Colors.White, 10, 2, this);
                }
            }
        }
    }
}
