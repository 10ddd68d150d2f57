/*
 * Hosts one framework element, such as an expander button, as the only visual child of an adorner
 * over another element, and places it in one of nine anchor cells around the adorned element's
 * bounds. The constructor registers the child, measure sizes it, and arrange works out its offset
 * from the position and placement values. SetLayer adds the adorner to an adorner layer, and
 * RemoveLayer takes it out again and detaches the child.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace NodeLinkChart.Adorners
{
    /// <summary> Adorner, that allows to show a control (i.e. expander button) on the top of every item.</summary>
    class ControlAdorner : Adorner
    {
        private AdornerLayer _layer;
        private readonly FrameworkElement _adorningElement;
        private readonly AdornerPlacement _placement;
        private readonly AdornerPosition _position;
        private readonly bool _clipToElement;


        /// <summary> Initializes a new instance of the <see cref="ControlAdorner" /> class.</summary>
        /// <param name="adornedElement"> The adorned element.</param>
        /// <param name="adorningElement"> The adorning element (i.e. button).</param>
        /// <param name="position"> The position of the adorning element.</param>
        /// <param name="placement"> The placement of the adorning element.</param>
        public ControlAdorner(FrameworkElement adornedElement, FrameworkElement adorningElement, AdornerPosition position, AdornerPlacement placement, bool clipToElement)
            : base(adornedElement)
        {
            _adorningElement = adorningElement;
            // Registering the element as a visual child is what lets it render and receive input.
            // The child count and the child accessor below must agree with this single child.
            if (adorningElement != null)
                AddVisualChild(adorningElement);

            _position = position;
            _placement = placement;
            _clipToElement = clipToElement;
        }

        protected override int VisualChildrenCount
        {
            get { return _adorningElement == null ? 0 : 1; }
        }

        protected override System.Windows.Media.Visual GetVisualChild(int index)
        {
            if (index == 0 && _adorningElement != null)
                return _adorningElement;
            return base.GetVisualChild(index);
        }

        /// <summary>
        /// The element is measured against the whole available size and its desired size is
        /// reported. With no element, the adorner claims all of the available space.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (_adorningElement != null)
            {
                _adorningElement.Measure(availableSize);
                return _adorningElement.DesiredSize;
            }
            return availableSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (_adorningElement != null)
            {
                var position = new Point();
                // The position's integer value minus one is read as a cell in a three-by-three
                // grid. The remainder by 3 gives the column (0 left, 1 centre, 2 right), and
                // division by 3 gives the row (0 top, 1 middle, 2 bottom).
                var direction = (int)_position - 1;

                var adornedBounds = VisualTreeHelper.GetContentBounds(AdornedElement);
                var adornerBounds = VisualTreeHelper.GetContentBounds(_adorningElement);

                if (adornedBounds.IsEmpty) adornedBounds = VisualTreeHelper.GetDescendantBounds(AdornedElement);
                if (adornerBounds.IsEmpty) adornerBounds = VisualTreeHelper.GetDescendantBounds(_adorningElement);

                Size desiredSize = _adorningElement.DesiredSize;// measured size
                // The arranged size replaces the bounds read above, so the offsets below use the
                // same width and height the element is finally arranged with.
                adornerBounds = new Rect(0, 0, desiredSize.Width, desiredSize.Height);// arranged size

                // Each axis moves by half a step per cell index, so the element sits flush with
                // the near edge, centred, or flush with the far edge. Example: with an adorned
                // width of 100 and an element width of 20, column 2 gives X = 100 - 20 = 80 and
                // column 1 gives 40.
                position.X = (direction % 3) / 2.0 * adornedBounds.Width - (direction % 3) / 2.0 * adornerBounds.Width;
                position.Y = (direction / 3) / 2.0 * adornedBounds.Height - (direction / 3) / 2.0 * adornerBounds.Height;

                // Outside placement pushes an edge cell one full element size past the adorned
                // bounds on one axis, while the centre column or row stays put. Continuing the
                // example, column 2 becomes X = 100 and column 0 becomes X = -20.
                if (_placement == AdornerPlacement.OutHorizontally)
                    switch (direction % 3)
                    {
                        case 0: position.X -= adornerBounds.Width; break;
                        case 2: position.X += adornerBounds.Width; break;
                    }
                else if (_placement == AdornerPlacement.OutVertically)
                    switch (direction / 3)
                    {
                        case 0: position.Y -= adornerBounds.Height; break;
                        case 2: position.Y += adornerBounds.Height; break;
                    }

                _adorningElement.Arrange(new Rect(position, _adorningElement.DesiredSize));
            }

            return finalSize;
        }

        /// <summary>
        /// Stores the layer so that RemoveLayer can undo the add.
        /// </summary>
        public void SetLayer(AdornerLayer layer)
        {
            _layer = layer;
            _layer.Add(this);
        }

        public void RemoveLayer()
        {
            // Does nothing unless SetLayer ran first. Besides leaving the layer, the adorning
            // element is detached as a visual child so that it no longer has this adorner as its
            // parent.
            if (_layer != null)
            {
                
                _layer.Remove(this);
                RemoveVisualChild (_adorningElement);
            }
        }
    }
}
