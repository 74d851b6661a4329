using System.Windows;
using System.Windows.Media;

namespace DaltaRen
{
    public static class UIHelper
    {
        /// <summary>
        /// The first descendant of parent of type T whose Name is name, or null. The visual tree
        /// is searched; an element with no visual children yet (content not templated) is
        /// searched through its logical children.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string name) where T : DependencyObject
        {
            if (parent == null) return null;
            int count = parent is Visual || parent is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetChildrenCount(parent) : 0;
            System.Collections.IEnumerable children;
            if (count > 0)
            {
                var list = new DependencyObject[count];
                for (int i = 0; i < count; i++) list[i] = VisualTreeHelper.GetChild(parent, i);
                children = list;
            }
            else
            {
                children = LogicalTreeHelper.GetChildren(parent);
            }
            foreach (object o in children)
            {
                if (!(o is DependencyObject child)) continue;
                if (child is T t && (child as FrameworkElement)?.Name == name) return t;
                T found = FindChild<T>(child, name);
                if (found != null) return found;
            }
            return null;
        }
    }
}
