using System.Windows.Controls;

namespace EvveTra.Studio.Controls.SchemaDesigner
{
    /// <summary>The container of one item of a PositionableItemsControl.</summary>
    public class PositionableItem : ContentControl
    {
        public bool SnapToGrid { get; set; }
    }
}
