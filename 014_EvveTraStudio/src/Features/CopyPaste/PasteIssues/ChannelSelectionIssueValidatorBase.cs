/*
 * Defines the contract for validators that judge a whole ChannelSelectionIssue and return a
 * validity flag with an optional message.
 */
namespace EvveTra.Studio.Features.CopyPaste.PasteIssues
{
    public abstract class ChannelSelectionIssueValidatorBase
    {
        public abstract ValidationResult Validate(ChannelSelectionIssue issue);

        public class ValidationResult
        {
            public bool IsValid { get; set; }

            public string ValidationMessage { get; set; }
        }
    }
}
