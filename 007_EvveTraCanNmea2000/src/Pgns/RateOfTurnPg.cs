/*
 * Encodes rate of turn as a sequence id byte followed by a signed 32-bit little-endian raw value.
 * The RateOfTurn property converts that raw value to and from degrees.
 */
using System;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup(127251)]
    public class RateOfTurnPg : J1939ParameterGroupBase
    {
        /// <summary>
        /// Raw count in units of 0.03125e-6 radians.
        /// </summary>
        private int _rateOfTurn;

        public override Priority DefaultPriority { get; } = Priority.InformationRequestWithAck;

        public override bool IsSingleFrame { get; } = true;

        public byte SequenceId { get; set; }

        public double RateOfTurn
        {
            get { return _rateOfTurn*0.03125*1e-6*(180/Math.PI); }
            // For example, 1 degree gives π/180 × 32e6 ≈ 558505.36, which Convert.ToInt32 rounds
            // to 558505; values beyond the int range throw.
            set { _rateOfTurn = Convert.ToInt32(value*(Math.PI/180)*32*1e+6); }
        }

        public override byte[] GetData()
        {
            return new[]
            {
                SequenceId,
                (byte) _rateOfTurn,
                (byte) (_rateOfTurn >> 8),
                (byte) (_rateOfTurn >> 16),
                (byte) (_rateOfTurn >> 24)
            };
        }

        public override void SetData(byte[] data)
        {
            SequenceId = data[0];
            // Byte 4 lands in the sign bit, so negative rates decode directly; at least five bytes
            // are required.
            _rateOfTurn = (data[4] << 24) | (data[3] << 16) | (data[2] << 8) | (data[1]);
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection {{nameof(SequenceId), $"{SequenceId}"}, {nameof(RateOfTurn), $"{RateOfTurn}"}};
        }

        public override string GetName()
        {
            return "Rate Of Turn";
        }
    }
}
