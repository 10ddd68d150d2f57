/*
 * ArrowsVisual draws two identical translucent grey arrows in a grid of six equal columns, placing
 * them in the second and fifth. Each arrow scales uniformly to its column, with empty columns on
 * either side and between them. createShape builds a new polygon on every call, because a WPF
 * element can have only one parent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;


namespace NodeLinkChart.Visual.PearlChart
{
    public class ArrowsVisual : UserControl
    {
        public ArrowsVisual()
        {
            Shape arrowLeft = createShape();
            Shape arrowRight = createShape();

            Grid controlGrid = new Grid();
            controlGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
            controlGrid.VerticalAlignment = VerticalAlignment.Stretch;
            // Six equal star-sized columns, each one sixth of the width; the arrows go in columns
            // 1 and 4.
            controlGrid.ColumnDefinitions.Add(new ColumnDefinition());
            controlGrid.ColumnDefinitions.Add(new ColumnDefinition());
            controlGrid.ColumnDefinitions.Add(new ColumnDefinition());
            controlGrid.ColumnDefinitions.Add(new ColumnDefinition());
            controlGrid.ColumnDefinitions.Add(new ColumnDefinition());
            controlGrid.ColumnDefinitions.Add(new ColumnDefinition());
            controlGrid.Children.Add(arrowLeft);
            controlGrid.Children.Add(arrowRight);
            Grid.SetColumn(arrowLeft, 1);
            Grid.SetColumn(arrowRight, 4);

            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
            Content = controlGrid;
        }

        /// <summary>
        /// Seven points outline a right-pointing arrow in a 6×6 box. The tip is at (6,3), the head
        /// spans x 3 to 6 at full height, and the shaft runs from x 0 to 3 between y 1 and 5. Both
        /// arrows share this outline, so both point right.
        /// </summary>
        private Shape createShape()
        {
            PointCollection arrowPoints = new PointCollection();
            arrowPoints.Add(new Point(6, 3));
            arrowPoints.Add(new Point(3, 6));
            arrowPoints.Add(new Point(3, 5));
            arrowPoints.Add(new Point(0, 5));
            arrowPoints.Add(new Point(0, 1));
            arrowPoints.Add(new Point(3, 1));
            arrowPoints.Add(new Point(3, 0));

            // Uniform stretch keeps the 6×6 proportions while filling the cell, less the 2-unit
            // margin. Alpha 128 of 255 makes the grey fill roughly half transparent.
            return new Polygon
            {
                Points = arrowPoints,
                Fill = new SolidColorBrush(Color.FromArgb(128, 128, 128, 128)),
                Stretch = Stretch.Uniform,
                Stroke = Brushes.Transparent,
                StrokeThickness = 2,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Margin = new Thickness(2)
            };
        }
    }
}
