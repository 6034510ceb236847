/*
 * Wraps a HardwareTypeSupport model, reading the hardware type's name and Id straight from it.
 * IsSupported writes through to the model and remembers the value it had before.
 */
using EvveTra.Studio.Model;
using System;

namespace EvveTra.Studio.ViewModels
{
    public class HardwareTypeSupportViewModel : ViewModelBase
    {
        public HardwareTypeSupport Model { get; set; }

        /// <summary>
        /// Read-through values with no change notifications of their own.
        /// </summary>
        public string HardwareTypeName { get { return this.Model.HardwareType.Name; } }

        public uint HardwareTypeId { get { return this.Model.HardwareType.Id; } }

        /// <summary>
        /// Holds the previous value from the last actual change of IsSupported; setting the same
        /// value leaves it untouched.
        /// </summary>
        public bool OldIsSupported { get; set; }

        public bool IsSupported
        {
            get { return this.Model.IsSupported; }
            set
            {
                if (this.Model.IsSupported == value)
                    return;

                this.OldIsSupported = this.Model.IsSupported;
                this.Model.IsSupported = value;

                RaisePropertyChanged(() => this.IsSupported);
            }
        }

        public HardwareTypeSupportViewModel(HardwareTypeSupport model)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            this.Model = model;
        }
    }
}
