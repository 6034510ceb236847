using System.Drawing;

namespace EvveTra.Studio.ViewModels
{
    /// <summary>
    /// The status marks of the action steps: 16 x 16 pixels, drawn once; Blank is transparent.
    /// </summary>
    public static class ActionStepStatusImages
    {
        public static Bitmap Blank { get; } = new Bitmap(16, 16);

        /// <summary>
        /// Shared instances: disposing one breaks every other user of it.
        /// </summary>
        public static Bitmap InProgress { get; } = Dot(Color.DodgerBlue);

        public static Bitmap Completed { get; } = Dot(Color.ForestGreen);

        public static Bitmap Failed { get; } = Dot(Color.Firebrick);

        private static Bitmap Dot(Color color)
        {
            var bitmap = new Bitmap(16, 16);
            using (var graphics = Graphics.FromImage(bitmap))
            using (var brush = new SolidBrush(color))
            {
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // A 12-pixel circle inset by 2 pixels leaves a margin, so the anti-aliased edge is
                // not clipped at the bitmap border.
                graphics.FillEllipse(brush, 2, 2, 12, 12);
            }
            return bitmap;
        }
    }
}
