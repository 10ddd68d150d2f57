/*
 * Steps an IVolumable through its volume levels, returning false when no step is possible in the
 * requested direction.
 */
using System.Windows.Media.Animation;
using System.Windows;

namespace NodeLinkChart.Visual
{
    public static class VolumableHelper
    {
        public static bool Shrink(IVolumable item)
        {
            if (Volume.Tiny == item.CurrentVolumn)
                return false;

            // From Unshown, Shrink tries Small and reads the property back; if the setter did not
            // keep Small, it falls through to Tiny. Any other level, such as Normal, goes straight
            // to Tiny.
            if (Volume.Unshown == item.CurrentVolumn)
            {
                item.CurrentVolumn = Volume.Small;
                if (Volume.Small == item.CurrentVolumn)
                    return true;
            }
            item.CurrentVolumn = Volume.Tiny;

            return true;
        }
        public static bool Grow(IVolumable item)
        {
            if (Volume.Unshown == item.CurrentVolumn)
                return false;
            // Tiny moves to Small if the item keeps it, otherwise on to Normal; every other level
            // goes to Normal.
            if (Volume.Tiny == item.CurrentVolumn)
            {
                item.CurrentVolumn = Volume.Small;
                if (Volume.Small == item.CurrentVolumn)
                    return true;
            }
            item.CurrentVolumn = Volume.Normal;

            return true;
        }




    }
}
