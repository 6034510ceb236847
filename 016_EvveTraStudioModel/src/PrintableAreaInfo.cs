/*
 * Plain data holder for a printable area's id, guid, width and height.
 */
using System;

namespace EvveTra.Studio.Model
{
	public class PrintableAreaInfo
	{
		public UInt32 Id { get; set; }
		public Guid Guid { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
    }			
}
