/*
 * Reads a netlist XML file into memory and extracts the base64 payloads of its transfer packets
 * and the netlist checksum. Packets are matched by element name at any depth under the
 * signalsDataTransferPackets and propertiesDataTransferPackets sections. Their data attribute
 * values come back in document order. GetNetListData loads the file once and materializes
 * everything, while each single-section reader loads the file again and returns a deferred query
 * over the loaded tree.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace EvveTra.Switching.Services.NetList
{
    /// <summary>
    /// Netlist result data
    /// </summary>
    public class NetListFileResult
    {
        public IEnumerable<string> Base64SignalsNetListTransferPacket { get; set; }

        public IEnumerable<string> Base64PropertiesNetListTransferPacket { get; set; }

        public uint Checksum { get; set; }
    }

    public static class FileNetlistReader
    {
        public static NetListFileResult GetNetListData(string filePath)
        {
            var netListResult = new NetListFileResult();

            var doc = LoadDocument(filePath);
            var descendants = doc.Descendants(XName.Get("signalsDataTransferPackets")).Descendants(XName.Get("netListTransferPacket"));

            // Only an unqualified attribute named data matches, and ToArray captures the values
            // now so the result does not re-run the query later.
            netListResult.Base64SignalsNetListTransferPacket = descendants.Attributes().Where(a => a.Name== "data").Select(x => x.Value).ToArray();


            descendants = doc.Descendants(XName.Get("propertiesDataTransferPackets")).Descendants(XName.Get("netListTransferPacket"));

            netListResult.Base64PropertiesNetListTransferPacket = descendants.Attributes().Where(a => a.Name == "data").Select(x => x.Value).ToArray();


            // First throws when the file has no netList element. The next line throws when that
            // element lacks checkSum or its value is not a non-negative integer within uint range.
            var netListElement = doc.Descendants(XName.Get("netList")).First();

            netListResult.Checksum = uint.Parse(netListElement.Attributes().First(a => a.Name == "checkSum").Value);

            return netListResult;
        }

        public static IEnumerable<string> GetBase64SignalsNetListTransferPacket(string filePath)
        {
            var doc = LoadDocument(filePath);
            var descendants = doc.Descendants(XName.Get("signalsDataTransferPackets")).Descendants(XName.Get("netListTransferPacket"));

            return descendants.Attributes().Where(a => a.Name == "data").Select(x => x.Value);
        }

        public static IEnumerable<string> GetBase64PropertiesNetListTransferPacket(string filePath)
        {
            var doc = LoadDocument(filePath);
            var descendants = doc.Descendants(XName.Get("propertiesDataTransferPackets")).Descendants(XName.Get("netListTransferPacket"));

            return descendants.Attributes().Where(a => a.Name == "data").Select(x => x.Value);
        }

        private static XDocument LoadDocument(string filePath)
        {
            // DTDs are skipped, and with no resolver nothing external is fetched while parsing.
            var settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Ignore,
                XmlResolver = null
            };

            // The reader can be disposed right after loading because XDocument keeps the whole
            // tree in memory.
            using (var reader = XmlReader.Create(filePath, settings))
            {
                return XDocument.Load(reader);
            }
        }
    }
}
