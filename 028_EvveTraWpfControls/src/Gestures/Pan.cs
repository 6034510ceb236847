namespace EvveTra.Wpf.Controls.Gestures
{
    /// <summary>
    /// Type of the schema designer's Pan property, which nothing sets yet: dragging the view is
    /// done through MapZoom.Offset.
    /// </summary>
    public class Pan
    {
    }
}
