/*
 * Parses firmware XML text stored as a resource string and passes the root element to
 * FirmwareFromXmlQuery through ExecuteQuery, whose Firmware becomes this query's Result.
 */
using System.Xml.Linq;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.Model;
using EvveTra.Studio.Model.Resources;

namespace EvveTra.Studio.Business.Queries
{
    public class DefaultFirmwareQuery : Query<Firmware>
    {
        public override void Execute()
        {
            XElement firmwareXml = this.GetDefaultFirmwareXml();
            this.Result = this.ExecuteQuery(
                new FirmwareFromXmlQuery
                {
                    Xml = firmwareXml
                });
        }

        private XElement GetDefaultFirmwareXml()
        {
            return XElement.Parse(Firmwares._1_0_0);
        }
    }
}
