using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvveTra.Studio.Features.SendConfiguration
{
    /// <summary>
    /// Interaction logic for UnitList.xaml: drag a unit onto a unit of the other list to match them.
    /// </summary>
    public partial class UnitList : UserControl
    {
        private Point? _dragStartPoint;

        public UnitListViewModel ViewModel => DataContext as UnitListViewModel;

        public UnitList()
        {
            InitializeComponent();
        }

        private void Unit_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Every press selects the unit and records where it started. A move with the left
            // button still down then starts the drag.
            ViewModel?.Select(((FrameworkElement)sender).DataContext as MatchUnitsUnitViewModel);
            _dragStartPoint = e.GetPosition(this);
        }

        private void Unit_MouseMove(object sender, MouseEventArgs e)
        {
            // A move without the left button pressed cancels the pending drag, so hovering after a
            // release never starts one.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                _dragStartPoint = null;
            }

            if (_dragStartPoint != null && ((FrameworkElement)sender).DataContext is MatchUnitsUnitViewModel unit)
            {
                // DoDragDrop blocks until the drop is done or cancelled.
                DragDrop.DoDragDrop(this, unit, DragDropEffects.Move);
                e.Handled = true;
            }
        }

        private void Unit_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(typeof(MatchUnitsUnitViewModel)) is MatchUnitsUnitViewModel dragged)
            {
                // Marking the drop handled keeps it from bubbling to List_Drop as well.
                ViewModel?.Drop(((FrameworkElement)sender).DataContext as MatchUnitsUnitViewModel, dragged);
                e.Handled = true;
            }
        }

        private void List_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(typeof(MatchUnitsUnitViewModel)) is MatchUnitsUnitViewModel dragged)
            {
                // Dropping outside any unit passes no target.
                ViewModel?.Drop(null, dragged);
                e.Handled = true;
            }
        }
    }
}
