/*
 * Temperature source codes from 0, sea, to 14, exhaust gas, covering measured places and derived
 * values such as dew point, wind chill and heat index; 253 means not supported, 254 error, and 255
 * no change or data not available.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Environmental
{
	public enum TemperatureSource
	{
		SeaTemperature = 0,
		OutsideTemperature = 1,
		InsideTemperature = 2,
		EngineRoomTemperature = 3,
		MainCabinTemperature = 4,
		LiveWellTemperature = 5,
		BaitWellTemperature = 6,
		RefrigerationTemperature = 7,
		HeatingSystemTemperature = 8,
		DewPointTemperature = 9,
		WindChillTemperatureApparent = 10,
		WindChillTemperatureTheoretical = 11,
		HeatIndexTemperature = 12,
		FreezerTemperature = 13,
		ExhaustGasTemperature = 14,
		NotSupported = 253,
		Error = 254,
		NoChangeDataNotAvailable = 255
    };
}
