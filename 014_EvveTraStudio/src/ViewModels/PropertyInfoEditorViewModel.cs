/*
 * Wraps a PropertyInfoViewModel for an editor view, passing each edited field through to the
 * wrapped object and raising its own change notification. A PropertyObserver forwards DefaultValue
 * changes made directly on the wrapped object, so the editor's bindings also refresh when that
 * object resets its default value. ExpressionString is the only validated field: a non-empty
 * expression must pass ComponentEvaluateExpressionHelper against Component and must not mention
 * this property's own id.
 */
using System;
using System.Linq.Expressions;
using EvveTra.Studio.HelpClasses;
using EvveTra.Windows.Core;

namespace EvveTra.Studio.ViewModels
{
    public class PropertyInfoEditorViewModel : ViewModelBase
    {
        /// <summary>
        /// Keeping the observer in a field keeps it reachable for as long as the editor exists.
        /// </summary>
        private readonly PropertyObserver<PropertyInfoViewModel> _propertyObserver;

        public PropertyInfoEditorViewModel(PropertyInfoViewModel property, ComponentInfoViewModel component)
        {
            Property = property;
            Component = component;

            // Covers DefaultValue changes made on the wrapped object itself, such as the reset
            // that follows a DataType change there.
            _propertyObserver = new PropertyObserver<PropertyInfoViewModel>(Property)
                .RegisterHandler(p => p.DefaultValue, p => RaisePropertyChanged(() => DefaultValue));
        }

        public PropertyInfoViewModel Property { get; set; }

        public ComponentInfoViewModel Component { get; set; }

        public uint Id
        {
            get => Property.Id;
            set
            {
                // The equality check skips the write and the notification when the value is
                // unchanged.
                if (Property.Id == value) return;

                Property.Id = value;

                RaisePropertyChanged(() => Id);
            }
        }

        public string Name
        {
            get => Property.Name;
            set
            {
                if (Property.Name == value) return;

                Property.Name = value;

                RaisePropertyChanged(() => Name);
            }
        }


        public string DisplayName
        {
            get => Property.DisplayName;
            set
            {
                if (Property.DisplayName == value) return;

                Property.DisplayName = value;

                RaisePropertyChanged(() => DisplayName);
            }
        }


        public bool ForcedDownload
        {
            get => Property.ForcedDownload;
            set
            {
                if (Property.ForcedDownload == value) return;

                Property.ForcedDownload = value;

                RaisePropertyChanged(() => ForcedDownload);
            }
        }

        public object DefaultValue
        {
            get => Property.DefaultValue;
            set
            {
                // This setter has no equality check, so every assignment writes through and raises
                // a notification.
                Property.DefaultValue = value;

                RaisePropertyChanged(() => DefaultValue);
            }
        }

        public DataTypeViewModel DataType
        {
            get => Property.DataType;
            set
            {
                // The wrapped object's DataType setter rebuilds its default value, so that change
                // comes back through the observer as well.
                Property.DataType = value;

                RaisePropertyChanged(() => DataType);
            }
        }

        public string ExpressionString
        {
            get => Property.ExpressionString;
            set
            {
                if (Property.ExpressionString == value) return;

                // A null or empty expression skips validation, so an expression can always be
                // cleared.
                if (!string.IsNullOrEmpty(value))
                {
                    // If the helper throws, the assignment below is never reached and the stored
                    // expression stays as it was.
                    var x = ComponentEvaluateExpressionHelper.ValidateExpressionAndEvaluateDefaultValue<bool>(value, Component);

                    // For Id 7 this matches "prop7 == 1" or "prop7<3", but not "prop70 == 1",
                    // because a space or a comparison character must follow the id.
                    var regExToSearchForPropId = new System.Text.RegularExpressions.Regex($"prop{Id}" + @"[\s<>!=]");
                    if (regExToSearchForPropId.IsMatch(value))
                    {
                        // The check runs before the assignment, so a self-referencing expression
                        // is never stored.
                        throw new ArgumentException("The expression can not contain references to itself.");
                    }
                }
                
                Property.ExpressionString = value;

                RaisePropertyChanged(() => ExpressionString);
            }
        }
    }
}
