using System.Windows;
using System.Windows.Controls;

namespace EvveTra.Studio.Controls
{
    /// <summary>
    /// Interaction logic for UinInfoLabel.xaml
    /// </summary>
    public partial class UinInfoLabel : UserControl
    {
        /// <summary>
        /// Visual content comes only from the paired markup; this constructor adds no behaviour.
        /// </summary>
        public UinInfoLabel()
        {
            // Builds the element tree from the markup; must run before any named child is used.
            InitializeComponent();
        }
    }
}
