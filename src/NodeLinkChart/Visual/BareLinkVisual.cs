/*
 * Abstract base for a chart link drawn as a single WPF Shape between two node visuals. A subclass
 * builds the shape in initVisual and positions its ends through setStart and setEnd. The base
 * keeps the shape's visibility, stroke colour, dash pattern and thickness in step with the Hidden
 * flag and a visual model. applyProperties records the model's line colour so that a later
 * updateColors call can derive the stroke from it.
 */
using NodeLinkChart.Model;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Media;

namespace NodeLinkChart.Visual
{
    public abstract class BareLinkVisual : ISimpleLinkVisual, ISimpleNodeLinkElementVisual
    {
        private INodeLinkElement element;
        private string parentNodeKey;
        private Shape _linkVisual;

        /// <summary>
        /// Called once from the constructor before any derived constructor body runs, so an
        /// override cannot rely on fields its own constructor sets; the returned shape is the
        /// link's visual from then on.
        /// </summary>
        protected abstract Shape initVisual();

        public ISimpleNodeVisual SourceNode { get; set; }
        public ISimpleNodeVisual TargetNode { get; set; }

        public abstract bool setStart(double x, double y);

        public abstract bool setEnd(double x, double y);

        private bool _hidden = false;
        public BareLinkVisual(INodeLinkElement element, string parentNodeKey, ISimpleNodeVisual source, ISimpleNodeVisual target)
        {
            this.VModel = null;
            this.element = element;
            this.parentNodeKey = parentNodeKey;
            SourceNode = source;
            TargetNode = target;
            _linkVisual = initVisual();
        }

        /// <summary>
        /// Base stroke colour; it is kept apart from the brush so updateColors can derive a new
        /// shade from it after linecolor has replaced it.
        /// </summary>
        private Color _color = Colors.White;

        public BaseVisualModel VModel { get; private set; }

        public bool Hidden
        {
            get { return _hidden; }
            set 
            {
                // Only a real change touches the shape; Collapsed also removes the link from
                // layout, not just from sight.
                if (_hidden != value)
                {
                    _hidden = value;
                    if (_hidden)
                    {
                        _linkVisual.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        _linkVisual.Visibility = Visibility.Visible;
                    }

                }
            }
        }

        public string getKey()
        {
            // A link without an element has no key and yields null instead of throwing.
            if (element == null)
                return null;

            return element.getKey();
        }

        public INodeLinkElement getElement()
        {
            return element;
        }

        public string getParentNodeKey()
        {
            return parentNodeKey;
        }

        public FrameworkElement getVisual()
        {
            return _linkVisual;
        }

        public bool isNode()
        {
            return false;
        }

        public void updateColors(CommonWPF.ColorManager colorManager)
        {
            // With a manager the stroke becomes its mid-foreground variant of _color; without one
            // it is _color itself. Either way a new brush replaces the old stroke.
            if (colorManager != null)
            {
                _linkVisual.Stroke = new SolidColorBrush(colorManager.GetMidForegroundColor(_color));
            }
            else
            {
                _linkVisual.Stroke = new SolidColorBrush(_color);
            }
        }

        public bool Clickable
        {
            get { return false; }
        }

        public virtual void cleanUp()
        {

        }

        public void applyProperties(BaseVisualModel model)
        {
            this.VModel = model;
            // Each property is applied only if the model reports it; a missing one leaves the
            // shape's current value untouched, and the initial locals are overwritten by the out
            // calls anyway.
            Color linecolor = Colors.White;
            if (model.getPropertyValue("linecolor", out linecolor))
            {
                this._color = linecolor;
                this._linkVisual.Stroke = new SolidColorBrush(_color);
            }

            DashStyle linestyle = null;
            if (model.getPropertyValue("linestyle", out linestyle))
            {
                // Only the dash array is copied; the DashStyle's offset is not applied.
                this._linkVisual.StrokeDashArray = linestyle.Dashes;
            }

            double linethickness = 1;
            if (model.getPropertyValue("linethickness", out linethickness))
            {
                this._linkVisual.StrokeThickness = linethickness;
            }
        }
    }
}
