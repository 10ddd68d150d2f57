/*
 * Keeps a grid's column widths in step with its size. The constructor hooks the grid's Loaded and
 * SizeChanged events to resizeColumns, and it hooks header drag starts to a check that can cancel
 * the drag. In resizeColumns, each fixed column takes its fixed width out of the available width.
 * The rest is then split evenly over the enabled columns that are not fixed. Disabled
 * DataGridViewColumns are left alone, so the 0 width the column gave itself stays.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace JalvoRa.DataGridView.LayoutManager
{
    /// <summary>
    /// Lays out a grid's columns: fixed columns keep their fixed width and the other enabled
    /// columns share what is left, whenever the grid loads or changes size. Dragging a header
    /// edge is refused for fixed columns, and for every column while the grid's CanResizeColumns
    /// is false.
    /// </summary>
    public class DataGridViewLayoutManager
    {
        private readonly DataGridView _grid;

        public DataGridViewLayoutManager(DataGridView grid)
        {
            _grid = grid;
            _grid.Loaded += delegate { resizeColumns(); };
            _grid.SizeChanged += delegate { resizeColumns(); };
            // Passing true registers the handler for drags that are already marked handled, so the
            // check runs even when the header has handled the event itself.
            _grid.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(thumbDragStarted), true);
        }

        private void resizeColumns()
        {
            GridView view = _grid.View as GridView;
            if (view == null)
            {
                return;
            }

            ScrollViewer scrollViewer = CommonWPF.WPFUtils.GetVisualChild<ScrollViewer>(_grid);
            // ViewportWidth leaves out a vertical scrollbar. ActualWidth is the fallback when no
            // ScrollViewer is found or its viewport is still 0 before layout.
            double remaining = scrollViewer != null && scrollViewer.ViewportWidth > 0 ? scrollViewer.ViewportWidth : _grid.ActualWidth;
            int shared = 0;
            foreach (GridViewColumn column in view.Columns)
            {
                double? fixedWidth = FixedColumn.GetFixedWidth(column);
                if (fixedWidth.HasValue)
                {
                    column.Width = fixedWidth.Value;
                    remaining -= fixedWidth.Value;
                }
                else if (isEnabled(column))
                {
                    shared++;
                }
            }

            if (shared == 0)
            {
                return;
            }
            // With a 500 wide viewport, one 100 fixed column and two shared columns, each shared
            // column gets 200. If the fixed widths exceed the viewport, the negative remainder is
            // clamped to 0.
            double width = System.Math.Max(0, remaining / shared);
            foreach (GridViewColumn column in view.Columns)
            {
                if (!FixedColumn.IsFixedColumn(column) && isEnabled(column))
                {
                    column.Width = width;
                }
            }
        }

        private static bool isEnabled(GridViewColumn column)
        {
            DataGridViewColumn gridColumn = column as DataGridViewColumn;
            // A plain GridViewColumn has no IsEnabled, so it always counts as enabled and always
            // gets a share.
            return gridColumn == null || gridColumn.IsEnabled;
        }

        private void thumbDragStarted(object sender, DragStartedEventArgs e)
        {
            Thumb thumb = e.OriginalSource as Thumb;
            // Only a Thumb templated into a GridViewColumnHeader, that is a header's resize
            // gripper, is checked; other thumbs in the grid pass through.
            GridViewColumnHeader header = thumb == null ? null : thumb.TemplatedParent as GridViewColumnHeader;
            if (header == null)
            {
                return;
            }
            if (!_grid.CanResizeColumns || FixedColumn.IsFixedColumn(header.Column))
            {
                thumb.CancelDrag();
            }
        }
    }
}
