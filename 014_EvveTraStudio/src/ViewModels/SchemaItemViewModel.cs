using System;
using System.Windows;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Model;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using EvveTra.Wpf.Controls;

namespace EvveTra.Studio.ViewModels
{
    /// <summary>
    /// Base class for all schema item view models.
    /// </summary>
    public abstract class SchemaItemViewModel : InfrastructureViewModel
    {
        bool _isSelected;

        /// <summary>
        /// Returns the schema to which this item belongs.
        /// </summary>
        public SchemaDesignerViewModel Schema { get; set; }

        /// <summary>
        /// Gets/sets the SchemaItem represented by this view model.
        /// </summary>
        public SchemaItem SchemaItem { get; set; }

        /// <summary>
        /// Gets/sets the item's orignal position, i.e. where it was when the user started dragging it.
        /// </summary>
        public Point OriginalPosition { get; set; }

        /// <summary>
        /// Gets/sets the item's position within the parent schema.
        /// Delegates to the SchemaItem's X and Y.
        /// </summary>
        [UserProperty(Description = nameof(Position))]
        public Point Position
        {
            // Position has no storage of its own; it is rebuilt from the SchemaItem on every read,
            // so it throws once the item has been tombstoned.
            get => new Point(this.SchemaItem.X, this.SchemaItem.Y);
            set
            {
                // Both coordinates must match for the early return, so a move along one axis still
                // updates both and raises all three notifications.
                if (SchemaItem.X == value.X
                    && SchemaItem.Y == value.Y)
                {
                    return;
                }

                SchemaItem.X = value.X;
                SchemaItem.Y = value.Y;
                // Position, X and Y all read the same two values, so bindings to each must be told
                // when either coordinate changes.
                RaisePropertyChanged(() => Position);
                RaisePropertyChanged(() => X);
                RaisePropertyChanged(() => Y);
            }
        }

        /// <summary>
        /// Gets/sets the X position of the item's bounding rectangle.
        /// Delegates to the SchemaItem.X.
        /// </summary>
        public double X
        {
            get => this.SchemaItem.X;
            set
            {
                if (SchemaItem.X == value)
                {
                    return;
                }

                SchemaItem.X = value;
                RaisePropertyChanged(() => X);
                RaisePropertyChanged(() => Position);
            }
        }

        /// <summary>
        /// Gets/sets the Y position of the item's bounding rectangle.
        /// Delegates to the SchemaItem.Y.
        /// </summary>
        public double Y
        {
            get => this.SchemaItem.Y;
            set
            {
                if (SchemaItem.Y == value)
                {
                    return;
                }

                SchemaItem.Y = value;
                RaisePropertyChanged(() => Y);
                RaisePropertyChanged(() => Position);
            }
        }

        public bool IsSelected
        {
            get => this._isSelected;
            set
            {
                if (this._isSelected == value)
                {
                    return;
                }

                this._isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public bool IsPlacedInSchema
        {
            // Reports false once tombstoned, since SchemaItem is then null.
            get => SchemaItem?.IsPlacedInSchema ?? false;
            set
            {
                // A tombstoned item ignores writes instead of throwing.
                if (SchemaItem == null)
                {
                    return;
                }

                if (SchemaItem.IsPlacedInSchema == value)
                {
                    return;
                }

                SchemaItem.IsPlacedInSchema = value;
                RaisePropertyChanged(() => IsPlacedInSchema);
                // The hook runs after the model is updated and the notification is raised, so
                // overrides see the new placement.
                this.ProtectedHandleSchemaPlacementChanged();
            }
        }

        protected SchemaItemViewModel() { }

        protected SchemaItemViewModel(SchemaDesignerViewModel schemaDesigner)
        {
            this.Schema = schemaDesigner;
        }

        protected virtual void ProtectedHandleSchemaPlacementChanged() { }

        /// <summary>
        /// Tombstones the view model, i.e. makes it ready to be garbage collected.
        /// </summary>
        internal void Tombstone()
        {
            // Handlers run while SchemaItem is still set, so they can still read the position and
            // placement.
            this.OnTombstoning();
            // Afterwards Position, X and Y throw when read, while IsPlacedInSchema reads false.
            this.SchemaItem = null;
            this.OnTombstoned();
        }

        /// <summary>
        /// Raised when the view model is tombstoning.
        /// </summary>
        public event Action Tombstoning;

        protected virtual void OnTombstoning()
        {
            Tombstoning?.Invoke();
        }

        /// <summary>
        /// Raised when the view model is tombstoned.
        /// </summary>
        public event Action Tombstoned;

        /// <summary>
        /// Unlike OnTombstoning this cannot be overridden; it fires only after SchemaItem has been
        /// cleared.
        /// </summary>
        private void OnTombstoned()
        {
            if (Tombstoned == null)
            {
                return;
            }

            Tombstoned();
        }
    }
}
