namespace EvveTra.Wpf.Controls.Gestures
{
    /// <summary>
    /// Type of the schema designer's AutoScroll property, which nothing sets yet: the designer
    /// scrolls itself through MapZoom.Offset while a selection band is dragged.
    /// </summary>
    public class AutoScroll
    {
    }
}
