using System.Collections.Generic;
using System.Linq;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.Features.CopyPaste
{
    public class PasteWarning
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// A unit can be placed once: units whose node is already placed in a schema are not pasted.
    /// </summary>
    public class ValidateUnitsToPasteCommand : Command<ValidateUnitsToPasteCommand.ValidationResult>
    {
        public IEnumerable<UnitNodeViewModel> UnitsToPaste { get; set; }
        public ProjectViewModel Project { get; set; }

        public override void Execute()
        {
            var invalid = UnitsToPaste.Where(u => u.IsPlacedInSchema).ToArray();
            Result = new ValidationResult
            {
                IsValid = !invalid.Any(),
                InvalidUnits = invalid,
                Warning = invalid.Any()
                    ? new PasteWarning { Title = SchemaDesignerRes.CannotPlaceUnit, Description = SchemaDesignerRes.UnitHasAlreadyBeenPlacedInSchema }
                    : null
            };
        }

        public class ValidationResult
        {
            public bool IsValid { get; set; }
            public UnitNodeViewModel[] InvalidUnits { get; set; }
            public PasteWarning Warning { get; set; }
        }
    }

    /// <summary>
    /// A channel is placed once, in one direction: channels with a node already placed are not
    /// pasted.
    /// </summary>
    public class ValidateChannelsToPasteCommand : Command<ValidateChannelsToPasteCommand.ValidationResult>
    {
        public IEnumerable<ChannelNodeViewModel> ChannelsToPaste { get; set; }
        public SchemaDesignerViewModel SchemaDesigner { get; set; }

        public override void Execute()
        {
            var invalid = ChannelsToPaste.Where(c => c.Channel.IsPlacedInSchema).ToArray();
            Result = new ValidationResult
            {
                IsValid = !invalid.Any(),
                InvalidChannels = invalid,
                Warning = invalid.Any()
                    ? new PasteWarning { Title = SchemaDesignerRes.CannotPlaceChannel, Description = SchemaDesignerRes.ChannelHasAlreadyBeenPlacedInSchema }
                    : null
            };
        }

        public class ValidationResult
        {
            public bool IsValid { get; set; }
            public ChannelNodeViewModel[] InvalidChannels { get; set; }
            public PasteWarning Warning { get; set; }
        }
    }

    /// <summary>
    /// With the copied property values in place, a connection to a signal that its node now hides
    /// cannot be recreated.
    /// </summary>
    public class ValidateConnectionsToPasteCommand : Command<ValidateConnectionsToPasteCommand.ValidationResult>
    {
        public IEnumerable<ConnectionViewModel> ConnectionsToPaste { get; set; }

        public override void Execute()
        {
            var invalid = ConnectionsToPaste.Where(c => c.StartSignal.IsHidden || c.EndSignal.IsHidden).ToArray();
            Result = new ValidationResult { IsValid = !invalid.Any(), InvalidConnections = invalid };
        }

        public class ValidationResult
        {
            public bool IsValid { get; set; }
            public ConnectionViewModel[] InvalidConnections { get; set; }
        }
    }

    /// <summary>
    /// Gives the channel the copied main and sub settings (by id) in both directions; an id the
    /// channel does not offer, or none, leaves that setting as it is.
    /// </summary>
    public class SetChannelNodeSettingsCommand : Command
    {
        public ChannelViewModel Channel { get; set; }
        public uint? InMainChannelSettingId { get; set; }
        public uint? InChannelSettingId { get; set; }
        public uint? OutMainChannelSettingId { get; set; }
        public uint? OutChannelSettingId { get; set; }

        public override void Execute()
        {
            var inMain = Channel.InMainChannelSettings?.FirstOrDefault(s => s.Id == InMainChannelSettingId);
            if (inMain != null)
            {
                Channel.InMainChannelSetting = inMain;
            }

            var inSetting = Channel.InChannelSettings?.FirstOrDefault(s => s.Id == InChannelSettingId);
            if (inSetting != null)
            {
                Channel.InChannelSetting = inSetting;
            }

            var outMain = Channel.OutMainChannelSettings?.FirstOrDefault(s => s.Id == OutMainChannelSettingId);
            if (outMain != null)
            {
                Channel.OutMainChannelSetting = outMain;
            }

            var outSetting = Channel.OutChannelSettings?.FirstOrDefault(s => s.Id == OutChannelSettingId);
            if (outSetting != null)
            {
                Channel.OutChannelSetting = outSetting;
            }
        }
    }
}
