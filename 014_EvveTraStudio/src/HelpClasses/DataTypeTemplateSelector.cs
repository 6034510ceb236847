/*
 * Chooses the editing template for a PropertyViewModel from its data type. Bit types are checked
 * first. Numeric types go by constraint: Interval switches to the percentage template only when
 * ForcePercentageInput is set, and Set uses the set template. Any other data type, or a numeric
 * constraint outside None, Interval and Set, falls through to StringTypeTemplate. Items that are
 * not PropertyViewModel throw ArgumentException.
 */
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvveTra.Studio.HelpClasses
{
    public class DataTypeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NumericTypeTemplate { get; set; }
        public DataTemplate NumericTypeWithPercentageInput { get; set; }
        public DataTemplate NumericTypeWithSetConstraintTemplate { get; set; }
        public DataTemplate BitTypeTemplate { get; set; }
        public DataTemplate StringTypeTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!(item is PropertyViewModel propertyItem))
                throw new ArgumentException("item must be of type PropertyViewModel");

            var dataType = propertyItem.Info.DataType;

            if (dataType is BitTypeViewModel)
                return BitTypeTemplate;
            else if (dataType is NumericTypeViewModel)
            {
                NumericTypeViewModel numericType = dataType as NumericTypeViewModel;
                switch (numericType.ConstraintType)
                {
                    case Constraint.None:
                        return NumericTypeTemplate;
                    case Constraint.Interval:
                        if (numericType.ForcePercentageInput)
                            return NumericTypeWithPercentageInput;
                        return NumericTypeTemplate;
                    case Constraint.Set:
                        return NumericTypeWithSetConstraintTemplate;
                    default:
                        break;
                }
            }

            return StringTypeTemplate;
        }
    }
}
