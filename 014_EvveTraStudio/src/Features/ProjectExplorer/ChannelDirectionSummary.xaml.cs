/*
 * WPF user control code-behind that adds no logic beyond loading its XAML.
 */
using System.Windows.Controls;

namespace EvveTra.Studio.Features.ProjectExplorer;

public partial class ChannelDirectionSummary : UserControl
{
    public ChannelDirectionSummary()
    {
        // Builds the XAML-defined content; without this the control renders empty.
        InitializeComponent();
    }
}
