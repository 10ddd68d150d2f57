/*
 * Cluster variant of the intermediate node. It turns on clicking, border highlight and collapsing,
 * and draws a plus or minus glyph over the square joint to show whether the cluster is collapsed.
 * The glyphs are built once in the constructor, sized from the joint and kept in step with it by
 * the updateJointSize override, while onCollapsedChanged swaps which one is visible. Measuring
 * reports the joint and the title label together, so layout leaves room for the label stacked with
 * the joint.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace NodeLinkChart.Visual
{
    internal class ClusterIntermediateNodeVisual : IntermediateNodeVisual
    {
        private Polygon _plus = new Polygon();
        private Polygon _minus = new Polygon();

        public ClusterIntermediateNodeVisual(Model.INodeLinkElement element, String parentNodeKey, INodeRenderProvider nodeRenderProvider)
            : base(element, parentNodeKey, nodeRenderProvider)
        {
            // The base constructor turns highlighting off; these flags turn it back on so that
            // hovering over the joint highlights its border.
            Clickable = true;
            AllowHilight = true;
            // A transparent background replaces the base's translucent dark label background.
            _titleLabel.Background = Brushes.Transparent;
            // Must run after the base constructor has created the joint and canvas and set the
            // joint's size, because the glyph sizes are taken from the joint.
            initShape();
            IsCollapsible = true;
        }

        public override void cleanUp()
        {
            base.cleanUp();
        }


        private void initShape()
        {
            // Plus outline on a 3 by 3 grid with bars 0.5 wide, traced from the inner top-left
            // corner. Stretch.Uniform scales it to the set width and height, so only the
            // proportions matter.
            PointCollection points = new PointCollection();
            points.Add(new Point(1.25, 1.25));
            points.Add(new Point(1.25, 0));
            points.Add(new Point(1.75, 0));
            points.Add(new Point(1.75, 1.25));
            points.Add(new Point(3, 1.25));
            points.Add(new Point(3, 1.75));
            points.Add(new Point(1.75, 1.75));
            points.Add(new Point(1.75, 3));
            points.Add(new Point(1.25, 3));
            points.Add(new Point(1.25, 1.75));
            points.Add(new Point(0, 1.75));
            points.Add(new Point(0, 1.25));

            _plus.Points = points;
            _plus.Fill = new SolidColorBrush(Colors.Black);
            _plus.Stretch = Stretch.Uniform;
            _plus.Stroke = Brushes.Transparent;
            _plus.HorizontalAlignment = HorizontalAlignment.Stretch;
            _plus.VerticalAlignment = VerticalAlignment.Stretch;
            // The glyph is inset 3 pixels on each side of the joint. With the default 20-pixel
            // joint it is 14 by 14 at offset (3,3).
            _plus.Height = _joint.Height - 6;
            _plus.Width = _joint.Width - 6;
            // Initial visibility follows the current collapsed state: the plus shows when
            // collapsed and the minus otherwise.
            _plus.Visibility = this.Collapsed ? Visibility.Visible : Visibility.Collapsed;
            Canvas.SetTop(_plus, 3);
            Canvas.SetLeft(_plus, 3);
            // Hit testing is off so that mouse enter and leave still reach the joint underneath
            // and drive the border highlight.
            _plus.IsHitTestVisible = false;

            points = new PointCollection();
            // A single horizontal bar, 3 wide and 0.5 thick, scaled the same way as the plus.
            points.Add(new Point(0, 1));
            points.Add(new Point(3, 1));
            points.Add(new Point(3, 1.5));
            points.Add(new Point(0, 1.5));

            _minus.Points = points;
            _minus.Fill = new SolidColorBrush(Colors.Black);
            _minus.Stretch = Stretch.Uniform;
            _minus.Stroke = Brushes.Transparent;
            _minus.HorizontalAlignment = HorizontalAlignment.Stretch;
            _minus.VerticalAlignment = VerticalAlignment.Stretch;
            _minus.Height = _joint.Height - 6;
            _minus.Width = _joint.Width - 6;
            _minus.Visibility = this.Collapsed ? Visibility.Collapsed : Visibility.Visible;
            Canvas.SetTop(_minus, 3);
            Canvas.SetLeft(_minus, 3);
            _minus.IsHitTestVisible = false;

            _canvas.Children.Add(_plus);
            _canvas.Children.Add(_minus);
        }

        /// <summary>
        /// Changes the label's visibility directly, without updating the flag that ShowLabel
        /// stores.
        /// </summary>
        public Visibility TitleVisibility
        {
            get { return _titleLabel.Visibility; }
            set
            {
                if (_titleLabel.Visibility != value)
                {
                    _titleLabel.Visibility = value;
                    
                }

            }
        }

        /// <summary>
        /// The plus shows while collapsed and the minus while expanded.
        /// </summary>
        protected override void onCollapsedChanged(Boolean isCollapsed)
        {
            if (isCollapsed)
            {
                _minus.Visibility = Visibility.Collapsed;
                _plus.Visibility = Visibility.Visible;
            }
            else
            {
                _minus.Visibility = Visibility.Visible;
                _plus.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// After the base resizes the joint, both glyphs are resized to the joint's height minus 6,
        /// so they stay square.
        /// </summary>
        protected override void updateJointSize()
        {
            base.updateJointSize();
            _minus.Height = _joint.Height - 6;
            _minus.Width = _joint.Height - 6;
            _plus.Height = _joint.Height - 6;
            _plus.Width = _joint.Height - 6;
        }
        /// <summary>
        /// Returns the combined size with the label stacked on the joint: the heights add, and the
        /// wider of the two sets the width. Example: a 20 by 20 joint and a 40 by 15 label give 40
        /// by 35.
        /// </summary>
        public Size getNodeSizeWithLabel()
        {
            // Get the size of node and label
            Size nodeSize = _joint.DesiredSize;
            Size labelSize = _titleLabel.DesiredSize;

            // Add the total height
	        nodeSize.Height = nodeSize.Height + labelSize.Height;

            // Add the total width
            nodeSize.Width = Math.Max(labelSize.Width, nodeSize.Width);
            return nodeSize;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The base measure still runs because it positions the title label; its own result is
            // replaced by the combined size.
            base.MeasureOverride(constraint);
            return getNodeSizeWithLabel();            
        }
    }
}
