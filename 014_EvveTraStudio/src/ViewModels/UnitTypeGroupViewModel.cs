/*
 * Wraps a UnitTypeGroup model so its Name, Id and Index can be bound; each setter writes to the
 * model only on a real change and then raises PropertyChanged.
 */
namespace EvveTra.Studio.ViewModels
{
    using EvveTra.Studio.Model;
    using Model = Model.UnitTypeGroup;

    public class UnitTypeGroupViewModel : ViewModelBase, System.ICloneable
    {
        public UnitTypeGroup Model { get; }

        /// <summary>
        /// Model has no setter, so this pairing stays fixed for the object's lifetime.
        /// </summary>
        public UnitTypeGroupViewModel( Model model )
        {
            this.Model = model;
        }

        public string Name
        {
            get
            {
                return this.Model.Name;
            }
            set
            {
                if (this.Model.Name == value) return;
                this.Model.Name = value;
                RaisePropertyChanged( () => this.Name );
            }
        }

        public ushort Id
        {
            get
            {
                return this.Model.Id;
            }
            set
            {
                if (this.Model.Id == value) return;
                this.Model.Id = value;
                RaisePropertyChanged( () => this.Id );
            }
        }

        public ushort Index
        {
            get
            {
                return this.Model.Index;
            }
            set
            {
                if (this.Model.Index == value) return;
                this.Model.Index = value;
                RaisePropertyChanged( () => this.Index );
            }
        }

        /// <summary>
        /// The clone wraps the object returned by Model.Clone rather than this Model, so setting
        /// properties on the clone writes to that returned object.
        /// </summary>
        public object Clone( )
        {
            UnitTypeGroupViewModel clone = new UnitTypeGroupViewModel((UnitTypeGroup)this.Model.Clone());
            return clone;
        }
    }
}
