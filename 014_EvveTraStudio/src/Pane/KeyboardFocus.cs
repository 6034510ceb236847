/*
 * Attached property that moves keyboard focus to a referenced element once the element it is set
 * on has loaded.
 */
using System.Windows;
using FrameworkElement = System.Windows.FrameworkElement;

namespace EvveTra.Studio.Pane
{
    public static class KeyboardFocus
    {
        public static readonly DependencyProperty OnProperty =
          DependencyProperty.RegisterAttached(
         "On", typeof(FrameworkElement), typeof(KeyboardFocus),
         new PropertyMetadata(OnSetCallback));

        public static void SetOn(UIElement element, FrameworkElement value)
        {
            element.SetValue(OnProperty, value);
        }
        public static FrameworkElement GetOn(UIElement element)
        {
            return (FrameworkElement)element.GetValue(OnProperty);
        }

        static void OnSetCallback(DependencyObject dependencyObject,
          DependencyPropertyChangedEventArgs e)
        {
            // The cast requires the property to be attached to a FrameworkElement, not just any
            // UIElement.
            FrameworkElement element = (FrameworkElement)dependencyObject;
            FrameworkElement fe = KeyboardFocus.GetOn(element);
            if (fe == null)
                return;


            // A new Loaded handler is added on every non-null change, and each handler focuses the
            // element captured at that time.
            element.Loaded += (s, e1) =>
              {
                  System.Windows.Input.Keyboard.Focus(fe);
              };
        }
    }
}
