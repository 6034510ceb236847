/*
 * Turns the XElement set in Xml into a Firmware through Firmware.FromXml and stores it as Result.
 */
using System.Xml.Linq;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.Model;

namespace EvveTra.Studio.Business.Queries
{
    public class FirmwareFromXmlQuery : Query<Firmware>
    {
        public XElement Xml { get; set; }

        public override void Execute()
        {
            Firmware firmware = Firmware.FromXml(this.Xml);

            this.Result = firmware;
        }
    }
}
