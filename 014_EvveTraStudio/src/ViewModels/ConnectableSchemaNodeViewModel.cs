/*
 * Base view model for schema nodes that have input and output entries, each entry holding signals.
 * Signals and entries are computed on every read from the two entry proxies, so they always
 * reflect the current collections. SelectableRect shifts the node's hit area by the box offset.
 * Tombstone tears down entries, proxies and the model reference in a fixed order, then calls a
 * hook for subclasses.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;
using GalaSoft.MvvmLight;

using Serilog;



namespace EvveTra.Studio.ViewModels
{
    public class ConnectableSchemaNodeViewModel : SchemaNodeViewModel
    {
        #region Private Fields

        private double _boxPosX;
        private Rect _selectableRect;

        #endregion

        #region Public Properties

        public ConnectableSchemaNode ConnectableSchemaNode
        {
            // Stored in the base SchemaItem, so this is null when the item is not a
            // ConnectableSchemaNode.
            get { return SchemaItem as ConnectableSchemaNode; }
            set { SchemaItem = value; }
        }

        /// <summary>
        /// Union drops duplicates, so a view model present on both sides is yielded once.
        /// </summary>
        public IEnumerable<SignalViewModel> Signals => InputSignals.Union(OutputSignals);

        public IEnumerable<EntryViewModel> Entries => InputEntries.Union(OutputEntries);


        public ViewModelCollectionProxy<EntryViewModel, Entry> InputEntries { get; set; }

        public ViewModelCollectionProxy<EntryViewModel, Entry> OutputEntries { get; set; }

        #region InputSignals

        public IEnumerable<SignalViewModel> InputSignals
        {
            get { return InputEntries.SelectMany(e => e.Signals); }
        }

        #endregion

        #region OutputSignals

        public IEnumerable<SignalViewModel> OutputSignals
        {
            get { return OutputEntries.SelectMany(e => e.Signals); }
        }

        public double BoxPosX
        {
            get
            {
                return _boxPosX;
            }
            set
            {
                if (_boxPosX == value)
                {
                    return;
                }
                _boxPosX = value;
                RaisePropertyChanged(() => BoxPosX);
            }
        }

        /// <summary>
        /// Rebuilt on every read from the current position and size. Example: X = 100 and BoxPosX =
        /// 20 give a rectangle whose left edge is at 120.
        /// </summary>
        public override Rect SelectableRect
        {
            get
            {
                _selectableRect = new Rect()
                {
                    X = X + BoxPosX,
                    Y = Y,
                    Width = SelectableWidth,
                    Height = SelectableHeight
                };

                return _selectableRect;
            }
        }

        #endregion

        #endregion Public Properties

        #region Constructors


        protected ConnectableSchemaNodeViewModel()
            : base()
        {

        }


        /// <summary>
        /// Initializes a new instance of the ConnectableSchemaNodeViewModel class.
        /// </summary>
        public ConnectableSchemaNodeViewModel(SchemaDesignerViewModel schemaDesigner)
            : base(schemaDesigner)
        {
        }

        #endregion Constructors

        #region Internal Methods

        /// <summary>
        /// Entries are tombstoned before the proxies are nulled, because Entries reads through
        /// them. After this runs, Signals, Entries and the signal lists throw
        /// NullReferenceException. ProtectedTombstone is called last, when the model is already
        /// cleared.
        /// </summary>
        internal void Tombstone()
        {
            base.OnTombstoning();

            foreach (EntryViewModel entryViewModel in Entries)
            {
                entryViewModel.Tombstone();
            }
            InputEntries.Tombstone();
            InputEntries = null;

            OutputEntries.Tombstone();
            OutputEntries = null;

            base.SchemaItem = null;
            ProtectedTombstone();
        }

        #endregion Internal Methods

        #region Protected Methods
        protected virtual void ProtectedTombstone()
        {

        }

        #endregion Protected Methods


    }
}
