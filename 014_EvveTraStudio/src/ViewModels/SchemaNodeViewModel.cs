/*
 * Tracks a schema node's size and routes mouse clicks and drags to its owning schema designer.
 * Width and height are stored here, while position comes from the base X and Y; BoundingRect
 * combines the two on every read, and SelectableRect by default reads and writes through
 * BoundingRect. The click and drag handlers use IsSelected and the Control key to choose which
 * schema selection method to call. Drags are then forwarded to the schema as vectors, so Schema
 * must be set before any handler runs.
 */
using System.Windows;
using System.Windows.Input;

namespace EvveTra.Studio.ViewModels
{
    /// <summary>
    /// Base class for all schema nodes.
    /// </summary>
    public class SchemaNodeViewModel : SchemaItemViewModel
    {
        /// <summary>
        /// Cache that the BoundingRect getter overwrites on each read, so it holds only the last
        /// computed or assigned rectangle.
        /// </summary>
        private Rect _boundingRect;

        private double _boundingWidth;
        private double _boundingHeight;
        private double _selectableWidth;
        private double _selectableHeight;

        /// <summary>
        /// Derived nodes may override this; the default mirrors BoundingRect in both directions.
        /// </summary>
        public virtual Rect SelectableRect
        {
            get => this.BoundingRect;
            set
            {
                if (this.BoundingRect == value)
                {
                    return;
                }

                this.BoundingRect = value;
            }
        }

        public Rect BoundingRect
        {
            get
            {
                // Rebuilt from the current width, height and base X/Y; for example, X=10, Y=20,
                // width 100 and height 40 give a rect spanning 10..110 horizontally and 20..60
                // vertically.
                _boundingRect = new Rect()
                {
                    Height = BoundingHeight,
                    Width = BoundingWidth,
                    X = X,
                    Y = Y
                };
                return _boundingRect;
            }

            set
            {
                if (this._boundingRect == value)
                {
                    return;
                }

                this._boundingRect = value;
            }
        }

        public double BoundingWidth
        {
            get => this._boundingWidth;
            set
            {
                if (this._boundingWidth == value)
                {
                    return;
                }

                this._boundingWidth = value;
                RaisePropertyChanged(() => BoundingWidth);
            }
        }

        public double BoundingHeight
        {
            get => this._boundingHeight;
            set
            {
                if (this._boundingHeight == value)
                {
                    return;
                }

                this._boundingHeight = value;
                RaisePropertyChanged(() => BoundingHeight);
            }
        }

        /// <summary>
        /// Stored separately from the bounding size; the default SelectableRect does not read these
        /// values.
        /// </summary>
        public double SelectableWidth
        {
            get => this._selectableWidth;
            set
            {
                if (this._selectableWidth == value)
                {
                    return;
                }

                this._selectableWidth = value;
                RaisePropertyChanged(() => SelectableWidth);
            }
        }

        public double SelectableHeight
        {
            get => this._selectableHeight;
            set
            {
                if (this._selectableHeight == value)
                {
                    return;
                }

                this._selectableHeight = value;
                RaisePropertyChanged(() => SelectableHeight);
            }
        }

        /// <summary>
        /// Leaves Schema null; HandleClick and the drag handlers dereference Schema, so it must be
        /// assigned before they run.
        /// </summary>
        protected SchemaNodeViewModel() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SchemaNodeViewModel" /> class.
        /// </summary>
        /// <param name="schemaDesigner">The schema designer.</param>
        public SchemaNodeViewModel(SchemaDesignerViewModel schemaDesigner)
            : base(schemaDesigner)
        { }

        /// <summary>
        /// Handles the click.
        /// </summary>
        /// <param name="modifierKeys">The modifier keys.</param>
        public void HandleClick(ModifierKeys modifierKeys)
        {
            // Clicking an already selected node without Control leaves the selection unchanged;
            // with Control it deselects this node only.
            if (IsSelected)
            {
                // The equality test matches Control alone, so Control+Shift is handled as if
                // Control were not pressed.
                if (modifierKeys == ModifierKeys.Control)
                {
                    this.Schema.DeselectItem(this);
                }
                return;
            }

            // For an unselected node, Control adds it to the existing selection; otherwise
            // SelectItem is called.
            if (modifierKeys == ModifierKeys.Control)
            {
                this.Schema.AddNodeToSelection(this);
            }
            else
            {
                this.Schema.SelectItem(this);
            }
        }

        /// <summary>
        /// Handles the drag move.
        /// </summary>
        /// <param name="v">The vector.</param>
        /// <param name="modifierKeys">The modifier keys.</param>
        public void OnDragMove(Vector v, ModifierKeys modifierKeys)
        {
            // Ensures the dragged node is selected first, using the same Control rule as
            // HandleClick, before the drag vector is passed to the schema.
            if (!IsSelected)
            {
                if (modifierKeys == ModifierKeys.Control)
                {
                    this.Schema.AddNodeToSelection(this);
                }
                else
                {
                    this.Schema.SelectItem(this);
                }
            }

            // Called on every move, whether or not the selection changed above.
            Schema.OnDragMove(v);
        }

        /// <summary>
        /// Handles the drag complete.
        /// </summary>
        /// <param name="v">The vector.</param>
        /// <param name="modifierKeys">The modifier keys.</param>
        public void OnDragComplete(Vector v, ModifierKeys modifierKeys)
        {
            // modifierKeys is ignored here; completion only forwards the final vector.
            this.Schema.OnDragComplete(v);
        }

        /// <summary>
        /// Provides a way to handle double click activations.
        /// </summary>
        public virtual void HandleDoubleClick() { }
    }
}
