/*
 * Wraps a Label in a Viewbox so the label scales to whatever space the Viewbox is given. Element,
 * which returns the Viewbox, is the object to place in a visual tree.
 */
using System.Windows.Controls;

namespace NodeLinkChart.Visual
{
    public class ResizableLabel
    {
        private Label _label;
        private Viewbox _viewbox;

        public ResizableLabel()
        {
            _label = new Label();
            _viewbox = new Viewbox();
            _viewbox.Child = _label;

            Label = _label;
            Viewbox = _viewbox;
        }

        public Label Label { get; set; }
        public Viewbox Viewbox { get; set; }
        public System.Windows.UIElement Element { get { return Viewbox; } }
    }
}
