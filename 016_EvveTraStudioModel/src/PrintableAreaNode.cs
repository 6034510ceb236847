namespace EvveTra.Studio.Model
{
	/// <summary>
	/// A runtime data structure that ties the PrintableAreaInfo with a Schema and X/Y coordinates
	/// The PrintableAreaInfo is never cloned or pasted, as it represents the unique paper size
	/// of the schema itself.
	/// </summary>
	public class PrintableAreaNode : SchemaNode
	{
		/// <summary>
		/// Holds the shared info by reference; the info is never copied per node.
		/// </summary>
		public PrintableAreaNode(PrintableAreaInfo info)
		{
			Info = info;
		}

		public PrintableAreaInfo Info { get; private set; }
	}
}
