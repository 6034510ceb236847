/*
 * One checkable print attachment option. Its display name is looked up in the print-project
 * resources by attachment type when it is constructed, and its checked state notifies bound views
 * through PropertyChanged.
 */
using EvveTra.Studio.Features.PrintProject.Resources;
using System;

namespace EvveTra.Studio.ViewModels.Print
{
    public class SchemaAttachment : System.ComponentModel.INotifyPropertyChanged
    {
        public TypeOfSchemaAttachment Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Starts checked, so every new option is selected until the user clears it.
        /// </summary>
        private bool _isChecked = true;

        public SchemaAttachment(TypeOfSchemaAttachment id)
        {
            Id = id;
            Name = GetNameByType();
        }

        /// <summary>
        /// Maps the three known attachment types to their localized names. Any other value throws,
        /// so the constructor fails for it. Name is not recomputed if Id is changed later.
        /// </summary>
        string GetNameByType()
        {
            switch (Id)
            {
                case TypeOfSchemaAttachment.ComponentSettings:
                    return PrintProjectRes.ComponentSettings;

                case TypeOfSchemaAttachment.GeneralProjectInformation:
                    return PrintProjectRes.GeneralProjectInformation;

                case TypeOfSchemaAttachment.UnitAndChannelSettings:
                    return PrintProjectRes.UnitAndChannelSettings;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                // Raised on every set, even when the value does not change.
                Notify("IsChecked");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
