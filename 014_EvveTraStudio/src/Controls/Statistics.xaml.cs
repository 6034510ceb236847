using System.Windows.Controls;

namespace EvveTra.Studio.Controls
{
    /// <summary>
    /// Interaction logic for Statistics.xaml
    /// </summary>
    public partial class Statistics : UserControl
    {
        /// <summary>
        /// Only loads the markup; this class adds no behaviour of its own.
        /// </summary>
        public Statistics()
        {
            InitializeComponent();
        }
    }
}
