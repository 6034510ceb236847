namespace EvveTra.Studio.Features.CopyPaste.PasteIssues
{
    /// <summary>
    /// Something in the clipboard that cannot be pasted as it is; the user picks a resolution,
    /// and Resolve changes the clipboard schema accordingly.
    /// </summary>
    public interface IPasteIssue
    {
        bool HasResolution { get; }

        void Resolve();
    }

    public class ValidationResult
    {
        public bool IsValid { get; set; }

        public string ValidationMessage { get; set; }
    }

    public abstract class ChannelOptionValidatorBase
    {
        public abstract ValidationResult Validate(ChannelSelectionIssue.ChannelOption option);
    }

    public abstract class UnitSelectionIssueValidatorBase
    {
        public abstract ValidationResult Validate(UnitSelectionIssue issue);
    }
}
