/*
 * Reply to the bootloader info request, group function 177. After the base header come a program
 * type byte and four sub-structures in a fixed order. Each part parses from a given offset and
 * returns the offset after itself, so Populate chains them; ToBytes concatenates them in the same
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class BootloadingGetBootloaderInfoReplyPg : BootloadingPgBase
    {
        /// <summary>
        /// The parts are created here so ToBytes and GetKeyValues work on an instance that was
        /// never populated.
        /// </summary>
        public BootloadingGetBootloaderInfoReplyPg()
        {
            GroupFunction = 177;
            InformationExchange = new InformationExchangePart();
            GlobalInformation = new GlobalInformationPart();
            ProductionParameters = new ProductionParametersPart();
            HardwareArmaments = new HardwareArmamentsPart();
        }

        public ProgramType CurrentlyRunningProgram { get; set; }
        public InformationExchangePart InformationExchange { get; set; }
        public GlobalInformationPart GlobalInformation { get; set; }
        public ProductionParametersPart ProductionParameters { get; set; }
        public HardwareArmamentsPart HardwareArmaments { get; set; }
        
        protected override IEnumerable<byte> ToBytes()
        {
            return base.ToBytes()
                .Concat(new[] { (byte)CurrentlyRunningProgram })
                .Concat(InformationExchange.ToBytes())
                .Concat(GlobalInformation.ToBytes())
                .Concat(ProductionParameters.ToBytes())
                .Concat(HardwareArmaments.ToBytes());
        }

        protected override int Populate(byte[] data)
        {
            var count = base.Populate(data);
            CurrentlyRunningProgram = (ProgramType)data[count];
            // Each part is replaced with a new instance before parsing, so nothing from an earlier
            // message carries over. The first part starts at count + 1, just past the program type
            // byte.
            InformationExchange = new InformationExchangePart();
            count = InformationExchange.Populate(data, count + 1);
            GlobalInformation = new GlobalInformationPart();
            count = GlobalInformation.Populate(data, count);
            ProductionParameters = new ProductionParametersPart();
            count = ProductionParameters.Populate(data, count);
            HardwareArmaments = new HardwareArmamentsPart();
            // The offset returned by the last part is not needed, because the method returns
            // data.Length.
            HardwareArmaments.Populate(data, count);
            return data.Length;
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var result = base.GetKeyValues();
            result.Add(nameof(CurrentlyRunningProgram), $"{CurrentlyRunningProgram}");
            // Each part's key-value pairs are merged into the result in the same order as on the
            // wire.
            result.Add(InformationExchange.GetKeyValues());
            result.Add(GlobalInformation.GetKeyValues());
            result.Add(ProductionParameters.GetKeyValues());
            result.Add(HardwareArmaments.GetKeyValues());
            return result;
        }
        public override string GetName() { return "EvveTra Bootloading: Get Bootloader Info Reply"; }
    }
}
