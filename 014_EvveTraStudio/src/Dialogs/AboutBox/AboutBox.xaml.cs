using System.Windows;
using EvveTra.Studio.HelpClasses;

namespace EvveTra.Studio.Dialogs.AboutBox
{
    /// <summary>
    /// Names the program and its version.
    /// </summary>
    public partial class AboutBox : Window
    {
        public AboutBox(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            VersionText.Text = Helpers.GetProductVersion();
        }
    }
}
