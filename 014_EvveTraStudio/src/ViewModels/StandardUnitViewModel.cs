/*
 * Exposes a StandardUnit model to the view. Each editable property reads and writes the model
 * directly and raises a change only when the new value differs. DisplayName and UnitType are
 * computed from the model and have no setters.
 */
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Model;

namespace EvveTra.Studio.ViewModels
{
    public class StandardUnitViewModel : InfrastructureViewModel
    {
        public int VariantNumber
        {
            get
            {
                return Model.VariantNumber;
            }
            set
            {
                if (Model.VariantNumber == value)
                {
                    return;
                }

                Model.VariantNumber = value;
                RaisePropertyChanged(() => VariantNumber);
                // DisplayName is built from VariantNumber, so it must be re-raised here or bound
                // labels would keep the old number.
                RaisePropertyChanged(() => DisplayName);
            }
        }

        public string ArticleNumber
        {
            get
            {
                return Model.ArticleNumber;
            }
            set
            {
                if (Model.ArticleNumber == value)
                {
                    return;
                }

                Model.ArticleNumber = value;
                RaisePropertyChanged(() => ArticleNumber);
            }
        }

        public string ModelName
        {
            get
            {
                return Model.ModelName;
            }
            set
            {
                if (Model.ModelName == value)
                {
                    return;
                }

                Model.ModelName = value;
                RaisePropertyChanged(() => ModelName);
            }
        }

        public bool AddableInProjects
        {
            get
            {
                return Model.AddableInProjects;
            }
            set
            {
                if (Model.AddableInProjects == value)
                {
                    return;
                }

                Model.AddableInProjects = value;
                RaisePropertyChanged(() => AddableInProjects);
            }
        }

        /// <summary>
        /// Read-only and raises no change, so DisplayName is not refreshed if the model's unit type
        /// is replaced.
        /// </summary>
        public UnitType UnitType
        {
            get
            {
                return Model.Unit.UnitType;
            }
        }

        public string DisplayName
        {
            get
            {
                // For example, VariantNumber 3 and a unit type named "Pump" give "3 (Pump)".
                return $"{VariantNumber} ({UnitType.Name})";
            }
        }

        /// <summary>
        /// All state lives in this model; the view model keeps no copies, so edits made directly on
        /// the model show up on the next read but raise no change notification.
        /// </summary>
        public StandardUnit Model { get; }

        public StandardUnitViewModel(StandardUnit model)
        {
            Model = model;
        }
    }
}
