/*
 * Draws a node as one non-clickable rectangle filled with the node's background color, stroked
 * either in the same color or in a brighter variant. applyProperties reads model properties to
 * choose the border mode and to copy per-node lookup values for a numeric Y position, a string X
 * position and a size. The base tooltip is detached, and alerts are drawn as a glow on the
 * rectangle.
 */
using System;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using Common.utilities;
using CommonWPF;
using NodeLinkChart.Model;

namespace NodeLinkChart.Visual.ClusterChart
{
    class StackedHistoLeafVisual : BareNodeVisual
    {
        private bool _useDynamicBorderColor;
        private Rectangle _box;

        public double NodeTrueSize { get; set; }
        public double YPos { get; private set; }
        public string XPos { get; private set; }

        public int MinXIndex { get; private set; }
        public int MaxXIndex { get; private set; }
        public int MinYIndex { get; private set; }
        public int MaxYIndex { get; private set; }

        public StackedHistoLeafVisual(INodeLinkElement element, string parentNodeKey, INodeRenderProvider nodeRenderProvider)
            : base(element, parentNodeKey, nodeRenderProvider)
        {
            Background = new SolidColorBrush(Colors.Transparent);
            Clickable = false;

            // Creates _box before anything touches it; the first stroke is plain because
            // _useDynamicBorderColor is still false until applyProperties runs.
            initializeVisual();
            ToolTipService.SetShowDuration(this, 3600000);
            // The index bounds start at the full Int32 range, leaving them unbounded.
            MaxXIndex = Int32.MaxValue;
            MaxYIndex = Int32.MaxValue;
            MinXIndex = Int32.MinValue;
            MinYIndex = Int32.MinValue;

            // Size stays 1 unless applyProperties finds a nodesizevalue column for this element.
            NodeTrueSize = 1;

            // Unhooks the tooltip handlers and clears ToolTip, so this visual shows no tooltip.
            _tooltip.Opened -= OnTooltipOpened;
            _tooltip.Closed -= OnTooltipClosed;
            ToolTip = null;
        }


        private void initializeVisual()
        {
            _box = new Rectangle();
            Content = _box;

            updateVisualColour();
        }

        /// <summary>
        /// The base updates the background first, then the box is repainted from the new color.
        /// </summary>
        protected override void onBackgroundColorChanged()
        {
            base.onBackgroundColorChanged();

            updateVisualColour();
        }

        private void updateVisualColour()
        {
            _box.Fill = BackgroundColorBrush;

            if (_useDynamicBorderColor)
            {
                HSVColor c = new HSVColor(BackgroundColor);
                // Moves only the HSV value halfway toward 1.0; hue and saturation are kept.
                c.Value = ColourUtilities.lerp(c.Value, 1.0, 0.5);
                _box.Stroke = new SolidColorBrush((Color)c);

            }
            else
            {
                _box.Stroke = new SolidColorBrush(BackgroundColor);
            }
        }

        public override bool IsSimple
        {
            get { return true; }
        }

        public override void applyProperties(BaseVisualModel model)
        {
            base.applyProperties(model);

            RootModel nodeModel = model.Model.MainModel;

            INodeLinkElement element = getElement();
            
            /// Read additional properties
            object val;

            if (model.getPropertyValue("dynamicbordercolor", out val))
            {
                _useDynamicBorderColor = (bool)val;
            }

            // Each position or size is read only when its property is set and the column exists
            // for this element; otherwise the previous value remains (YPos 0, XPos null,
            // NodeTrueSize 1).
            if (model.getPropertyValue("nodeypositionvalue", out val) && LookupTableProvider.ColumnExists(element, val.ToString()))
            {
                double size = 0;
                LookupTableProvider.GetDataValue(element, val.ToString(), ref size);

                YPos= (double)size;
            }
            if (model.getPropertyValue("nodexpositionvalue", out val) && LookupTableProvider.ColumnExists(element, val.ToString()))
            {
                string size = "";
                LookupTableProvider.GetDataValue(element, val.ToString(), ref size);

                XPos = (string)size;
            }

            if (model.getPropertyValue("nodesizevalue", out val) && LookupTableProvider.ColumnExists(element, val.ToString()))
            {
                double size = 0;
                LookupTableProvider.GetDataValue(element, val.ToString(), ref size);

                NodeTrueSize = (double)size;
            }

        }

        protected override void updateAlertVisuals()
        {
            if (_box != null)
            {
                // The null check covers calls made before _box exists; with no active alert color
                // the effect is cleared.
                _box.Effect = ActiveAlertColor == null ? null : BareNodeVisual.createGlow(ActiveAlertColor ?? Colors.White, 10, 2, this);
            }
        }

    }
}
