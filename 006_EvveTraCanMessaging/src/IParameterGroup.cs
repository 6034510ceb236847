using System;
using System.Collections.Generic;

namespace EvveTra.Can.Messaging
{
    /// <summary>
    ///     Should be implemented by all parameter groups
    /// </summary>
    public interface IParameterGroup : IIdentifier
    {
        /// <summary>
        ///     Gets the priority of the frame
        /// </summary>
        Priority DefaultPriority { get; }

        /// <summary>
        ///     Returns true is the message is a single frame
        /// </summary>
        bool IsSingleFrame { get; }

        /// <summary>
        ///     When the parameter group was last created, or in the case of a sent parameter group, last updated
        /// </summary>
        DateTime Timestamp { get; set; }

        /// <summary>
        ///     Gets the byte array representation of the data
        /// </summary>
        /// <returns></returns>
        byte[] GetData();
        /// <summary>
        /// Gets the number of significant bits in the parameter. The field members are optional:
        /// a parameter group without numbered fields throws NotSupportedException.
        /// </summary>
        /// <param name="fieldNumber"></param>
        /// <returns></returns>
        int GetFieldSize(int fieldNumber) => throw new NotSupportedException();


        /// <summary>
        /// Gets the value of a parameter field, performs implicit boxing of value if required.This can be useful 
        /// if handling an unknown type, however recommended use of the GetFieldValue&lt;T&gt; method instead as this
        /// will perform explicit (direct) conversion
        /// </summary>
        /// <param name="fieldNumber"></param>
        object GetFieldValue(int fieldNumber) => throw new NotSupportedException();

        /// <summary>
        /// Sets the raw value of a parameter field. This will fail if the size of the byte array exceedes the size of the parameter field.
        /// To set values at specific offsets use offset overload
        /// </summary>
        /// <param name="fieldNumber"></param>
        /// <param name="data"></param>
        bool SetFieldValue(int fieldNumber, byte[] data) => throw new NotSupportedException();

        /// <summary>
        ///     Parses the given byte array and assigns the relevant properties
        /// </summary>
        /// <param name="data"></param>
        void SetData(byte[] data);

        /// <summary>
        /// Gets all instance ids of the parameter group. This will return Enumerable.Empty if the parameter group type is not instance specific.
        /// Parameter groups can have different meanings depending on the instance field, but are always derived from the base pgn value. However
        /// this only applies to a limited number of pgns, with the rest reffering directly to pgn value =. The ones that do implement this provide the mapping N2K_PGN_INSTANCE. 
        /// </summary>
        /// <returns></returns>
        IEnumerable<string> GetInstanceIds();

        /// <summary>
        ///     Gets a friendly name of the parameter group, as specified in the NMEA 2000® data base
        /// </summary>
        /// <returns></returns>
        string GetName();

        /// <summary>
        /// Gets a text only summary of the parameter group and it's key values
        /// </summary>
        /// <returns></returns>
        string ToText();

        /// <summary>
        /// Name and value pairs used for text output; GenericPgn returns one entry, "Data".
        /// </summary>
        IKeyValueCollection GetKeyValues();
    }
}
