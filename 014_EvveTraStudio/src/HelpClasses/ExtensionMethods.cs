using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvveTra.Studio.HelpClasses
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// The nearest ancestor of the given type, through the visual tree and, where that ends
        /// (popups, content elements), the logical tree; null when there is none.
        /// </summary>
        public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            var parent = GetParent(child);
            while (parent != null)
            {
                if (parent is T found)
                {
                    return found;
                }

                parent = GetParent(parent);
            }

            return null;
        }

        /// <summary>
        /// The logical parent first, so that the search leaves a popup for the element that holds
        /// it (a popup's content has no visual parent outside the popup); else the visual parent.
        /// </summary>
        private static DependencyObject GetParent(DependencyObject child)
        {
            if (child is FrameworkElement { Parent: { } logicalParent })
            {
                return logicalParent;
            }

            if (child is Visual || child is System.Windows.Media.Media3D.Visual3D)
            {
                return VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child);
            }

            return LogicalTreeHelper.GetParent(child);
        }

        /// <summary>
        /// Shows a binding validation error as the control's tool tip while it lasts, and runs
        /// onError when it is added and onClear when it is removed.
        /// </summary>
        public static void HandleValidationError(this Control control, ValidationErrorEventArgs args,
            Action onError = null, Action onClear = null)
        {
            if (control == null)
            {
                return;
            }

            if (args.Action == ValidationErrorEventAction.Added)
            {
                control.ToolTip = args.Error.ErrorContent;
                onError?.Invoke();
            }
            else
            {
                control.ToolTip = null;
                onClear?.Invoke();
            }
        }
    }
}
