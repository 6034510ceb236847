/*
 * Describes a page size for a schema: a name, its short and long sides in millimetres, a
 * media-size enum and a portrait or landscape layout. The pixel properties choose which side runs
 * across from the layout and scale it with Mm2Pixel. Static helpers supply the default A4
 * landscape size, the list of offered sizes and the two layouts. Each helper returns fresh objects
 * on every call.
 */
using System;
using System.Collections.Generic;

namespace EvveTra.Studio.Model
{
    public class SchemaSize
    {
        private const string DefaultSizeName = "A4";

        private const int DefaultSizeShortSide = 210;

        private const int DefaultSizeLongSide = 297;

        /// <summary>
        /// Gives the same text as Description, e.g. "A4 (210 x 297 mm)".
        /// </summary>
        public string Description2
        {
            get { return $"{Name} ({ShortSide} x {LongSide} mm)";}
        }

        public string Description
        {
            get { return $"{Name} ({ShortSide} x {LongSide} mm)"; }
        }

        public string Name { get; set; }

        public int ShortSide { get; set; }

        public int LongSide { get; set; }

        public PageMediaSizes MediaSize { get; set; }

        public enum PageMediaSizes
        {
            Unknown,
            ISOA1,
            ISOA2,
            ISOA3,
            ISOA4,
            NorthAmericaExecutive,
            NorthAmericaLegal,
            NorthAmericaLetter,
            NorthAmericaStatement,
            NorthAmericaTabloid
        }

        /// <summary>
        /// Builds an A4 landscape size but leaves MediaSize at Unknown, its first enum value,
        /// whereas DefaultSchemaSize sets ISOA4.
        /// </summary>
        public SchemaSize()
        {
            Name = DefaultSizeName;
            ShortSide = DefaultSizeShortSide;
            LongSide = DefaultSizeLongSide;
            Layout = DefaultSchemaLayout;
        }

        /// <summary>
        /// Leaves Layout null, which WidthPixels and HeightPixels treat as landscape.
        /// </summary>
        public SchemaSize(string name, int shortSide, int longSide, PageMediaSizes pageMediaSizeName)
        {
            Name = name;
            ShortSide = shortSide;
            LongSide = longSide;
            MediaSize = pageMediaSizeName;
        }

        public static SchemaSize DefaultSchemaSize
        {
            get
            {
                var schemaSize = new SchemaSize(DefaultSizeName, DefaultSizeShortSide, DefaultSizeLongSide, PageMediaSizes.ISOA4);
                schemaSize.Layout = DefaultSchemaLayout;
                return schemaSize;
            }
        }

        public static SchemaLayout DefaultSchemaLayout
        {
            get
            {
                return new SchemaLayout { Name = "Landscape", Layout = EvveTra.Studio.Model.Layout.Landscape };
            }
        }

        public SchemaLayout Layout { get; set; }

        /// <summary>
        /// Portrait puts the short side across; any other layout, including a null one, puts the
        /// long side across. Default A4 landscape: 297 mm gives about 1122.5 pixels wide.
        /// </summary>
        public double WidthPixels
        {
            get
            {
                if (this.Layout?.Layout == EvveTra.Studio.Model.Layout.Portrait)
                    return Mm2Pixel(ShortSide);
                else
                    return Mm2Pixel(LongSide);
            }
        }

        /// <summary>
        /// Mirror of WidthPixels. Default A4 landscape: 210 mm gives about 793.7 pixels high.
        /// </summary>
        public double HeightPixels
        {
            get
            {
                if (this.Layout?.Layout == EvveTra.Studio.Model.Layout.Portrait)
                    return Mm2Pixel(LongSide);
                else
                    return Mm2Pixel(ShortSide);
            }
        }

        /// <summary>
        /// Only the A4 entry, from DefaultSchemaSize, has a Layout; the rest leave it null and so
        /// count as landscape. The unlimited entry has zero sides and therefore zero pixels.
        /// </summary>
        public static List<SchemaSize> GetSizeList()
        {
            return new List<SchemaSize>
            {
                new SchemaSize("A1", 594, 841, PageMediaSizes.ISOA1 ),
                new SchemaSize("A2", 420, 594, PageMediaSizes.ISOA2 ),
                new SchemaSize("A3", 297, 420, PageMediaSizes.ISOA3 ),
                DefaultSchemaSize,
                new SchemaSize("Executive", 184, 267, PageMediaSizes.NorthAmericaExecutive ),
                new SchemaSize("Legal", 216, 356, PageMediaSizes.NorthAmericaLegal ),
                new SchemaSize("Letter", 216, 279, PageMediaSizes.NorthAmericaLetter ),
                new SchemaSize("Half letter", 140, 216, PageMediaSizes.NorthAmericaStatement ),
                new SchemaSize("Tabloid", 279, 432, PageMediaSizes.NorthAmericaTabloid ),
                new SchemaSize("Unlimited (not printable)", 0, 0, PageMediaSizes.Unknown ),
            };
        }

        /// <summary>
        /// Landscape comes first, taken from DefaultSchemaLayout.
        /// </summary>
        public static List<SchemaLayout> GetSchemaLayouts()
        {
            return new List<SchemaLayout>
            {
                DefaultSchemaLayout,
                new SchemaLayout { Name = "Portrait", Layout = EvveTra.Studio.Model.Layout.Portrait }
            };
        }

        /// <summary>
        /// Linear scale with no rounding: 10 mm gives about 37.8.
        /// </summary>
        public static double Mm2Pixel(double mm)
        {
            return (mm * 3.7795275590551185);
        }
    }

    public class SchemaLayout
    {
        public string Name { get; set; }

        public Layout Layout { get; set; }
    }
}
