using System.Windows;

namespace NodeLinkChart.Layout
{
    public class LayoutHelper
    {
        /// <summary>
        /// Grows source to include toAdd. An empty source takes over toAdd,
        /// an empty toAdd leaves source unchanged.
        /// </summary>
        public static void union(ref Rect source, Rect toAdd)
        {
            // A rect with zero width and height counts as empty whatever its position, so its X
            // and Y are replaced.
            if (source.Width == 0 && source.Height == 0)
            {
                source.X = toAdd.X;
                source.Y = toAdd.Y;
                source.Width = toAdd.Width;
                source.Height = toAdd.Height;
                return;
            }
            // A toAdd with zero width or height is ignored instead of being unioned as a line or
            // point.
            if (toAdd.Width != 0 && toAdd.Height != 0)
                source.Union(toAdd);
        }
    }
}
