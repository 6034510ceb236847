/*
 * Puts a validation error's text into a control's tooltip. For errors raised by an
 * ExceptionValidationRule it prefers the inner exception's message and falls back to the error
 * content.
 */
using System.Windows.Controls;

namespace EvveTra.Studio.Infrastructure.Helpers
{
    public static class ValidationHelper
    {
        public static void ShowValidationErrorInToolTip(this Control control, ValidationError error)
        {
            if (error.RuleInError is ExceptionValidationRule)
                control.ToolTip = error.Exception.InnerException?.Message ?? error.ErrorContent.ToString();
            else control.ToolTip = error.ErrorContent.ToString();
        }
    }
}
