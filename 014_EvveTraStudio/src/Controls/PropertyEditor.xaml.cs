/*
 * Code-behind for a property editor that shows a text box's binding validation error as its
 * tooltip. It also turns a loss of keyboard focus into a LostFocus event on the box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvveTra.Studio.Controls;

/// <summary>
/// Interaction logic for PropertyEditor.xaml
/// </summary>
public partial class PropertyEditor : UserControl
{
    public PropertyEditor()
    {
        InitializeComponent();
    }

    private void TextBox_Error(object sender, ValidationErrorEventArgs e)
    {
        var control = sender as Control;
        string error = null;

        // On a Removed action the error stays null, so the tooltip is cleared.
        if (e.Action == ValidationErrorEventAction.Added)
        {
            if (e.Error.RuleInError is ExceptionValidationRule)
            {
                // For exception-rule errors the inner exception's message is preferred, with
                // ErrorContent as the fallback.
                if (null != e.Error.Exception.InnerException)
                {
                    error = e.Error.Exception.InnerException.Message;

                }
                else if (null != e.Error.ErrorContent)
                {
                    error = e.Error.ErrorContent.ToString();
                }
            }
            else if (null != e.Error.ErrorContent)
            {
                error = e.Error.ErrorContent.ToString();
            }
        }

        control.ToolTip = error;
    }

    private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        var element = (UIElement)sender;
        // Raising LostFocus lets bindings that update on LostFocus push the value when keyboard
        // focus leaves, even if logical focus stays on the box.
        element?.RaiseEvent(new RoutedEventArgs(LostFocusEvent));
    }
}
