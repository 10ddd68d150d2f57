/*
 * Draws a link as a white line one pixel wide. The base class takes the shape from initVisual, and
 * setStart and setEnd move its two endpoints. A NaN coordinate is refused with a return of false
 * and leaves the old point in place.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Effects;
using NodeLinkChart.Model;

namespace NodeLinkChart.Visual
{
    public class BaseLinkVisual : BareLinkVisual
    {
        private Line _lineVisual;

        public BaseLinkVisual(INodeLinkElement element, String parentNodeKey, ISimpleNodeVisual source, ISimpleNodeVisual target)
            : base(element, parentNodeKey, source, target)
        {
        }

        /// <summary>
        /// setStart and setEnd use the field set here, so they need initVisual to have run first.
        /// </summary>
        protected override Shape initVisual()
        {
            _lineVisual = new Line();
            _lineVisual.Stroke = new SolidColorBrush(System.Windows.Media.Colors.White);
            _lineVisual.StrokeThickness = 1;
            return _lineVisual;
        }

        public override bool setStart(double x, double y)
        {
            if (Double.IsNaN(x) || Double.IsNaN(y))
            {
                return false;
            }
            _lineVisual.X1 = x;
            _lineVisual.Y1 = y;
            return true;
        }

        public override bool setEnd(double x, double y)
        {
            if (Double.IsNaN(x) || Double.IsNaN(y))
            {
                return false;
            }
            _lineVisual.X2 = x;
            _lineVisual.Y2 = y;
            // Only setEnd asks for a redraw explicitly.
            _lineVisual.InvalidateVisual();
            return true;
        }

        public override void cleanUp()
        {
            base.cleanUp();
        }
    }
}
