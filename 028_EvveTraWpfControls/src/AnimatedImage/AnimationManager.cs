using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvveTra.Wpf.Controls.AnimatedImage
{
    public static class AnimationManager
    {
        /// <summary>
        /// Removes the animations running on the Source of every Image in the application's
        /// windows (the frames of animated images), so that no animation clock keeps running while
        /// the program shuts down.
        /// </summary>
        public static void StopAnimating()
        {
            if (Application.Current == null)
                return;

            foreach (var window in Application.Current.Windows.OfType<Window>())
                Stop(window);
        }

        private static void Stop(DependencyObject element)
        {
            if (element is Image image)
                image.BeginAnimation(Image.SourceProperty, null);

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
                Stop(VisualTreeHelper.GetChild(element, i));
        }
    }
}
