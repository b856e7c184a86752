/*
 * Drives the app through its host one user job at a time: each test launches the play page,
 * sometimes with a playSong query, acts through Do, then checks the page text from Show, named
 * controls' Text, the player's queue and state, and console output. Expected titles, lengths and
 * lyric lines come from the fixture library and lyric server the base class builds.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Winplayer.Tests
{
    // One test a job of the app, driven as the host drives it.
    public class JobTests : PhoneTest
    {
        [Fact]
        public void StartShowsARandomSongWithArtAndPlayButton()
        {
            Launch();
            // A launch without a query picks a song at random, so the expected song is looked up
            // by the name shown; its album decides the expected art size, 3 bytes for the One.jpg
            // fixture.
            Song song = new MediaLibrary().Songs.Single(s => s.Name == Text("SongName"));
            Assert.StartsWith("/PlayPage.xaml\n", Show);
            Assert.Equal(song.Artist.Name, Text("ArtistName"));
            Assert.Contains("SongAlbumArtImage: image " + (song.Album.Name == "One" ? 3 : 170) + " bytes", Show);
            Assert.Contains("[播放]", Show);
        }

        [Fact]
        public void StartWithAnEmptyLibrarySaysSo()
        {
            // The library points at a fresh empty folder; tapping the lyric button afterwards only
            // checks that it does not throw with no song.
            MediaLibrary.Folder = Directory.CreateTempSubdirectory().FullName;
            Launch();
            Assert.Equal("no songs in library", Text("SongName"));
            Do("tap 歌词");
        }

        [Fact]
        public void PlayPauseAndResumeTheShownSong()
        {
            Launch();
            Do("tap 播放", "wait 300");
            Assert.Equal(Text("SongName"), Active.Name);
            Assert.Contains("[history] " + Active.Name + " playSong=", Output.ToString());
            // Buttons[1] is the play/pause button, whose text and icon switch with each tap.
            ApplicationBarIconButton button = (ApplicationBarIconButton)Host.Page.ApplicationBar.Buttons[1];
            Assert.Equal("暂停 Images/pause.png", button.Text + " " + button.IconUri);
            Do("tap 暂停");
            TimeSpan at = MediaPlayer.PlayPosition;
            Assert.Equal("Paused 播放 Images/play.png", MediaPlayer.State + " " + button.Text + " " + button.IconUri);
            Do("tap 播放", "wait 200");
            // After 200 ms of resumed play the position must be at least 150 ms past the paused
            // one, leaving 50 ms slack.
            Assert.True(MediaPlayer.PlayPosition >= at + TimeSpan.FromMilliseconds(150));
        }

        [Fact]
        public void TheButtonFollowsThePlayerToTheSongsEnd()
        {
            // Dawn lasts one second, so 1.2 s of waiting passes its end and the button must show
            // play again.
            Launch("playSong=4");
            Do("wait 1200");
            Assert.Contains("[播放]", Show);
        }

        [Fact]
        public void PreviousAndNextInLibraryOrderWithTheirOwnLength()
        {
            Launch("playSong=1");
            Do("tap 下一首", "wait 300");
            Assert.Equal("Beta Beta", Text("SongName") + " " + Active.Name);
            // Beta lasts 40 s; after 0.3 s the remaining 39.7 s shows as -00:39, so the time is
            // cut down to whole seconds and uses the new song's length.
            Assert.Equal("-00:39", Text("righttime"));
            // From Beta, next reaches 晨光, then three previous taps reach Alpha, and the last tap
            // stays there because Alpha is first.
            Do("tap 下一首", "tap 上一首", "tap 上一首", "tap 上一首");
            Assert.Equal("Alpha Alpha", Text("SongName") + " " + Active.Name);
        }

        [Fact]
        public void PlaybackTime()
        {
            Launch("playSong=1");
            Do("wait 1100");
            // Alpha lasts 30 s: after 1.1 s elapsed shows 00:01, the remaining 28.9 s shows
            // -00:28, and 1.1 of 30 is 3.7 percent, shown as 3.
            Assert.Equal("00:01 -00:28", Text("lefttime") + " " + Text("righttime"));
            Assert.Contains("musicprogressbar: 3\n", Show);
        }

        [Fact]
        public void LyricIsFetchedStoredShownInOrderAndFollowsTheSong()
        {
            Launch("playSong=3");
            // The fixture lyric has 天亮了 at 0.5 s and 走吧 at 1.2 s and 2.0 s, one row per time tag;
            // the starred row is the current one.
            WaitFor("* 天亮了");
            Assert.Contains("  * 天亮了\n    走吧\n    走吧\n", Show);
            Assert.Contains("天亮了", LyricManager.GetStoredLyric("晨光"));
            WaitFor("* 走吧");
            Assert.Contains("    天亮了\n  * 走吧\n    走吧\n", Show);
            // With no server listening, coming back to 晨光 must show the stored lyric; Dawn gets an
            // empty stored lyric so moving to it tries that case.
            LyricManager.Server = FreeAddress();
            LyricManager.StoreLyric("", "Dawn");
            Do("tap 上一首", "wait 2100", "tap 下一首");
            Assert.Contains("  * 天亮了\n", Show);
            Do("tap 下一首", "wait 100");
        }

        [Fact]
        public void SongListShowsEverySong()
        {
            Launch();
            Do("tap 列表");
            SongCollection songs = new MediaLibrary().Songs;
            // PlayCount is read from the library because the fixture does not fix it.
            Assert.Contains("Number=1, Title=Alpha, Artist=Ann, Album=One, Duration=00:30, PlayCount=" + songs[0].PlayCount + ", TrackNumber=1 / 2, AlbumArtImage=image 3 bytes", Show);
            Assert.Contains("Number=4, Title=Dawn, Artist=Bo, Album=Two, Duration=00:01, PlayCount=" + songs[3].PlayCount + ", TrackNumber=2 / 2, AlbumArtImage=image 160 bytes", Show);
        }

        [Fact]
        public void SearchFiltersByTitleAndBackShowsAll()
        {
            Launch();
            Do("tap 列表", "tap 搜索");
            Assert.Contains("header: (collapsed)", Show);
            Do("type searchbox ALP", "enter searchbox");
            Assert.Single(Regex.Matches(Show, "Title="));
            Do("back");
            Assert.Equal(4, Regex.Matches(Show, "Title=").Count);
            Assert.Contains("/MainContent.xaml\nheader: \n", Show);
        }

        [Fact]
        public void ChoosingASongPlaysIt()
        {
            Launch("playSong=1");
            // The list selection is zero-based, so item 2 is 晨光, while the playSong query is
            // one-based.
            Do("tap 暂停", "tap 列表", "select playlist 2");
            WaitFor("* 天亮了");
            Assert.Equal("晨光 晨光 Playing", Text("SongName") + " " + Active.Name + " " + MediaPlayer.State);
            Assert.Contains("* 天亮了", Show);
            Do("tap 上一首", "tap 暂停", "tap 关于", "back");
            Assert.Equal("Beta Beta Paused", Text("SongName") + " " + Active.Name + " " + MediaPlayer.State);
        }

        [Fact]
        public void HomeShowsWhatIsPlaying()
        {
            Launch("playSong=3");
            WaitFor("* 天亮了");
            Do("tap 列表", "tap 主页");
            Assert.StartsWith("/PlayPage.xaml\nSongName: 晨光\n", Show);
            Assert.Contains("* 天亮了", Show);
            Assert.Contains("[暂停]", Show);
        }

        [Fact]
        public void ChosenLyricIsStoredAndShownForThePlayingSong()
        {
            Launch("playSong=3");
            WaitFor("* 天亮了");
            Do("tap 歌词");
            Assert.Equal("晨光 小林", Text("titlebox") + " " + Text("artistbox"));
            Do("type artistbox 合唱", "tap 搜索");
            WaitFor("LrcID=");
            Do("select lyriclist 0", "tap 同步");
            WaitFor("* 合唱");
            Assert.StartsWith("/PlayPage.xaml?Lyric=", Show);
            Assert.Contains("SongName: 晨光", Show);
            Assert.Contains("* 合唱", Show);
            Assert.Contains("合唱", LyricManager.GetStoredLyric("晨光"));
        }

        [Fact]
        public void AboutOpensFromThePlayer()
        {
            Launch();
            Do("tap 关于");
            Assert.IsType<About>(Host.Page);
        }

        [Fact]
        public void HistoryItemLaunchPlaysThatSong()
        {
            Launch("playSong=2");
            Do("tap 暂停", "tap 播放");
            MediaPlayer.Stop();
            // The history line written on play carries a launch query; launching with it must
            // start Beta again after the player was stopped.
            Launch(Regex.Match(Output.ToString(), @"\[history\] Beta (\S+)").Groups[1].Value);
            Assert.Equal("Beta Beta Playing", Text("SongName") + " " + Active.Name + " " + MediaPlayer.State);
        }
    }
}
