using EvveTra.Can.Messaging;
using EvveTra.Infrastructure.Text;

namespace EvveTra.Can.Rv.Dgns
{
	/// <summary>
	/// Diagnostic Message
	/// </summary>
	[ParameterGroup(DataGroupNumber.DiagnosticMessage)]
	public class DiagnosticMessageDg : DataGroupBase
	{
		/// <summary>
		/// Data
		/// </summary>
		public byte[] Data { get; set; }

		#region IDataGroup Implementation

		/// <summary>
		/// Is Single Frame
		/// </summary>
		public override bool IsSingleFrame => true;

		/// <summary>
		/// Gets the data.
		/// </summary>
		/// <returns>byte array</returns>
		public override byte[] GetData()
		{
			// The array is returned as stored, so a message that has never been populated yields
			// null, and callers share this array.
			return Data;
		}

		/// <summary>
		/// Populates the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		protected override void Populate(byte[] data)
		{
			// The incoming buffer is copied, so later changes to the caller's array do not affect
			// this message. Any length is kept, not just 8.
			Data = new byte[data.Length];
			System.Array.Copy(data, 0, Data, 0, data.Length);
		}

		/// <summary>
		/// Gets the key values.
		/// </summary>
		/// <returns>IKeyValueCollection</returns>
		public override IKeyValueCollection GetKeyValues()
		{
			// This throws if Data is still null.
			return new KeyValueCollection
			{
				{nameof(Data), Data.ByteArrayToHexString(",")}
			};
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <returns>string representation</returns>
		public override string GetName()
		{
			return "Diagnostic Message";
		}

		#endregion
	}
}
