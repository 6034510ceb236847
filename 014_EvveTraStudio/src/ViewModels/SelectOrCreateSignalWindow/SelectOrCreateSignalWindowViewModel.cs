using EvveTra.Studio.Commands;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Model;
using EvveTra.Studio.Queries;
using EvveTra.Windows.Core.Commands;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace EvveTra.Studio.ViewModels.SelectOrCreateSignalWindow
{
    /// <summary>
    /// Opens a window to select or create a signal for a certain connector.
    /// This is the portal signal (or the sibling's of a portal signal if the
    /// connector is not connected to a portal at the moment.
    /// </summary>
    public class SelectOrCreateSignalWindowViewModel : InfrastructureViewModel
    {
        private Point _mousePosition;
        private SignalInfoViewModel _selectedSignal;
        private string _newSignalName;
        private bool _useExistingSignal;
        private RelayCommand _selectSignalCommand;
        private RelayCommand _cancelCommand;

        /// <summary>
        /// The entry (connector) to create or select a signal for.
        /// </summary>
        public EntryViewModel Entry
        {
            get;
            private set;
        }

        /// <summary>
        /// The portal (can be either a portal or a sibling of a portal).
        /// </summary>
        public PortalNodeViewModel PortalNode => Entry.ConnectableSchemaNode as PortalNodeViewModel;

        /// <summary>
        /// The portal info the signal belongs to.
        /// </summary>
        public PortalInfoViewModel Portal => this.PortalNode.Info;

        /// <summary>
        /// The parent schema designer view model.
        /// </summary>
        public SchemaDesignerViewModel SchemaDesigner
        {
            get;
            private set;
        }

        /// <summary>
        /// The signals already available for the portal.
        /// </summary>
        public ObservableCollection<SignalInfoViewModel> AvailableSignals => this.Portal.Signals;


        /// <summary>
        /// Whether the view defined by the logic on visible signals
        /// is not empty.
        /// </summary>
        public bool AreVisibleSignalsAvailable => !this.VisibleSignals.View.IsEmpty;


        /// <summary>
        /// The signals from the portal that can be connected
        /// to the given entry.
        /// </summary>
        public CollectionViewSource VisibleSignals
        {
            get;
            private set;
        }

        /// <summary>
        /// Mouse position (where the command is triggered).
        /// Used to make the new signal appear near where the entry is.
        /// </summary>
        public Point MousePosition
        {
            get
            {
                return this._mousePosition;
            }
            set
            {
                if (this._mousePosition == value)
                {
                    return;
                }

                this._mousePosition = value;
                this.RaisePropertyChanged(() => this.MousePosition);
            }
        }

        /// <summary>
        /// The signal selected by the user (when using existing signal option).
        /// </summary>
        public SignalInfoViewModel SelectedSignal
        {
            get
            {
                return this._selectedSignal;
            }
            set
            {
                if (this._selectedSignal == value)
                {
                    return;
                }

                this._selectedSignal = value;
                this.RaisePropertyChanged(() => this.SelectedSignal);
            }
        }

        /// <summary>
        /// Entered by user when the new signal option is chosen.
        /// Name of the new signal being created.
        /// </summary>
        public string NewSignalName
        {
            get
            {
                return this._newSignalName;
            }
            set
            {
                if (this._newSignalName == value)
                {
                    return;
                }

                this._newSignalName = value;
                this.RaisePropertyChanged(() => this.NewSignalName);
            }
        }

        /// <summary>
        /// Whether the user wants to use an existing signal or create a new one.
        /// </summary>
        public bool UseExistingSignal
        {
            get
            {
                return this._useExistingSignal;
            }
            set
            {
                if (this._useExistingSignal == value)
                {
                    return;
                }

                this._useExistingSignal = value;
                this.RaisePropertyChanged(() => this.UseExistingSignal);
                this.RaisePropertyChanged(() => this.UseNewSignal);
            }
        }

        /// <summary>
        /// Whether the user wants to create a new signal or use an existing one.
        /// </summary>
        public bool UseNewSignal => !this.UseExistingSignal;

        /// <summary>
        /// Initializes the window.
        /// </summary>
        /// <param name="entry">
        /// The entry (connector) that the signal is added for.
        /// </param>
        /// <param name="schemaDesigner">
        /// The parent schema designer.
        /// </param>
        /// <param name="mousePosition">
        /// Mouse position (where the command is triggered); used to make the
        /// new signal appear near where the entry is.
        /// </param>
        public SelectOrCreateSignalWindowViewModel(EntryViewModel entry, SchemaDesignerViewModel schemaDesigner, Point mousePosition)
        {
            this.Entry = entry;
            this.SchemaDesigner = schemaDesigner;
            this.MousePosition = mousePosition;

            // The filter is attached to the view, so VisibleSignals only shows signals that pass
            // IsSignalSelectable.
            this.VisibleSignals = new CollectionViewSource
            {
                Source = this.AvailableSignals
            };
            this.VisibleSignals.View.Filter = this.IsSignalSelectable;
            // Starts in "use existing" mode only when at least one signal passes the filter;
            // otherwise the new-signal option is preselected.
            this.UseExistingSignal = this.AreVisibleSignalsAvailable;
            // Seeds a suggested name from the project so the new-signal option can be confirmed
            // straight away.
            this.NewSignalName = schemaDesigner.Project.GetNewSignalName(this.Portal);
        }

        private bool IsSignalSelectable(object o)
        {
            if (!(o is SignalInfoViewModel signalInfo))
            {
                return false;
            }

            // While a connection is being drawn, a signal is listed only if it could close that
            // connection from this entry; otherwise the portal connectability query decides.
            if (this.SchemaDesigner.ConnectionInProgress != null)
            {
                // Check when closing a connection (down or up) to make sure the source signal is correct.
                var signal = new SignalViewModel(new Signal(signalInfo.Model, this.Entry.Type), this.Entry, this.Entry.ConnectableSchemaNode, null);
                return signal.CanCloseSpecificConnection(this.SchemaDesigner.ConnectionInProgress);
            }
            return this.Query(new PortalEntryIsConnectableQuery { PortalInfo = this.PortalNode.Info, Entry = this.Entry, SignalInfo = signalInfo });
        }

        /// <summary>
        /// Command to select or create a signal.
        /// </summary>
        public ICommand SelectSignalCommand
        {
            get
            {
                // The command is created lazily and cached, so bindings always get the same
                // instance.
                return _selectSignalCommand ?? (_selectSignalCommand = new RelayCommand(this.SelectSignal, this.CanSelectSignal));
            }
        }

        private bool CanSelectSignal()
        {
            // In existing mode a selected signal is required; in new mode a non-empty name is
            // required.
            if (this.UseExistingSignal && this.SelectedSignal != null)
            {
                return true;
            }

            if (this.UseNewSignal)
            {
                if (string.IsNullOrEmpty(this.NewSignalName))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Selects the signal chosen by the user and closes the window.
        /// </summary>
        public void SelectSignal()
        {
            var entry = this.Entry;
            var signal = this.UseExistingSignal ? this.SelectedSignal : this.CreatePortalSignalInfo();
            // Passes an unknown data type; the returned signal is the one used for the connection
            // below.
            var newSignal = this.PortalNode.AddSignalToPortalIfNeeded(signal, entry, new EvveTra.Studio.Model.UnknownDataType());
            // The window is closed before the connection is closed or started on the designer.
            this.OnCloseWindowRequested();

            this.CloseOrCreateConnectionInProgress(newSignal);
        }

        private SignalInfoViewModel CreatePortalSignalInfo()
        {
            return this.Command(new CreatePortalSignalInfoCommand
            {
                Portal = this.Portal,
                SignalName = this.NewSignalName,
                DataType = new EvveTra.Studio.Model.UnknownDataType()
            });
        }

        /// <summary>
        /// Closes the connection being drawn with the new signal; when none is in progress, a fresh
        /// connection is started from the signal at the mouse position after rewrite and deselect.
        /// </summary>
        private void CloseOrCreateConnectionInProgress(SignalViewModel newSignal)
        {
            if (this.SchemaDesigner.ConnectionInProgress != null)
            {
                this.SchemaDesigner.CloseConnectionInProgress(newSignal);
                return;
            }

            this.SchemaDesigner.Rewrite();
            this.SchemaDesigner.DeselectAll();
            this.SchemaDesigner.InitiateNewConnection(newSignal, this.MousePosition);
        }

        /// <summary>
        /// Command for when the user cancels the window.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new RelayCommand(this.Cancel, () => { return true; }));
            }
        }

        /// <summary>
        /// Called when the user cancels the window.
        /// </summary>
        /// <remarks>
        /// If this is for a new connection in progress, cancel it.
        /// </remarks>
        public void Cancel()
        {
            // A connection being drawn is cancelled too, so the designer does not stay in drawing
            // mode after the dialog closes.
            if (this.SchemaDesigner.ConnectionInProgress != null)
            {
                this.SchemaDesigner.CancelNewConnection();
            }
            this.OnCloseWindowRequested();
        }

        /// <summary>
        /// Handles closing the window.
        /// </summary>
        public event Action CloseWindowRequested;

        /// <summary>
        /// Closes the window by calling the registered event handlers.
        /// </summary>
        public void OnCloseWindowRequested()
        {
            if (this.CloseWindowRequested != null)
            {
                this.CloseWindowRequested();
            }
        }
    }
}
