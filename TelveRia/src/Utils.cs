/*
 * Helpers that walk the WPF visual tree through VisualTreeHelper, either up to an ancestor of a
 * given type or down to collect matching descendants. The two downward searches behave
 * differently: FindVisualChild stops at each match and uses the static type, while EnumVisual
 * keeps descending past matches and compares exact runtime types.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace TelveRia
{
    static class Utils
    {
        public static T FindVisualParent<T>(DependencyObject obj) where T : class
        {
            // The starting object itself is checked first, so a match on obj is returned before
            // any parent is looked at.
            while (obj != null)
            {
                if (obj is T)
                    return obj as T;

                obj = VisualTreeHelper.GetParent(obj);
            }
            return null;
        }
        public static List<T> FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            try
            {
                List<T> childList = new List<T>();

                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {

                    DependencyObject obj1 = VisualTreeHelper.GetChild(obj, i);

                    // A match is added without searching inside it, so a match nested within
                    // another match is not collected.
                    if (obj1 != null && obj1 is T)
                    {
                        childList.Add((T)obj1);
                    }
                    else
                    {
                        List<T> childList1 = FindVisualChild<T>(obj1);
                        if (childList1 != null)
                            childList.AddRange(childList1);
                    }
                }
                return childList;
            }
            catch (Exception)
            {
                // Any exception yields null, and the recursive branch skips null results, so one
                // failing subtree drops out rather than ending the whole search.
                return null;
            }
        }

        public static List<Visual> EnumVisual<T>(Visual myVisual, T border)
        {
            List<Visual> li = new List<Visual>();

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(myVisual); i++)
            {
                Visual childVisual = (Visual)VisualTreeHelper.GetChild(myVisual, i);

                // Compares exact runtime types, so subclasses of the sample's type do not match,
                // and only its type is used, never its value.
                if (childVisual.GetType() == border.GetType())
                {
                    li.Add(childVisual);                   
                }
                // Recursion runs for every child, matched or not, so matches nested inside matches
                // are also returned, in depth-first order.
                li.AddRange(EnumVisual(childVisual, border));
            }
            return li;            
        }         
    }
}
