using System.Windows;
using System.Windows.Controls;

namespace EvveTra.Studio.Controls;

/// <summary>
/// Interaction logic for ProjectInfo.xaml
/// </summary>
public partial class ProjectInfo : UserControl
{
    /// <summary>
    /// Like the other controls here, it only loads its XAML and has no logic of its own.
    /// </summary>
    public ProjectInfo()
    {
        InitializeComponent();
    }
}
