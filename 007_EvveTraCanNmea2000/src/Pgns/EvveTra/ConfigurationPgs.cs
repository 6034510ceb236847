using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.Configuration;
using EvveTra.Infrastructure.Text;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    /// <summary>
    /// The unit and channel configuration messages (EvveTra PGN 100400).
    /// </summary>
    public abstract class ConfigurationPgBase : EvveTraGroupFunctionPgBase
    {
        public override int EvveTraPgn => 100400;
    }

    /// <summary>
    /// A unit configuration parameter: its id, the length of its value and the value.
    /// </summary>
    public class UnitConfigurationParameter
    {
        public UnitConfigurationParameter(UnitConfigurationParameterIdType id, byte[] value)
        {
            Id = id;
            Value = value;
        }

        public UnitConfigurationParameterIdType Id { get; }

        public byte[] Value { get; }

        public IEnumerable<byte> GetData()
        {
            // Id byte, length byte, then the value. Example: a 2-byte value gives four bytes: id,
            // 2, v0, v1.
            return new[] { (byte)Id, (byte)Value.Length }.Concat(Value);
        }
    }

    /// <summary>
    /// Every type here maps to PGN 126720 through the conditional resolver, so many types share one
    /// PGN.
    /// </summary>
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class WriteChannelConfigurationPg : ConfigurationPgBase
    {
        public WriteChannelConfigurationPg()
        {
            GroupFunction = 1;
        }

        public override string GetName() => "EvveTra Configuration: Write Channel Configuration";
    }

    /// <summary>
    /// Sets parameters of the unit with the given serial number and configuration type, which
    /// lets it be addressed before it has an id: serial (4 bytes), type, parameter count, then
    /// the parameters.
    /// </summary>
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class WriteUnitConfigurationPg : ConfigurationPgBase
    {
        public WriteUnitConfigurationPg()
        {
            GroupFunction = 2;
        }

        public uint UnitSerial { get; set; }

        public byte ConfigurationType { get; set; }

        public List<UnitConfigurationParameter> Parameters { get; set; } = new List<UnitConfigurationParameter>();

        protected override IEnumerable<byte> ToBytes()
        {
            return base.ToBytes()
                .Concat(BitConverter.GetBytes(UnitSerial))
                .Concat(new[] { ConfigurationType, (byte)Parameters.Count })
                .Concat(Parameters.SelectMany(p => p.GetData()));
        }

        protected override int Populate(byte[] data)
        {
            var count = base.Populate(data);
            // If the base consumed n bytes: serial at n..n+3, type at n+4, count at n+5, first
            // parameter at n+6.
            UnitSerial = BitConverter.ToUInt32(data, count);
            ConfigurationType = data[count + 4];
            var parameterCount = data[count + 5];
            count += 6;
            Parameters = new List<UnitConfigurationParameter>();
            for (var i = 0; i < parameterCount; i++)
            {
                // Each parameter has its id at count, its length at count+1 and its value from
                // count+2. The cursor then moves on 2 + length; a 3-byte value moves it 5.
                var length = data[count + 1];
                Parameters.Add(new UnitConfigurationParameter((UnitConfigurationParameterIdType)data[count], data.Skip(count + 2).Take(length).ToArray()));
                count += 2 + length;
            }
            // The offset just past the last parameter, as the number of bytes consumed.
            return count;
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var result = base.GetKeyValues();
            result.Add(nameof(UnitSerial), $"{UnitSerial}");
            result.Add(nameof(ConfigurationType), $"{ConfigurationType}");
            foreach (var parameter in Parameters)
            {
                // Keyed by the parameter id, with the value as comma-separated hex.
                result.Add($"{parameter.Id}", parameter.Value.ByteArrayToHexString(","));
            }
            return result;
        }

        public override string GetName() => "EvveTra Configuration: Write Unit Configuration";
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class ReadChannelConfigurationSettingsPg : ConfigurationPgBase
    {
        public ReadChannelConfigurationSettingsPg()
        {
            GroupFunction = 3;
        }

        public override string GetName() => "EvveTra Configuration: Read Channel Configuration Settings";
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class ReadChannelConfigurationReplyPg : ConfigurationPgBase
    {
        public ReadChannelConfigurationReplyPg()
        {
            GroupFunction = 4;
        }

        public override string GetName() => "EvveTra Configuration: Read Channel Configuration Reply";
    }

    /// <summary>
    /// The unit's answer to a configuration message: the acknowledge type byte.
    /// </summary>
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class ConfigurationAcknowledgementPg : ConfigurationPgBase
    {
        public ConfigurationAcknowledgementPg()
        {
            GroupFunction = 0x10;
        }

        public AcknowledgeType AckType { get; set; }

        protected override IEnumerable<byte> ToBytes()
        {
            return base.ToBytes().Concat(new[] { (byte)AckType });
        }

        protected override int Populate(byte[] data)
        {
            var count = base.Populate(data);
            // The byte is cast without a check, so an undefined acknowledge type keeps its number.
            AckType = (AcknowledgeType)data[count];
            return count + 1;
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var result = base.GetKeyValues();
            result.Add(nameof(AckType), $"{AckType}");
            return result;
        }

        public override string GetName() => "EvveTra Configuration: Acknowledgement";
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class RequestSlaveConfigurationChecksumPg : ConfigurationPgBase
    {
        public RequestSlaveConfigurationChecksumPg()
        {
            GroupFunction = 0x11;
        }

        public override string GetName() => "EvveTra Configuration: Request Slave Configuration Checksum";
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class SlaveConfigurationChecksumReplyPg : ConfigurationPgBase
    {
        public SlaveConfigurationChecksumReplyPg()
        {
            GroupFunction = 0x12;
        }

        public override string GetName() => "EvveTra Configuration: Slave Configuration Checksum Reply";
    }
}
