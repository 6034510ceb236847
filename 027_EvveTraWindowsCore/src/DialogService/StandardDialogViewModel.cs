using System.Collections.Generic;
using System.Windows.Input;
using EvveTra.Windows.Core.Commands;

namespace EvveTra.Windows.Core.DialogService
{
    /// <summary>
    /// A button of a standard dialog: choosing it sets the dialog's result and closes it.
    /// </summary>
    public class StandardDialogButton
    {
        public string Text { get; set; }

        public ICommand Command { get; set; }

        public bool IsDefault { get; set; }

        public bool IsCancel { get; set; }
    }

    /// <summary>
    /// Message dialog with up to three buttons; each button gives one DialogResult.
    /// </summary>
    public class StandardDialogViewModel : IDialogViewModel
    {
        private readonly List<StandardDialogButton> _buttons = new List<StandardDialogButton>();

        protected StandardDialogViewModel(string text, string title)
        {
            Text = text;
            Title = title;
        }

        public string Title { get; }

        public string Text { get; }

        public IReadOnlyList<StandardDialogButton> Buttons => _buttons;

        public bool? DialogResult { get; private set; }

        public event DialogCloseRequested CloseRequested;

        /// <summary>
        /// OK gives true, Cancel false.
        /// </summary>
        public static StandardDialogViewModel CreateMessageBoxDialog(string text, string okText, string cancelText, string title)
        {
            return new StandardDialogViewModel(text, title)
                .AddButton(okText, true, isDefault: true)
                .AddButton(cancelText, false, isCancel: true);
        }

        /// <summary>
        /// Yes gives true, No false, Cancel null.
        /// </summary>
        public static StandardDialogViewModel CreateAbortMessageBoxDialog(string text, string yesText, string noText, string cancelText, string title)
        {
            return new StandardDialogViewModel(text, title)
                .AddButton(yesText, true, isDefault: true)
                .AddButton(noText, false)
                .AddButton(cancelText, null, isCancel: true);
        }

        /// <summary>
        /// One button, which gives true.
        /// </summary>
        public static StandardDialogViewModel CreateAlertDialog(string message, string title, string okText)
        {
            return new StandardDialogViewModel(message, title)
                .AddButton(okText, true, isDefault: true, isCancel: true);
        }

        protected StandardDialogViewModel AddButton(string text, bool? result, bool isDefault = false, bool isCancel = false)
        {
            _buttons.Add(new StandardDialogButton
            {
                Text = text,
                IsDefault = isDefault,
                IsCancel = isCancel,
                Command = new RelayCommand(() => Close(result))
            });
            return this;
        }

        private void Close(bool? result)
        {
            DialogResult = result;
            CloseRequested?.Invoke(this);
        }
    }

    /// <summary>
    /// Asks for a line (or several lines) of text; OK gives true and leaves the text in UserInput,
    /// Cancel gives false.
    /// </summary>
    public class StandardInputDialogViewModel : StandardDialogViewModel
    {
        private StandardInputDialogViewModel(string prompt, string title, bool isMultiLine) : base(prompt, title)
        {
            IsMultiLine = isMultiLine;
        }

        public string UserInput { get; set; }

        public bool IsMultiLine { get; }

        public static StandardInputDialogViewModel CreateInputDialog(string prompt, string okText, string cancelText, string title)
        {
            return Create(prompt, okText, cancelText, title, false);
        }

        public static StandardInputDialogViewModel CreateMultiLineInputDialog(string prompt, string okText, string cancelText, string title)
        {
            return Create(prompt, okText, cancelText, title, true);
        }

        private static StandardInputDialogViewModel Create(string prompt, string okText, string cancelText, string title, bool isMultiLine)
        {
            var dialog = new StandardInputDialogViewModel(prompt, title, isMultiLine);
            // In a multi-line dialog Enter starts a new line, so OK is not the default button there.
            dialog.AddButton(okText, true, isDefault: !isMultiLine);
            dialog.AddButton(cancelText, false, isCancel: true);
            return dialog;
        }
    }
}
