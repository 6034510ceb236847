using EvveTra.Can.Messaging;
using EvveTra.Can.Rv.Dgns.AC;

namespace EvveTra.Can.Rv.Dgns
{
	/// <summary>
	/// Inverter AC Status 1
	/// </summary>
	[ParameterGroup(DataGroupNumber.InverterACStatus1)]
	public class InverterAcStatus1Dg : AcPoint1Base
	{
		#region IDataGroup Implementation

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <returns>string</returns>
		public override string GetName()
		{
			return "Inverter AC Status 1";
		}

		#endregion

		#region AcPoint1Base Implementation

		/// <summary>
		/// Gets the instances data.
		/// </summary>
		/// <returns>byte Instance code Instance, Line, InOut</returns>
		protected override byte GetInstancesData()
		{
			// This uses the same layout as the charger message: Instance in bits 0-3, Line in bits
			// 4-5 and InOut in bits 6-7, none of them masked on write.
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
			// The masks give ranges of 0-15 for Instance and 0-3 for Line and InOut.
			Instance = (byte) (data & 0xF);
			Line = (byte) ((data >> 4) & 0x3);
			InOut = (byte) ((data >> 6) & 0x3);
		}

		#endregion
	}
}
