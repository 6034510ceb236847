/*
 * Wraps a HardwareType model and writes each property through to it, raising a change notification
 * only when the value actually differs. UnitType links back to the owning unit type; the
 * collection editor reads that unit type's expressions to decide whether the hardware type can be
 * removed.
 */
using EvveTra.Studio.Model;
using System;

namespace EvveTra.Studio.ViewModels
{
    public class HardwareTypeViewModel : ViewModelBase
    {
        public HardwareType Model { get; set; }

        public UnitTypeViewModel UnitType { get; set; }

        public string Name
        {
            get { return this.Model.Name; }
            set
            {
                if (this.Model.Name == value)
                    return;

                this.Model.Name = value;

                RaisePropertyChanged(() => this.Name);
            }
        }

        public string Abbreviation
        {
            get { return this.Model.Abbreviation; }
            set
            {
                if (this.Model.Abbreviation == value)
                    return;

                this.Model.Abbreviation = value;

                RaisePropertyChanged(() => this.Abbreviation);
            }
        }

        /// <summary>
        /// This Id is the hardware type's bit number; nothing here checks whether another type
        /// already uses it.
        /// </summary>
        public uint Id
        {
            get { return this.Model.Id; }
            set
            {
                if (this.Model.Id == value)
                    return;

                this.Model.Id = value;

                RaisePropertyChanged(() => this.Id);
            }
        }

        public HardwareTypeViewModel(HardwareType model, UnitTypeViewModel unitType)
        {
            // A null model or unit type throws an ArgumentException, whose message is the
            // parameter name.
            if (model == null)
                throw new ArgumentException("hardwareType");
            if (unitType == null)
                throw new ArgumentException("unitType");

            this.Model = model;
            this.UnitType = unitType;
        }
    }

}
