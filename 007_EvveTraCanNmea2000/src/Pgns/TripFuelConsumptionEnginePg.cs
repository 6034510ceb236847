/*
 * Encodes trip fuel consumption for one engine: an instance byte and four 16-bit little-endian raw
 * fields, nine bytes in all. Each public double property converts its raw field using a
 * PositionResolutions constant, dividing on set and multiplying on get. GetData and SetData move
 * only the raw fields, so the scaling happens only in the properties.
 */
using System.Collections.Generic;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns
{
	[ParameterGroup(ParameterGroupNumber.TripFuelConsumptionEngine)]
    public class TripFuelConsumptionEnginePg : J1939ParameterGroupBase
	{
		/// <summary>
		/// Raw counts. Trip fuel is unsigned, and the three rates are signed 16-bit.
		/// </summary>
		private ushort _tripFuelUsed;
		private short _fuelRateAverage;
		private short _fuelRateEconomy;
		private short _instantaneousFuelRateEconomy;

		public byte EngineInstance { get; set; }

		public double TripFuelUsed
		{
			get { return _tripFuelUsed * PositionResolutions.Resolution0Dot001; }
			// Dividing by the resolution and casting drops any fractional remainder toward zero.
			set { _tripFuelUsed = (ushort)(value / PositionResolutions.Resolution0Dot001); }
		}

		public double FuelRateAverage
		{
			get { return _fuelRateAverage*PositionResolutions.Resolution0Dot0001; }
			set { _fuelRateAverage = (short)(value /PositionResolutions.Resolution0Dot0001); }
		}

		public double FuelRateEconomy
		{
			get { return _fuelRateEconomy * PositionResolutions.Resolution0Dot0001; }
			set { _fuelRateEconomy = (short)(value / PositionResolutions.Resolution0Dot0001); }
		}

		public double InstantaneousFuelRateEconomy
		{
			get { return _instantaneousFuelRateEconomy * PositionResolutions.Resolution0Dot0001; }
			set { _instantaneousFuelRateEconomy = (short)(value / PositionResolutions.Resolution0Dot0001); }
		}

		public override bool IsSingleFrame { get { return false; } }
		public override Priority DefaultPriority { get { return Priority.OtherData; } }

		public override byte[] GetData()
		{
			return new[]
			{
				EngineInstance,
				(byte)_tripFuelUsed,
				(byte)(_tripFuelUsed >> 8),
				(byte)_fuelRateAverage,
				(byte)(_fuelRateAverage >> 8),
				(byte)_fuelRateEconomy,
				(byte)(_fuelRateEconomy >> 8),
				(byte)_instantaneousFuelRateEconomy,
				(byte)(_instantaneousFuelRateEconomy >> 8)
			};
		}

		public override void SetData(byte[] data)
		{
			EngineInstance = data[0];
			// Requires nine bytes. The short casts restore the sign, e.g. bytes 0x18, 0xFC give
			// 0xFC18 = -1000.
			_tripFuelUsed = (ushort)((data[2] << 8) | (data[1]));
			_fuelRateAverage = (short)((data[4] << 8) | (data[3]));
			_fuelRateEconomy = (short)((data[6] << 8) | (data[5]));
			_instantaneousFuelRateEconomy = (short)((data[8] << 8) | (data[7]));
		}

		public override IKeyValueCollection GetKeyValues()
		{
			return new KeyValueCollection
			{
				{nameof(EngineInstance), $"{EngineInstance}"},
				{nameof(TripFuelUsed), $"{_tripFuelUsed}cu m"},
				{nameof(FuelRateAverage), $"{FuelRateAverage}cu-m/h"},
				{nameof(FuelRateEconomy), $"{FuelRateEconomy}cu-m/h"},
				{nameof(InstantaneousFuelRateEconomy), $"{InstantaneousFuelRateEconomy}cu-m/h"},
			};
		}

		public override string GetName()
		{
			return "Trip Fuel Consumption, Engine";
		}

		/// <summary>
		/// Names the property that tells instances of this message apart.
		/// </summary>
		public override IEnumerable<string> GetInstanceIds()
		{
			return new List<string>{"EngineInstance"};
		}
	}
}
