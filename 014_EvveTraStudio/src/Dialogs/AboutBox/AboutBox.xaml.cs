using System.Reflection;
using System.Windows;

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
            var assembly = Assembly.GetExecutingAssembly();
            VersionText.Text = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                               ?? assembly.GetName().Version?.ToString();
        }
    }
}
