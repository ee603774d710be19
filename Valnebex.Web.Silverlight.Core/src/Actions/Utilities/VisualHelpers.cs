/*
 * Static helpers that locate a VideoMatrix or a named element by walking the visual tree, either
 * up through parents or down through children in depth-first order. The upward searches recurse
 * one parent at a time and return null once a parent is missing or is not a FrameworkElement. The
 * downward searches visit children in index order and return the first match.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Valnebex.Web.Silverlight.Core.Controls;
using Valnebex.Web.Silverlight.Core.Data;

namespace Valnebex.Web.Silverlight.Core.Actions.Utilities
{
    public class VisualHelpers
    {
        // ***
        // *** search UPWARDS ***
        // ***
        public static VideoMatrix FindVideoMatrix(FrameworkElement element)
        {
            // Find the closest VideoMatrix to the referenced element
            if (element is VideoMatrix)
            {
                return element as VideoMatrix;
            }

            // The element passed in is tested before its parents, so calling this on a VideoMatrix
            // returns that matrix itself.
            element = VisualTreeHelper.GetParent(element) as FrameworkElement;
            if (element == null)
            {
                return null;
            }
            
            return FindVideoMatrix(element);
        }

        public static VideoMatrix FindVideoMatrix(FrameworkElement element, string sVideoMatrixName)
        {
            // Find the closest VideoMatrix to the referenced element
            if (element.Name == sVideoMatrixName)
            {
                // A name match ends the search even when the match is not a VideoMatrix, in which
                // case the cast yields null.
                return element as VideoMatrix;
            }

            element = VisualTreeHelper.GetParent(element) as FrameworkElement;
            if (element == null)
            {
                return null;
            }

            // Each parent's name scope is searched via FindName, so a matrix registered under that
            // name in an enclosing scope is found even when it is not an ancestor.
            object obj = element.FindName(sVideoMatrixName);
            if (obj != null)
            {
                return obj as VideoMatrix;
            }

            return FindVideoMatrix(element, sVideoMatrixName);
        }

        // ***
        // *** search DOWNWARDS ***
        // ***
        public static VideoMatrix ScanForVideoMatrix(UIElement element)
        {
            if (element == null)
            {
                return default(VideoMatrix);
            }

            // Unlike the upward search, the starting element itself is not tested. Each child's
            // descendants are searched before the next child, so if child A holds a nested matrix
            // and child B is a matrix, the nested matrix under A wins.
            int count = VisualTreeHelper.GetChildrenCount(element);

            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i) as UIElement;
                if (child != null)
                {
                    if (child is VideoMatrix)
                    {
                        return child as VideoMatrix;
                    }

                    VideoMatrix matrix = ScanForVideoMatrix(child);
                    if (matrix != null)
                    {
                        return matrix;
                    }
                }
            }

            return null;
        }

        public static Control FindControlByName(FrameworkElement element, string name)
        {
            if (element == null)
            {
                return null;
            }

            Control control = element.FindName(name) as Control;
            if (control != null)
            {
                return control;
            }

            // Children that are not a FrameworkElement are skipped along with their whole subtree.
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i) as FrameworkElement;
                if (child != null)
                {
                    control = FindControlByName(child, name);
                    if (control != null)
                    {
                        return control;
                    }
                }
            }

            return null;
        }

        public static FrameworkElement FindElementByName(FrameworkElement element, string name)
        {
            if (element == null)
            {
                return default(FrameworkElement);
            }

            // Differs from FindControlByName by matching the element's own Name first and by
            // returning any FrameworkElement, not only a Control.
            if (element.Name == name)
            {
                return element;
            }

            FrameworkElement el = element.FindName(name) as FrameworkElement;
            if (el != null)
            {
                return el;
            }

            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i) as FrameworkElement;
                if (child != null)
                {
                    el = FindElementByName(child, name);
                    if (el != null)
                    {
                        return el;
                    }
                }
            }

            return default(FrameworkElement);
        }
    }
}
