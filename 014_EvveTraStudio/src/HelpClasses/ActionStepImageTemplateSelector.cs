/*
 * Chooses the WPF data template for an action step status item from its ImageType. Animated items
 * get AnimatedImageTemplate, and Static or any other value gets StaticImageTemplate. An item that
 * is not an ActionStepStatusViewModel gets a new empty DataTemplate instead of null.
 */
using System.Windows;
using System.Windows.Controls;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.HelpClasses
{
    public class ActionStepImageTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AnimatedImageTemplate { get; set; }
        public DataTemplate StaticImageTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var actionStepViewModelModel = item as ActionStepStatusViewModel;

            if (actionStepViewModelModel != null)
            {
                switch (actionStepViewModelModel.ImageType)
                {
                    case ActionStepStatusImageType.Animated:
                        return AnimatedImageTemplate;

                    case ActionStepStatusImageType.Static:
                    default:
                        return StaticImageTemplate;
                }
            }

            return new DataTemplate();
        }
    }
}
