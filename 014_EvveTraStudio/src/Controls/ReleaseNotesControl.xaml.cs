/*
 * Code-behind that only loads the release notes view from its markup and adds no behavior of its
 * own.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvveTra.Studio.Controls
{
    /// <summary>
    /// Interaction logic for ReleaseNotesControl.xaml
    /// </summary>
    public partial class ReleaseNotesControl : UserControl
    {
        public ReleaseNotesControl()
        {
            InitializeComponent();
        }
    }


}
