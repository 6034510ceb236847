/*
 * Int-backed kinds of media library entry, 0 to 9, from files and playlists through names and
 * numbers to the play queue.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Entertainment
{
    public enum LibraryDataType : int
    {
        File = 0,
        PlaylistNamed = 1,
        GenreName = 2,
        AlbumName = 3,
        ArtistName = 4,
        TrackName = 5,
        StationName = 6,
        StationNumber = 7,
        FavoriteNumber = 8,
        PlayQueue = 9
    }
}
