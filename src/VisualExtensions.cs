/*
 * Adds an extension method that walks a WPF element's visual tree depth-first and lazily yields
 * each descendant of type T, not including the starting element itself.
 */
using System.Collections.Generic;
using System.Windows;

namespace BoruSatisProgrami
{
    public static class VisualExtensions
    {
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject depObj) where T : DependencyObject
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(depObj, i);
                if (child is T tChild)
                {
                    yield return tChild;
                }
                // Recursion continues below a match, so nested T elements are also yielded; a
                // child's descendants come before its next sibling.
                foreach (var childOfChild in child.FindVisualChildren<T>())
                {
                    yield return childOfChild;
                }
            }
        }
    }
}
