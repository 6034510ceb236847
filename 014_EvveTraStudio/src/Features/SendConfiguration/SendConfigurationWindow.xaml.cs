/*
 * Code-behind for the send-configuration dialog. When a SendConfigurationWindowViewModel is
 * assigned, it builds list view models for the system and project unit lists and initializes the
 * view model. On unload it disposes that view model. Dragging works in three steps: mouse-down
 * decides which list accepts drops, mouse-move starts the drag, and a drop onto a unit asks the
 * view model to match the two units.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvveTra.Windows.Core.DialogService;

namespace EvveTra.Studio.Features.SendConfiguration
{
    public partial class SendConfigurationWindow : UserControl, IDialogControl
    {
        public event DialogControlCloseRequestedDelegate CloseRequested;

        public SendConfigurationWindowViewModel ViewModel
        {
            get { return DataContext as SendConfigurationWindowViewModel; }
        }

        public Point? DragStartPoint { get; private set; }

        public SendConfigurationWindow()
        {
            InitializeComponent();
            DataContextChanged += SendConfigurationWindow_DataContextChanged;
            // The view model is disposed when the control unloads, so it should not be reused in
            // another window afterwards.
            Unloaded += Control_Unloaded;
        }

        private void Control_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.Dispose();
        }

        private void SendConfigurationWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is SendConfigurationWindowViewModel)
            {
                SystemUnits.DataContext = new UnitListViewModel(ViewModel.SystemUnitCollection, ViewModel);
                ProjectUnits.DataContext = new UnitListViewModel(ViewModel.ProjectUnitCollection, ViewModel);
                // Initialize runs only after both lists have their data contexts, and only when
                // the new context is the expected view model type.
                ViewModel.Initialize();
            }
        }

        public void Close()
        {
            CloseRequested?.Invoke();
        }

        #region Drag and Drop

        private void Unit_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var uiElement = (FrameworkElement)sender;
            MatchUnitsUnitViewModel unit = uiElement.DataContext as MatchUnitsUnitViewModel;

            // A unit already paired on the project side may be dropped only into the project list,
            // and a paired system unit only into the system list. An unpaired unit refreshes the
            // matching state instead.
            if (ViewModel.MatchedUnitPairs.Select(p => p.ProjectUnit).Contains(unit))
            {
                ViewModel.ProjectUnitCollection.AllowDrop = true;
                ViewModel.SystemUnitCollection.AllowDrop = false;
            }
            else if (ViewModel.MatchedUnitPairs.Select(p => p.SystemUnit).Contains(unit))
            {
                ViewModel.SystemUnitCollection.AllowDrop = true;
                ViewModel.ProjectUnitCollection.AllowDrop = false;
            }
            else
            {
                ViewModel.RefreshMatchingUnits(unit);
            }

            // The start point is recorded on every press; Unit_MouseMove treats a non-null value
            // as a drag in progress.
            DragStartPoint = e.GetPosition(this);
        }

        private void Unit_MouseMove(object sender, MouseEventArgs e)
        {
            // Releasing the left button cancels the pending drag, so moving the mouse afterwards
            // starts nothing.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                DragStartPoint = null;
            }

            if (DragStartPoint != null)
            {
                var dataContext = ((FrameworkElement)sender).DataContext;
                var unit = dataContext as MatchUnitsUnitViewModel;
                if (unit != null)
                {
                    // DoDragDrop blocks until the drop completes or is cancelled, carrying the
                    // unit view model as the data.
                    DragDrop.DoDragDrop(this, dataContext, DragDropEffects.Move);
                }
                // The move is marked handled even when the element holds no unit, as long as a
                // drag start was recorded.
                e.Handled = true;
            }
        }

        private void Unit_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(MatchUnitsUnitViewModel)))
            {
                // unit1 is the unit under the drop point and unit2 is the dragged one; true asks
                // for a conflict notification if the match fails.
                MatchUnitsUnitViewModel unit1 = ((FrameworkElement)sender).DataContext as MatchUnitsUnitViewModel;
                MatchUnitsUnitViewModel unit2 = e.Data.GetData(typeof(MatchUnitsUnitViewModel)) as MatchUnitsUnitViewModel;

                ViewModel.MatchUnits(unit1, unit2, true);

                e.Handled = true;
            }
        }

        private void Unit_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(MatchUnitsUnitViewModel)))
            {
                // Only data carrying a unit changes the effect; any other data keeps the default.
                e.Effects = DragDropEffects.Link;
            }
        }

        #endregion

        #region IDialogControl Members

        /// <summary>
        /// The interface members forward to the control's own DataContext, Width and Height, so
        /// dialog-service settings apply directly to it.
        /// </summary>
        object IDialogControl.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        double IDialogControl.Width
        {
            get { return Width; }
            set { Width = value; }
        }

        double IDialogControl.Height
        {
            get { return Height; }
            set { Height = value; }
        }

        #endregion
    }
}
