/*
 * Helpers for walking a WPF element tree. GetVisualChild searches descendants depth-first for an
 * element of exactly type T, and TryFindParent climbs ancestors until one can be cast to T.
 * GetParentObject picks each step's parent: for a ContentElement the content parent and then the
 * logical parent, otherwise the logical parent and then the visual parent.
 */
using System.Windows;
using System.Windows.Media;

namespace CommonWPF
{
     class WPFUtils
    {
        public static T GetVisualChild<T>(Visual referenceVisual) where T : Visual
        {
            Visual child = null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(referenceVisual); i++)
            {
                child = VisualTreeHelper.GetChild(referenceVisual, i) as Visual;
                // Matches on exact runtime type, so a subclass of T does not match. Children are
                // visited in index order, and each child's subtree is searched before its next
                // sibling.
                if (child != null && child.GetType() == typeof(T))
                {
                    break;
                }
                else if (child != null)
                {
                    child = GetVisualChild<T>(child) as Visual;
                    if (child != null && child.GetType() == typeof(T))
                    {
                        break;
                    }
                }
            }

            return child as T;
        }

        /// <summary>
        /// Starts from the parent, so child itself is never returned. It uses as T, so any ancestor
        /// derived from T matches, and it returns null once no parent is left.
        /// </summary>
        public static T TryFindParent<T>(DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = GetParentObject(child);

            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            T parent = parentObject as T;
            if (parent != null)
            {
                return parent;
            }
            else
            {
                //use recursion to proceed with next level
                return TryFindParent<T>(parentObject);
            }
        }

        static DependencyObject GetParentObject(DependencyObject child)
        {
            if (child == null) return null;
            ContentElement contentElement = child as ContentElement;

            if (contentElement != null)
            {
                DependencyObject parent = ContentOperations.GetParent(contentElement);
                if (parent != null) return parent;

                FrameworkContentElement fce = contentElement as FrameworkContentElement;
                return fce != null ? fce.Parent : null;
            }
            else
            {
                FrameworkElement lFE = child as FrameworkElement;
                if (lFE != null)
                {
                    DependencyObject parent = lFE.Parent;
                    if (parent != null)
                        return parent;
                }
                return VisualTreeHelper.GetParent(child);
            }
        }

    }
}
