using System.Windows;
using System.Windows.Controls;

namespace EvveTra.Studio.Controls;

/// <summary>
/// Interaction logic for LicenseSetting.xaml
/// </summary>
public partial class LicenseSetting : UserControl
{
    /// <summary>
    /// The view model is expected to come from the DataContext, since this constructor only loads
    /// the XAML.
    /// </summary>
    public LicenseSetting()
    {
        InitializeComponent();
    }
}
