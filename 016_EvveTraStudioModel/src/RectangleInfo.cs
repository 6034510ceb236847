/*
 * Holds a rectangle's numeric id, Guid, width and height, with no behaviour.
 */
using System;

namespace EvveTra.Studio.Model
{
    public class RectangleInfo
    {
        public uint Id { get; set; }

        public Guid Guid { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}
