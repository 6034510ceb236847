/*
 * Dependency object pairing a name with any object, both stored as dependency properties so WPF
 * bindings can target them, and set together by the constructor. FindAncestor walks up the logical
 * tree starting from the given element itself. It returns the first element of type T, or null
 * when none is found or the start is null.
 */
using System.Windows;

namespace EvveTra.Studio.Infrastructure
{
    // ReSharper disable once InconsistentNaming
    public class PropertiesSelection : DependencyObject
    {
        public static readonly DependencyProperty SelectedNameProperty =
            DependencyProperty.Register("SelectedName", typeof(string), typeof(PropertiesSelection));

        public static readonly DependencyProperty SelectedObjectProperty =
            DependencyProperty.Register("SelectedObject", typeof(object), typeof(PropertiesSelection));

        public PropertiesSelection(string name, object obj)
        {
            SelectedName = name;
            SelectedObject = obj;
        }

        public string SelectedName
        {
            get => (string)GetValue(SelectedNameProperty);
            set => SetValue(SelectedNameProperty, value);
        }

        public object SelectedObject
        {
            get => GetValue(SelectedObjectProperty);
            set => SetValue(SelectedObjectProperty, value);
        }

        public static T FindAncestor<T>(DependencyObject obj) where T : DependencyObject
        {
            while (obj != null)
            {
                if (obj is T result) return result;
                obj = LogicalTreeHelper.GetParent(obj);
            }
            return null;
        }
    }
}
