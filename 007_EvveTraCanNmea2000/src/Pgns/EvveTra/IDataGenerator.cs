/*
 * Contract for objects that produce a payload both as raw bytes and as a key-value collection,
 * along with a byte size.
 */
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
	public interface IDataGenerator
	{
		int ByteSize { get; }

		byte[] GetData();

		IKeyValueCollection GetKeyValues();
	}
}
