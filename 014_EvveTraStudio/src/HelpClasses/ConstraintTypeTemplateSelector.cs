/*
 * Picks the DataTemplate for a Constraint value shown in the UI. Interval and Set get their own
 * templates, and every other value, including None, gets NoneConstraintTypeTemplate. Items that
 * are not a Constraint get null.
 */
using EvveTra.Studio.Model;
using System.Windows;
using System.Windows.Controls;

namespace EvveTra.Studio.HelpClasses
{
    public class ConstraintTypeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NoneConstraintTypeTemplate { get; set; }
        public DataTemplate SetConstraintTypeTemplate { get; set; }
        public DataTemplate IntervalConstraintTypeTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is Constraint constraint)
            {
                switch (constraint)
                {
                    case (Constraint.Interval):
                        return IntervalConstraintTypeTemplate;
                    case (Constraint.Set):
                        return SetConstraintTypeTemplate;
                    default:
                        return NoneConstraintTypeTemplate;
                }
            }
            return default;
        }
    }
}
