/*
 * Converts the configuration-information parameter group between three text properties and a
 * variable-length byte payload. Each string is stored as a two-byte header (total field length,
 * then an encoding code) followed by its bytes. SetData walks the fields in order, and each
 * field's end index is the start of the next. The key-value and field-number accessors expose the
 * same three strings as fields 1 to 3.
 */
using System;
using System.Text;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup((int)ParameterGroupNumber.ConfigurationInformation)]
    public class ConfigurationInformationPg : J1939ParameterGroupBase
    {
        /// <summary>
        /// Gets or sets the installation description1.
        /// </summary>
        /// <value>
        /// The installation description1.
        /// </value>
        public string InstallationDescription1 { get; set; }

        /// <summary>
        /// Gets or sets the installation description2.
        /// </summary>
        /// <value>
        /// The installation description2.
        /// </value>
        public string InstallationDescription2 { get; set; }

        /// <summary>
        /// Gets or sets the manufacturer information.
        /// </summary>
        /// <value>
        /// The manufacturer information.
        /// </value>
        public string ManufacturerInformation { get; set; }


        /// <summary>
        /// 255 is the J1939 global address, so this group is broadcast rather than sent to one
        /// node.
        /// </summary>
        public override int DestinationAddress
        {
            get { return 255; }
        }

        /// <summary>
        /// The payload length grows with the strings, so the group is always treated as
        /// multi-frame, even when short.
        /// </summary>
        public override bool IsSingleFrame
        {
            get { return false; }
        }

        public override Priority DefaultPriority
        {
            get { return Priority.InformationalProprietaryOrDefault; }
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <returns></returns>
        public override byte[] GetData()
        {
            // Each field takes its string length plus two header bytes, hence the extra 6. For
            // example, "AB", "" and "XYZ" give 2+0+3+6 = 11 bytes. All three properties must be
            // non-null here.
            byte[] data = new byte[InstallationDescription1.Length + InstallationDescription2.Length + ManufacturerInformation.Length + 6];

            int index = 0;
            AddBytesString(data, index, InstallationDescription1);
            index += InstallationDescription1.Length + 2;
            AddBytesString(data, index, InstallationDescription2);
            index += InstallationDescription2.Length + 2;
            AddBytesString(data, index, ManufacturerInformation);

            return data;
        }

        public override void SetData(byte[] data)
        {
            // Each call returns the index just past its field. Once the data runs out, GetString
            // returns an empty string, so missing trailing fields decode as empty.
            InstallationDescription1 = GetString(data, 0, out int index);
            InstallationDescription2 = GetString(data, index, out index);
            ManufacturerInformation = GetString(data, index, out int _);
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection()
            {
                {"InstallationDescription1",InstallationDescription1 },
                {"InstallationDescription2", InstallationDescription2},
                {"ManufacturerInformation", ManufacturerInformation }
            };
        }

        public override string GetName()
        {
            return "Configuration Information";
        }

        /// <summary>
        /// Adds the length and ASCII bytes.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="index">The index.</param>
        /// <param name="content">The content.</param>
        private void AddBytesString(byte[] data, int index, string content)
        {
            // The length byte counts the two header bytes as well as the text, so "ABC" is stored
            // as 5, 1, 'A', 'B', 'C'.
            data[index] = (byte)(content.Length + 2);
            // Code 1 marks ASCII text; GetString decodes any other code as UTF-16.
            data[index + 1] = 1;
            Array.Copy(Encoding.ASCII.GetBytes(content), 0, data, index + 2, content.Length);
        }

        private string GetString(byte[] data, int index, out int lastIndex)
        {
            // If no header byte is left at this index, the field is absent and the next field
            // starts at the same index.
            if (data.Length < index + 1)
            {
                lastIndex = index;
                return "";
            }

            byte len = data[index];
            // len includes the header, so len + index is where the following field begins: length
            // 5 at index 0 puts the next field at 5.
            lastIndex = len + index;
            // If the declared length runs past the end, the result is empty. lastIndex is already
            // past the end, so later reads are empty too.
            if (data.Length < lastIndex)
            {
                return "";
            }

            byte code = data[index + 1];
            return code == 1
                ? Encoding.ASCII.GetString(data, index + 2, len - 2)
                : Encoding.Unicode.GetString(data, index + 2, len - 2);
        }

        public override int GetFieldSize(int fieldNumber)
        {
            switch (fieldNumber)
            {
                case 1:
                    // Sizes are in bits and cover only the characters, not the two header bytes.
                    return InstallationDescription1.Length * 8;
                case 2:
                    return InstallationDescription2.Length * 8;
                case 3:
                    return ManufacturerInformation.Length * 8;
                default:
                    throw new ArgumentException(string.Format("FieldNumber: {0} does not exists", fieldNumber));
            }
        }

        public override object GetFieldValue(int fieldNumber)
        {
            switch (fieldNumber)
            {
                case 1:
                    return InstallationDescription1;
                case 2:
                    return InstallationDescription2;
                case 3:
                    return ManufacturerInformation;
                default:
                    throw new ArgumentException(string.Format("FieldNumber: {0} does not exists", fieldNumber));
            }
        }

        /// <summary>
        /// Each known field is decoded from the whole array as ASCII, with no header bytes
        /// expected, and reports success. Unknown field numbers throw.
        /// </summary>
        public override bool SetFieldValue(int fieldNumber, byte[] data)
        {
            switch (fieldNumber)
            {
                case 1:
                    InstallationDescription1 = Encoding.ASCII.GetString(data);
                    break;
                case 2:
                    InstallationDescription2 = Encoding.ASCII.GetString(data);
                    break;
                case 3:
                    ManufacturerInformation = Encoding.ASCII.GetString(data);
                    break;
                default:
                    throw new ArgumentException(string.Format("FieldNumber: {0} does not exists", fieldNumber));
            }
            return true;
        }



    }
}
