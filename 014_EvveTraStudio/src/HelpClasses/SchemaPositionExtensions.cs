using System.Windows;

namespace EvveTra.Studio.HelpClasses
{
    public static class SchemaPositionExtensions
    {
        /// <summary>
        /// A point on the designer's canvas as a schema position: nodes, breakpoints and entries
        /// sit on whole schema units, so both coordinates are rounded.
        /// </summary>
        public static Point ToSchemaPosition(this Point point)
        {
            return new Point(System.Math.Round(point.X), System.Math.Round(point.Y));
        }
    }
}
