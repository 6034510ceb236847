/*
 * Presents a schema node that splits one connection, with exactly one input entry and one output
 * entry over a ConnectionSplitterNode model. The constructors that take a designer follow the same
 * order: assign the model, wrap its entry lists in view-model proxies, then watch the input
 * entry's bounding width and copy it into BoxPosX. Construction from an existing model passes a
 * lookup so that rebuilt entries map their connections to existing connection view models.
 */
using EvveTra.Studio.Model;
using EvveTra.Windows.Core;
using System.Linq;

namespace EvveTra.Studio.ViewModels
{
    public class ConnectionSplitterNodeViewModel : ConnectableSchemaNodeViewModel
    {
        #region Properties

        public ConnectionSplitterNode Model => ConnectableSchemaNode as ConnectionSplitterNode;

        /// <summary>
        /// Single throws unless the proxy holds exactly one entry, so a splitter with zero or
        /// several inputs fails on access; OutputEntry follows the same rule.
        /// </summary>
        public EntryViewModel InputEntry => InputEntries.Single();

        public EntryViewModel OutputEntry => OutputEntries.Single();

        public PropertyObserver<EntryViewModel> InputEntryWidthObserver { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Assigns no model or entries. InitEntries needs ConnectableSchemaNode to be a
        /// ConnectionSplitterNode first, and the entry properties need InitEntries.
        /// </summary>
        public ConnectionSplitterNodeViewModel()
        {
        }

        public ConnectionSplitterNodeViewModel(SchemaDesignerViewModel schemaDesigner) : base(schemaDesigner)
        {
            ConnectableSchemaNode = new ConnectionSplitterNode();

            InitEntries();

            // The observer must be created after InitEntries, because InputEntry reads the proxy
            // that call builds.
            InputEntryWidthObserver = new PropertyObserver<EntryViewModel>(InputEntry).
                RegisterHandler(e => e.EntryBoundingWidth, e => BoxPosX = e.EntryBoundingWidth);
        }

        public ConnectionSplitterNodeViewModel(SchemaDesignerViewModel schemaDesigner, ConnectionSplitterNode model, System.Func<Connection, ConnectionViewModel> getConnectionViewModel) : base(schemaDesigner)
        {
            if (model == null)
            {
                throw new System.ArgumentNullException(nameof(model));
            }

            ConnectableSchemaNode = model;

            // Entries built from an existing model get the lookup so their connections map to
            // existing connection view models.
            InitEntries(getConnectionViewModel);

            InputEntryWidthObserver = new PropertyObserver<EntryViewModel>(InputEntry).
                RegisterHandler(e => e.EntryBoundingWidth, e => BoxPosX = e.EntryBoundingWidth);
        }

        #endregion

        #region Methods

        #region Public Methods

        /// <summary>
        /// Replaces both entry proxies so that each entry model gets an EntryViewModel owned by
        /// this node. For a brand-new node the lookup is null and is passed through as is.
        /// </summary>
        public void InitEntries(System.Func<Connection, ConnectionViewModel> getConnectionViewModel = null)
        {
            InputEntries = new ViewModelCollectionProxy<EntryViewModel, Entry>(
                Model.InputEntries,
                vm => vm.Model,
                model => new EntryViewModel(model, this, getConnectionViewModel)
            );

            OutputEntries = new ViewModelCollectionProxy<EntryViewModel, Entry>(
                Model.OutputEntries,
                vm => vm.Model,
                model => new EntryViewModel(model, this, getConnectionViewModel)
            );
        }

        #endregion

        #endregion
    }
}
