using System;

namespace EvveTra.Windows.Core.DialogService
{
    /// <summary>
    /// Shows a dialog view model in a window, through the IDialogControl view that a DataTemplate
    /// maps to the view model's type, and waits until the window closes.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Returns the view model's DialogResult (null when the window was closed without one).
        /// </summary>
        bool? ShowDialog(IDialogViewModel viewModel);

        /// <summary>
        /// With modal true the caller goes on only on a positive answer: any other result throws
        /// DialogServiceNegativeResultException carrying it (false for No, null for Cancel or a
        /// closed window). With modal false the result is returned as by ShowDialog(viewModel).
        /// </summary>
        bool? ShowDialog(IDialogViewModel viewModel, bool modal);
    }

    /// <summary>
    /// A modal dialog ended without a positive answer; Result is false for No and null for Cancel.
    /// </summary>
    public class DialogServiceNegativeResultException : Exception
    {
        public DialogServiceNegativeResultException(bool? result)
            : base(result == null ? "The dialog was cancelled." : "The dialog was answered negatively.")
        {
            Result = result;
        }

        public bool? Result { get; }
    }
}
