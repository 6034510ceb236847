/*
 * WPF validation rule that rejects a component id already used elsewhere in the loaded firmwares.
 * Component must be set before validation: its setter records the component's current id, and
 * entering that same id again is accepted without any search. Validate converts the input to uint
 * and picks the checks by component type. It then calls ValidateNonNodeComponent, which searches
 * Firmwares and returns the first conflict as a failed ValidationResult with a resource message.
 */
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Wpf.Controls.ValueConverters;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;

namespace EvveTra.Studio.HelpClasses
{
    public class ComponentIdValidator : ValidationRule
    {
        private ComponentInfoViewModel _component;
        private uint? _originalId;

        public IEnumerable<FirmwareViewModel> Firmwares { get; set; }
        public ComponentInfoViewModel Component
        {
            get
            {
                return _component;
            }
            set
            {
                _component = value;
                if (_component != null)
                    _originalId = _component.Id;
            }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                // Any exception in this block is reported by the catch below as the
                // erroneous-input message. Examples are input the converter rejects, an unset
                // Component, or a null Firmwares.
                var newId = (uint)new HexadecimalConverter().ConvertBack(value, typeof(uint), null, cultureInfo);

                if (newId == _originalId)
                    return new ValidationResult(true, null);

                // Node components skip the search of the firmware component lists, channel and
                // unit components include it, and any other type passes unchecked.
                switch (Component.Type)
                {
                    case (ComponentType.NodeComponent):
                        return ValidateNonNodeComponent(newId, false);
                    case (ComponentType.ChannelComponent):
                    case (ComponentType.UnitComponent):
                        return ValidateNonNodeComponent(newId, true);
                    default:
                        return new ValidationResult(true, null);
                }
            }
            catch
            {
                return new ValidationResult(false, ComponentEditorRes.ComponentIdErronousInputErrorMessage);
            }
        }

        private ValidationResult ValidateNonNodeComponent(uint newId, bool checkForConflictingNodeComponent)
        {
            if (checkForConflictingNodeComponent)
            {
                var alreadyUsed = from f in Firmwares
                                  from c in f.Components
                                  where c.Id == newId
                                  select c;
                if (alreadyUsed.FirstOrDefault() != null)
                    return new ValidationResult(false, string.Format(ComponentEditorRes.UnitComponentIdAlreadyUsedErrorMessage, alreadyUsed.First().Name));
            }

            // The checks run in this order: firmware components, input channel components, output
            // channel components, then unit components. Only the first hit is reported.
            var channelGroups = (from f in Firmwares
                                 from ut in f.UnitTypes
                                 from cg in ut.Model.ChannelGroups
                                 select cg).ToArray();

            var inChannelGroup = channelGroups.FirstOrDefault(cg => cg.InChannel.Component.Id == newId);
            if (inChannelGroup != null)
                return new ValidationResult(false,
                    string.Format(ComponentEditorRes.ComponentIdInUseInInChannelComponentErrorMessage, inChannelGroup.Name, inChannelGroup.UnitType.Name));
            var outChannelGroup = channelGroups.FirstOrDefault(ut => ut.OutChannel.Component.Id == newId);
            if (outChannelGroup != null)
                return new ValidationResult(false,
                    string.Format(ComponentEditorRes.ComponentIdInUseInOutChannelComponentErrorMessage, outChannelGroup.Name, outChannelGroup.UnitType.Name));

            var unit = (from f in Firmwares
                       from ut in f.UnitTypes
                       where ut.UnitComponent.Id == newId
                       select ut).FirstOrDefault();
            if (unit != null)
                return new ValidationResult(false,
                    string.Format(ComponentEditorRes.ComponentIdInUseInUnitComponentErrorMessage, unit.Name));

            return new ValidationResult(true, null);
        }
    }
}
