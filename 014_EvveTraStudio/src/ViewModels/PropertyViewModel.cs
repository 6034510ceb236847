/*
 * Binds one property instance of a component node, combining its model Property, which holds the
 * current value, with a shared PropertyInfoViewModel, which holds the definition. A value write
 * records the previous value, posts an error notification on failure and rethrows, then re-syncs
 * the selected set value. At construction, visibility expressions are evaluated against the
 * component node to set IsHidden and to build the list of set values to offer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using EvveTra.Studio.Core.EventAggregator;
using EvveTra.Studio.Core.Extensions;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.Model;
using EvveTra.Windows.Core;
using PropertyInfo = EvveTra.Studio.Model.PropertyInfo;

namespace EvveTra.Studio.ViewModels
{
    public class PropertyViewModel : ViewModelBase
    {
        /// <summary>
        /// Written directly at construction by the expression check and through IsHidden
        /// afterwards.
        /// </summary>
        private bool _isHidden;
        /// <summary>
        /// The selected set entry. The SetValue setter never writes this field; it is changed only
        /// through UpdateSetValue.
        /// </summary>
        private SetValueViewModel _setValue;

        public PropertyViewModel()
        {
            // The parameterless constructor still creates the list so that bindings never see
            // null.
            VisibleSetValues = new List<SetValueViewModel>();
        }

        public PropertyViewModel(Property model, PropertyInfoViewModel info, ComponentNodeViewModel component)
        {
            Model = model;
            Info = info;
            Component = component;
            VisibleSetValues = new List<SetValueViewModel>();
            // Runs before the visibility check, so the selection reflects the loaded value.
            UpdateSetValueWithCurrentValue();
            ToggleVisibilityBasedOnExpression(component);
        }

        public Property Model { get; set; }
        public PropertyInfoViewModel Info { get; set; }

        public ComponentNodeViewModel Component { get; private set; }

        /// <summary>
        /// Filled only by ToggleVisibilityBasedOnExpression, and only for numeric Set constraints.
        /// </summary>
        public List<SetValueViewModel> VisibleSetValues { get; private set; }

        public DataTypeViewModel DataType
        {
            get => Info.DataType;
            set
            {
                if (Info.DataType == value) return;

                Info.DataType = value;

                RaisePropertyChanged(() => DataType);
            }
        }

        public object OldValue { get; set; }

        public object Value
        {
            get
            {
                return Model.Data.Value;
            }
            set
            {
                // On object operands == compares references, so the early return fires only when
                // the same instance is assigned again.
                if (Model.Data.Value == value) return;

                // OldValue is captured before the write, so it holds the previous value even if
                // the write throws.
                OldValue = Model.Data.Value;

                try
                {
                    Model.Data.Value = value;
                }
                catch(Exception e)
                {
                    // BeginInvoke queues the notification on the dispatcher, and throw; then
                    // rethrows the original exception to the caller.
                    Dispatcher.BeginInvoke(new Action(() =>
                        MessengerInstance.Send(new NotificationMessage
                        {
                            Message = $"Error assigning property value {value ?? "\"null\""} to property \"{Name}\".",
                            Severity = Severity.Error,
                            Exception = e
                        })));
                    throw;
                }

                // Keeps the selected set entry matched to the new value.
                UpdateSetValueWithCurrentValue();

                RaisePropertyChanged(() => Value);
            }
        }

        public double Percentage
        {
            get
            {
                return Model.Data.Percentage;
            }
            set
            {
                if (Model.Data.Percentage == value) return;

                Model.Data.Percentage = value;

                RaisePropertyChanged(() => Percentage);
            }
        }

        public bool IsHidden
        {
            get => _isHidden;
            set
            {
                if (_isHidden == value) return;

                _isHidden = value;

                RaisePropertyChanged(() => IsHidden);
            }
        }

        public SetValueViewModel SetValue
        {
            get => _setValue;
            set
            {
                if (value == null) return;

                // Selection goes through Value; the Value setter then updates _setValue via
                // UpdateSetValueWithCurrentValue.
                Value = value.Key;
            }
        }

        public string Name => GetName();

        private string GetName()
        {
            var sb = new StringBuilder(Info.Name);

            // For example, Info.Name "Speed" is shown as "Speed (%)" when percentage input is
            // forced.
            if (DataType is NumericTypeViewModel numericType
                && numericType.ForcePercentageInput)
            {
                sb.Append(" (%)");
            }

            return sb.ToString();
        }

        private void UpdateSetValueWithCurrentValue()
        {
            var numericType = DataType as NumericTypeViewModel;
            if (numericType == null ||
                numericType.ConstraintType != Constraint.Set) return;

            // Single requires exactly one set value whose key equals the current value, unboxed as
            // long.
            UpdateSetValue(
                numericType.SetValues.Single(sv => sv.Key == (long) Value));
        }

        /// <summary>
        /// Public so that callers can change the selection without writing Value.
        /// </summary>
        public void UpdateSetValue(SetValueViewModel setValue)
        {
            _setValue = setValue;

            RaisePropertyChanged(() => SetValue);
        }

        private void ToggleVisibilityBasedOnExpression(ComponentNodeViewModel component)
        {
            // A false result hides the property. With no expression, _isHidden keeps its current
            // value, which is false in a new instance.
            if (!string.IsNullOrEmpty(Info.ExpressionString))
            {
                _isHidden = !ComponentEvaluateExpressionHelper
                    .EvaluateExpression<bool>(Info.ExpressionString, component.ComponentNode);
            }

            if (DataType is NumericTypeViewModel numericType && 
                numericType.ConstraintType == Constraint.Set)
            {
                foreach (var setValue in numericType.SetValues)
                {
                    // A set value with no expression is always visible; otherwise its expression
                    // decides.
                    if (setValue.VisibilityExpression.IsNullOrEmpty() ||
                        ComponentEvaluateExpressionHelper.EvaluateExpression<bool>(setValue.VisibilityExpression, component.ComponentNode))
                    {
                        // The Contains checks make repeated calls idempotent: each entry is listed
                        // at most once.
                        if (!VisibleSetValues.Contains(setValue))
                        {
                            VisibleSetValues.Add(setValue);
                        }
                    }
                    else
                    {
                        if (VisibleSetValues.Contains(setValue))
                        {
                            VisibleSetValues.Remove(setValue);
                        }

                        // Checks whether the selected entry is the one that just became hidden.
                        if (SetValue != null && SetValue.Equals(setValue))
                        {
                            SetValue = null;
                        }
                    }
                }
            }
        }
    }
}
