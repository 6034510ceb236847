/*
 * Presents a model PropertyInfo for binding and picks a data-type view model that matches the
 * runtime type of its default value's data type. Assigning DataType replaces the model's Data
 * object, which resets the default value. The constructor therefore saves the loaded value first
 * and writes it back afterwards. For numeric types the class listens to the constraint type, to
 * min/max and to set-value changes, and moves DefaultValue back into the allowed values when they
 * no longer include it.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using EvveTra.Studio.Model;
using EvveTra.Windows.Core;
using BitType = EvveTra.Studio.Model.BitType;
using DataType = EvveTra.Studio.ViewModels.DataTypeViewModel;

namespace EvveTra.Studio.ViewModels
{
    public class PropertyInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for DataType; the model holds no data-type view model of its own.
        /// </summary>
        private DataTypeViewModel _dataType;
        /// <summary>
        /// Holds the loaded default value only across the DataType assignment made in the
        /// constructor.
        /// </summary>
        private object _oldDefaultValue;

        public PropertyInfoViewModel()
        {
        }

        public PropertyInfoViewModel(PropertyInfo propertyInfo)
        {
            if (propertyInfo == null)
            {
                // Without this check the first dereference of PropertyInfo would fail with a less
                // clear exception.
                throw new ArgumentException("propertyInfo");
            }
            PropertyInfo = propertyInfo;
            // The order matters: SetDataType goes through the DataType setter, which replaces
            // PropertyInfo.DefaultValue and would otherwise lose the loaded value.
            StoreCurrentDefaultValue();
            SetDataType();
            RestoreOldDefaultValue();
        }

        public PropertyInfo PropertyInfo { get; set; }

        /// <summary>
        /// Assigned in HandleNumericType whenever a numeric DataType is set; stays null for other
        /// types.
        /// </summary>
        public PropertyObserver<NumericTypeViewModel> NumericTypeObserver { get; private set; }

        public uint Id
        {
            get => PropertyInfo.Id;
            set
            {
                if (PropertyInfo.Id == value) return;

                PropertyInfo.Id = value;

                RaisePropertyChanged(() => Id);
            }
        }

        public string Name
        {
            get => PropertyInfo.Name;
            set
            {
                if (PropertyInfo.Name == value) return;

                PropertyInfo.Name = value;

                RaisePropertyChanged(() => Name);
            }
        }


        public string DisplayName
        {
            get => PropertyInfo.DisplayName;
            set
            {
                if (PropertyInfo.DisplayName == value) return;

                PropertyInfo.DisplayName = value;

                RaisePropertyChanged(() => DisplayName);
            }
        }

        public object DefaultValue
        {
            // Reads through the Data object, which the DataType setter may swap out.
            get => PropertyInfo.DefaultValue.Value;
            set
            {
                PropertyInfo.DefaultValue.Value = value;

                RaisePropertyChanged(() => DefaultValue);
            }
        }

        public bool ForcedDownload
        {
            get => PropertyInfo.ForcedDownload;
            set
            {
                if (PropertyInfo.ForcedDownload == value) return;

                PropertyInfo.ForcedDownload = value;

                RaisePropertyChanged(() => ForcedDownload);
            }
        }

        public string ExpressionString
        {
            get => PropertyInfo.ExpressionString;
            set
            {
                if (PropertyInfo.ExpressionString == value) return;

                PropertyInfo.ExpressionString = value;

                RaisePropertyChanged(() => ExpressionString);
            }
        }

        public DataTypeViewModel DataType
        {
            get => _dataType;
            set
            {
                if (_dataType == value) return;

                _dataType = value;
                // A new Data built from the chosen type's model data type replaces the old one, so
                // the previous value is dropped.
                PropertyInfo.DefaultValue = new Model.Data(_dataType.dataType);
                // Writing the value back through the setter raises the DefaultValue notification
                // for the fresh Data.
                DefaultValue = PropertyInfo.DefaultValue.Value;
                // Must run after _dataType is assigned, because HandleNumericType reads the field.
                HandleNumericType();

                RaisePropertyChanged(() => DataType);
            }
        }

        private void StoreCurrentDefaultValue()
        {
            _oldDefaultValue = PropertyInfo.DefaultValue.Value;
        }

        private void SetDataType()
        {
            // The chain checks the runtime type; if no branch matches, DataType is never assigned
            // and stays null.
            var dataTypeM = PropertyInfo.DefaultValue.DataType;
            if (dataTypeM is BitType)
            {
                DataType = new BitTypeViewModel((BitType) dataTypeM);
            }
            else if (dataTypeM is Model.NumericType)
            {
                var numericType = new NumericTypeViewModel((Model.NumericType) dataTypeM);
                ListenToNumericType(numericType);
                DataType = numericType;
            }
            else if (dataTypeM is StringType)
            {
                DataType = new StringTypeViewModel((StringType) dataTypeM);
            }
            else if (dataTypeM is StringUTF16LEType)
            {
                DataType = new StringUTF16LETypeViewModel((StringUTF16LEType) dataTypeM);
            }
        }

        private void RestoreOldDefaultValue()
        {
            DefaultValue = _oldDefaultValue;
        }

        private void HandleNumericType()
        {
            // Non-numeric types have no constraints to watch.
            var numericType = _dataType as NumericTypeViewModel;
            if (numericType == null) return;

            // Any change to the interval bounds re-checks the default value against them.
            NumericTypeObserver = new PropertyObserver<NumericTypeViewModel>(numericType)
                .RegisterHandler(nt => nt.MinValue,
                    nt => TriggerDefaultValueValidation())
                .RegisterHandler(nt => nt.MaxValue,
                    nt => TriggerDefaultValueValidation());

            // Adding or removing set values also re-checks the default value.
            numericType.SetValues.CollectionChanged += (s, e) =>
            {
                TriggerDefaultValueValidation();
            };

            ListenToNumericType(numericType);
        }

        private void ListenToNumericType(NumericTypeViewModel numericType)
        {
            numericType.SetValues.CollectionChanged += NumericTypeSetValuesChanged;
            numericType.SetValues.CollectionItemPropertyChanged += NumericTypeSetValuePropertyChanged;
            
            numericType.PropertyChanged += NumericTypePropertyChanged;
        }

        /// <summary>
        /// Reacts only to a change of ConstraintType; other property changes on the numeric type
        /// are ignored here.
        /// </summary>
        private void NumericTypePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(NumericTypeViewModel.ConstraintType))
                return;

            var numericType = DataType as NumericTypeViewModel;
            if (numericType == null) return;

            switch (numericType.ConstraintType)
            {
                // Clamps to the nearer bound: with Min 0 and Max 10, a default of 15 becomes 10
                // and -3 becomes 0.
                case Constraint.Interval:
                    if (Convert.ToInt64(DefaultValue) > numericType.MaxValue)
                    {
                        DefaultValue = numericType.MaxValue;
                    }

                    if (Convert.ToInt64(DefaultValue) < numericType.MinValue)
                    {
                        DefaultValue = numericType.MinValue;
                    }
                        
                    break;
                // An empty set leaves the default value unchanged.
                case Constraint.Set:
                    // Switching to OneOf picks the first set value, if there is one.
                    if (!numericType.SetValues.Any()) break;
                    DefaultValue = numericType.SetValues[0].Key;
                    RaisePropertyChanged(() => DefaultValue);
                    break;
            }
        }

        /// <summary>
        /// Only edits to a set value's Key can make the default value invalid, so other property
        /// changes are skipped.
        /// </summary>
        private void NumericTypeSetValuePropertyChanged(ViewModelBase _, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(SetValueViewModel.Key)) return;

            TriggerDefaultValueValidation();
        }

        private void NumericTypeSetValuesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            TriggerDefaultValueValidation();
        }

        /// <summary>
        /// DefaultValue is not checked against numeric property's 
        /// constraints, because we don't have direct access to that 
        /// property, but instead need access to the container element's 
        /// property editor.
        /// </summary>
        /// 
        /// <remarks>
        /// Not ideal, but resetting DefaultValue to an allowed 
        /// value is good enough for now.
        /// </remarks>
        private void TriggerDefaultValueValidation()
        {
            var numericType = _dataType as NumericTypeViewModel;
            if (numericType == null) return;

            var defaultValue = (long) DefaultValue;
            switch (numericType.ConstraintType)
            {
                case Constraint.Set:
                {
                    // A default value that is already one of the set keys stays as it is.
                    if (numericType.SetValues
                        .Select(sv => sv.Key)
                        .Contains(defaultValue)) return;

                    // Nothing to pick when SetValues is empty.
                    if (!numericType.SetValues.Any()) return;
                    // With keys {1, 5} and a default of 3, the default becomes 1.
                    DefaultValue = numericType.SetValues.First().Key;
                    break;
                }
                case Constraint.None:
                case Constraint.Interval:
                {
                    // Unlike the clamp on a constraint switch, an out-of-range value is reset to
                    // MinValue: with Min 0 and Max 10, a default of 15 becomes 0, not 10.
                    if (defaultValue >= numericType.MinValue &&
                        defaultValue <= numericType.MaxValue) return;

                    DefaultValue = numericType.MinValue;
                    break;
                }
            }
        }
    }
}
