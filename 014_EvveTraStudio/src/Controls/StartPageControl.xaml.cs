using System.Windows.Controls;

namespace EvveTra.Studio.Controls
{
    /// <summary>
    /// Interaction logic for StartPageControl.xaml
    /// </summary>
    public partial class StartPageControl : UserControl
    {
        /// <summary>
        /// Only loads the markup; this class adds no behaviour of its own.
        /// </summary>
        public StartPageControl()
        {
            InitializeComponent();
        }
    }
}
