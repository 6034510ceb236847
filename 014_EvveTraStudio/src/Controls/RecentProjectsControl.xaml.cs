/*
 * Code-behind for the recent-projects list that swaps the list box cursor as the mouse moves and,
 * on every resize, splits the control's width (less a vertical scrollbar width) across four grid
 * columns by fixed fractions.
 */
using EvveTra.Studio.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EvveTra.Studio.Controls
{
    using Math = System.Math;
    /// <summary>
    /// Interaction logic for RecentProjectsControl.xaml
    /// </summary>
    public partial class RecentProjectsControl : UserControl
    {
        public RecentProjectsControl()
        {
            InitializeComponent();
        }

        private void RecentProjectsListBox_MouseMove(object sender, MouseEventArgs e)
        {

            var hitObject = VisualTreeHelper.HitTest(this, e.GetPosition(this));

            // HitTest gives null when nothing is under the point; the arrow is used only when the
            // hit visual's exact runtime type is ListBoxItem, and any other hit gets the hand
            // cursor.
            if (hitObject is null || hitObject.VisualHit.GetType() == typeof(ListBoxItem))
            {
                RecentProjectsListBox.Cursor = Cursors.Arrow;
                return;
            }

            RecentProjectsListBox.Cursor = Cursors.Hand;

        }

        private void UserControl_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            var rootUserControl = sender as UserControl;

            var fixedGrid = (Grid)FindName("RecentProjectsGrid");
            var fixedListBox = (ListBox)FindName("RecentProjectsListBox");

            //calculate remaining space in the userline ignoring the vertical scrollbar width (if any)
            double visibleSpaceWidth = Math.Max(rootUserControl!.ActualWidth - SystemParameters.VerticalScrollBarWidth, 0);
            // The four fractions add up to 1.0, so the columns fill the visible width; with a
            // 1000-wide control and a 17-wide scrollbar, 983 becomes 78.64, 511.16, 147.45 and
            // 245.75.
            double iconColumnWidthPercentage = 0.08;
            double projectColumnWidthPercentage = 0.52;
            double userColumnWidthPercentage = 0.15;
            double dateColumnWidthPercentage = 0.25;

            // The grid must define at least four columns, or the indexer throws; the earlier clamp
            // keeps widths non-negative, which GridLength requires.
            fixedGrid.ColumnDefinitions[0].Width = new GridLength(visibleSpaceWidth * iconColumnWidthPercentage);
            fixedGrid.ColumnDefinitions[1].Width = new GridLength(visibleSpaceWidth * projectColumnWidthPercentage);
            fixedGrid.ColumnDefinitions[2].Width = new GridLength(visibleSpaceWidth * userColumnWidthPercentage);
            fixedGrid.ColumnDefinitions[3].Width = new GridLength(visibleSpaceWidth * dateColumnWidthPercentage);



        }
    }
}
