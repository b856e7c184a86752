/*
 * Every field is kept as text, numbers such as PlayCount and TrackNumber included, and only the
 * album art is held as a BitmapImage.
 */
using System.Windows.Media.Imaging;

namespace Winplayer
{
    /// <summary>One row of the song list.</summary>
    public class MusicItem
    {
        public string Number { get; set; }
        public string Title { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Duration { get; set; }
        public string PlayCount { get; set; }
        public string TrackNumber { get; set; }
        public BitmapImage AlbumArtImage { get; set; }
    }
}
