/*
 * Code-behind for a XAML control whose constructor only loads its markup-defined content.
 */
namespace EvveTra.Studio.Controls
{
    public partial class ComponentInfoControl
    {
        public ComponentInfoControl() => InitializeComponent();
    }
}
