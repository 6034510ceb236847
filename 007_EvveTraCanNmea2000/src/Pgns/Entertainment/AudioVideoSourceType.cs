/*
 * Int-backed audio and video source kinds numbered 0 to 24 without gaps, with 253, 254 and 255 for
 * reserved, error and not available.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Entertainment
{
    public enum AudioVideoSourceType : int
    {
        VesselAlarm = 0,
        AM = 1,
        FM = 2,
        Weather = 3,
        DAB = 4,
        Aux = 5,
        USB = 6,
        CD = 7,
        MP3 = 8,
        AppleiOS = 9,
        Android = 10,
        Bluetooth = 11,
        SiriusXM = 12,
        Pandora = 13,
        Spotify = 14,
        Slacker = 15,
        Songra = 16,
        AppleRadio = 17,
        LastFM = 18,
        Ethernet = 19,
        VideoMP4 = 20,
        VideoDVD = 21,
        VideoBlueRay = 22,
        HDMI = 23,
        Video = 24,

        /// <summary>
        /// Values 25 to 252 have no name here; casting one of them still yields an enum value,
        /// which then prints as a plain number.
        /// </summary>
        Reserved = 253,
        Error = 254,
        NotAvailable = 255
    }
}
