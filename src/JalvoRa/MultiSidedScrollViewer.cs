/*
 * Extends ScrollViewer with two dependency properties that record which side each scroll bar
 * should sit on: the vertical bar defaults to Right and the horizontal bar to Bottom. The class
 * only stores these values, so moving the bars is left to whatever template binds to them.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace JalvoRa
{
    internal class MultiSidedScrollViewer : ScrollViewer
    {
        /// <summary>
        /// The default of Right matches the usual ScrollViewer layout, so a viewer with no setting
        /// looks like a plain ScrollViewer.
        /// </summary>
        public static readonly DependencyProperty VerticalScrollBarPositionProperty =
            DependencyProperty.Register("VerticalScrollBarPosition", typeof (VerticalScrollBarPositions),
                                        typeof (MultiSidedScrollViewer),
                                        new PropertyMetadata(VerticalScrollBarPositions.Right));

        public static readonly DependencyProperty HorizontalScrollBarPositionProperty =
            DependencyProperty.Register("HorizontalScrollBarPosition", typeof (HorizontalScrollBarPositions),
                                        typeof (MultiSidedScrollViewer),
                                        new PropertyMetadata(HorizontalScrollBarPositions.Bottom));

        /// <summary>
        /// This wrapper goes through GetValue and SetValue, so styles and bindings set on the
        /// dependency property are seen here too.
        /// </summary>
        public VerticalScrollBarPositions VerticalScrollBarPosition
        {
            get { return (VerticalScrollBarPositions) GetValue(VerticalScrollBarPositionProperty); }
            set { SetValue(VerticalScrollBarPositionProperty, value); }
        }

        public HorizontalScrollBarPositions HorizontalScrollBarPosition
        {
            get { return (HorizontalScrollBarPositions) GetValue(HorizontalScrollBarPositionProperty); }
            set { SetValue(HorizontalScrollBarPositionProperty, value); }
        }

        public enum HorizontalScrollBarPositions
        {
            Top,
            Bottom
        }

        public enum VerticalScrollBarPositions
        {
            Left,
            Right
        }
    }
}
