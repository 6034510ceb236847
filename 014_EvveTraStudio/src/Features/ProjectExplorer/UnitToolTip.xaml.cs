using System.Windows.Controls;

namespace EvveTra.Studio.Features.ProjectExplorer
{
    /// <summary>
    /// Interaction logic for UnitToolTip.xaml
    /// </summary>
    public partial class UnitToolTip : UserControl
    {
        /// <summary>
        /// The layout and bindings are in the XAML, with no logic here.
        /// </summary>
        public UnitToolTip()
        {
            InitializeComponent();
        }
    }
}
