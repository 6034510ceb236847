/*
 * Builds a T by reflection, passing the model to its one-argument constructor; yields null if T is
 * not a ViewModelBase.
 */
using System;

namespace EvveTra.Studio.ViewModels.Factories
{
    public class GenericViewModelFactory<T>: ViewModelFactory
    {
        public override ViewModelBase CreateViewModel(object model)
        {
            var viewModel = Activator.CreateInstance(typeof(T), model) as ViewModelBase;
            return viewModel;
        }
    }
}
