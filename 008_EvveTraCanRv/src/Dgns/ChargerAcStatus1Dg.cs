using EvveTra.Can.Messaging;
using EvveTra.Can.Rv.Dgns.AC;

namespace EvveTra.Can.Rv.Dgns
{
	/// <summary>
	/// Charger AC Status 1
	/// </summary>
	[ParameterGroup(DataGroupNumber.ChargerACStatus1)]
	public class ChargerAcStatus1Dg : AcPoint1Base
	{
		#region IDataGroup Implementation

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <returns>string</returns>
		public override string GetName()
		{
			return "Charger AC Status 1";
		}

		#endregion

		#region AcPoint1Base Implementation

		/// <summary>
		/// Gets the instances data.
		/// </summary>
		/// <returns>byte Instance code Instance, Line, InOut</returns>
		protected override byte GetInstancesData()
		{
			// Instance fills bits 0-3, Line bits 4-5 and InOut bits 6-7. None of them are masked,
			// so an Instance above 15 corrupts Line and InOut, and a Line above 3 corrupts InOut.
			return
				(byte)
					(Instance | (Line << 4) | (InOut << 6));
		}

		/// <summary>
		/// Populates the instances.
		/// </summary>
		/// <param name="data">The data.</param>
		protected override void PopulateInstances(byte data)
		{
			// The read masks match the widths used when writing, so only values inside those
			// widths survive a round trip.
			Instance = (byte) (data & 0xF);
			Line = (byte) ((data >> 4) & 0x3);
			InOut = (byte) ((data >> 6) & 0x3);
		}

		#endregion
	}
}
