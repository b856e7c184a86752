using System.IO;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Winplayer.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void StartShowsARandomSongWithArtAndPlayButton()
        {
            Launch();
            string show = Host.Show();
            Assert.StartsWith("/PlayPage.xaml\n", show);
            Assert.Contains("[播放]", show);
            string art = Text("SongName") == "晨光" ? "image 170 bytes" : "image 3 bytes";
            Assert.Contains(Text("SongName") + "\nArtistName: " + (art == "image 3 bytes" ? "Ann" : "小林") + "\nSongAlbumArtImage: " + art, show);
        }

        [Fact]
        public void StartWithAnEmptyLibrarySaysSo()
        {
            MediaLibrary.Folder = Directory.CreateTempSubdirectory().FullName;
            Launch();
            Assert.Equal("no songs in library", Text("SongName"));
        }
    }
}
