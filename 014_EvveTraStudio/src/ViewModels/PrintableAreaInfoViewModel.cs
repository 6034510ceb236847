/*
 * Wraps a PrintableAreaInfo model for binding. Id and Guid are read straight from the model. Width
 * and Height write through to the model and raise a change notification only when the value
 * actually differs. Model must be set before any of these properties is read.
 */
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Model;
using System;

namespace EvveTra.Studio.ViewModels
{
    public class PrintableAreaInfoViewModel : InfrastructureViewModel
    {
        #region Properties
        public PrintableAreaInfo Model { get; set; }

        public uint Id => Model.Id;
        public Guid Guid => Model.Guid;

        public double Width
        {
            get { return Model.Width; }
            set
            {
                // Exact double comparison; assigning the same value sends no notification.
                if (Model.Width == value)
                {
                    return;
                }
                
                Model.Width = value;
                RaisePropertyChanged(() => Width);
            }
        }

        public double Height
        {
            get { return Model.Height; }
            set
            {
                if (Model.Height == value)
                {
                    return;
                }
               
                Model.Height = value;
                RaisePropertyChanged(() => Height);
            }
        }
        #endregion

        #region Constructors
        public PrintableAreaInfoViewModel(PrintableAreaInfo model)
        {
            Model = model;
        }
        #endregion
    }
}
