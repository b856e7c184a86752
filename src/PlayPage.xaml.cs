/*
 * Plays songs from the device library through the XNA MediaPlayer and shows time-synced, scrolling
 * lyrics. OnNavigatedTo picks the song from a chosen library number, from what the player is
 * already playing, or at random, and the Loaded handler fills in metadata and starts a song chosen
 * by number. Lyrics come from a local store, or from a search whose first match is downloaded and
 * stored; SortRows turns them into ordered rows and TextBlocks. A 33 ms timer then compares the
 * play position with the row times to highlight and scroll the lyrics, updates the time labels and
 * the progress bar, and pumps the XNA dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Devices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Windows.Threading;
using System.Net.NetworkInformation;
using System.IO;
namespace Winplayer
{
    public partial class PlayPage : PhoneApplicationPage
    {
        /// <summary>
        /// Key for a 1-based library song number, used in the query string from the playlist page
        /// and in the PlayerContext written by AddToHistory.
        /// </summary>
        private const string _playSongKey = "playSong";
        private Song _playingSong = null;
        /// <summary>
        /// Set when OnNavigatedTo received a song number, so the Loaded handler starts that song
        /// once and then clears the flag.
        /// </summary>
        private bool _historyItemLaunch = false;
        /// <summary>
        /// True after a pause from this page. PlaySong resumes only while this is set; otherwise it
        /// starts _playingSong from the beginning.
        /// </summary>
        private bool IsPause = true;
        /// <summary>
        /// Duration of the current song in ticks, used for the remaining-time label and the
        /// progress percentage.
        /// </summary>
        private long ticks = 0;
        /// <summary>
        /// Index in rows of the highlighted line. Its TextBlock sits at child rowindex + 5 because
        /// SortRows puts five blank blocks first.
        /// </summary>
        private int rowindex = 0;
        /// <summary>
        /// Lyric lines sorted by time, or null while none are loaded, which skips the timer's lyric
        /// step.
        /// </summary>
        private List<RowItem> rows = null;
        /// <summary>
        /// Zero-based index of _playingSong in MediaLibrary.Songs, or -1 when none is known;
        /// previous and next move it.
        /// </summary>
        private int mindex = -1;
        /// <summary>
        /// Sets up the repeating timer that drives the lyrics and the time display, and subscribes
        /// to player state changes.
        /// </summary>
        public PlayPage()
        {
            InitializeComponent();
            DispatcherTimer dispatchTimer = new DispatcherTimer();
            // 1000 / 30 is integer division, so the timer ticks about every 33 ms.
            dispatchTimer.Interval = TimeSpan.FromMilliseconds(1000 / 30);
            dispatchTimer.Tick += (e, f) =>
            {
                // The lyric step runs only while a next line exists and the player is playing.
                if (rows != null && rows.Count > rowindex + 1)
                {
                    if (MediaPlayer.State == MediaState.Playing)
                    {
                        // Row times are in hundredths of a second, so multiplying by 10 gives
                        // milliseconds to compare with the play position.
                        if (rows[rowindex + 1].time * 10 > MediaPlayer.PlayPosition.TotalMilliseconds)
                        {
                            // Before the next line is due, the view creeps down by 123 divided by
                            // the gap between the two line times, e.g. lines at 1000 and 1300 add
                            // 0.41 pixels per tick. Max(1, ...) keeps a zero gap from dividing by
                            // zero.
                            table.ScrollToVerticalOffset(table.VerticalOffset + 123.0 / Math.Max(1, rows[rowindex + 1].time - rows[rowindex].time));
                        }
                        else
                        {
                            // Once the next line's time has passed, the old line goes back to
                            // white, the next turns yellow, and the view snaps to 30 pixels per
                            // line. Only one line advances per tick, so after a jump forward it
                            // catches up over several ticks.
                            TextBlock textblock1 = tablepanel.Children[rowindex + 5] as TextBlock;
                            TextBlock textblock2 = tablepanel.Children[rowindex + 6] as TextBlock;
                            textblock1.Foreground = new SolidColorBrush(Colors.White);
                            textblock2.Foreground = new SolidColorBrush(Colors.Yellow);
                            rowindex++;
                            table.ScrollToVerticalOffset(30 * rowindex);
                        }
                    }
                }
                try
                {
                    if (_playingSong != null)
                    {
                        // The play position's ticks go through a DateTime only to format minutes
                        // and seconds.
                        DateTime timenow = new DateTime(MediaPlayer.PlayPosition.Ticks);
                        DateTime timeleft = new DateTime(ticks - MediaPlayer.PlayPosition.Ticks);
                        lefttime.Text = timenow.ToString("mm:ss");
                        righttime.Text = "-" + timeleft.ToString("mm:ss");
                        // The integer percentage played comes from long division of the position
                        // ticks by the song's ticks.
                        musicprogressbar.Value = 100 * MediaPlayer.PlayPosition.Ticks / ticks;
                    }
                    // Calling FrameworkDispatcher.Update regularly lets the XNA MediaPlayer work
                    // in this app and deliver events such as MediaStateChanged.
                    FrameworkDispatcher.Update();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            };
            dispatchTimer.Start();
            // Keeps the play/pause button in step with state changes made by the player itself.
            MediaPlayer.MediaStateChanged += new EventHandler<EventArgs>(MediaPlayer_MediaStateChanged);
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            MediaLibrary library = new MediaLibrary();
            // A navigation that is not Back and carries a song number, from the playlist page or a
            // history item, chooses that song. Returning to this page with Back keeps the current
            // song.
            if (NavigationContext.QueryString.ContainsKey(_playSongKey) && e.NavigationMode != NavigationMode.Back)
            {
                // The number is 1-based, as built by the playlist page and AddToHistory, so 1 is
                // subtracted to index the library.
                mindex = int.Parse(NavigationContext.QueryString[_playSongKey]) - 1;
                _playingSong = library.Songs[mindex];
                _historyItemLaunch = true;
                // IsPause is cleared so PlaySong in the Loaded handler starts this song instead of
                // resuming a paused one.
                IsPause = false;
            }
            else
            {
                if (MediaPlayer.State == MediaState.Playing || MediaPlayer.State == MediaState.Paused)
                {
                    _playingSong = MediaPlayer.Queue.ActiveSong;
                    // A linear scan for the active song's library index; if no match is found,
                    // mindex keeps its old value.
                    for (int i = 0; i < library.Songs.Count; i++)
                    {
                        if (library.Songs[i] == _playingSong)
                        {
                            mindex = i;
                        }
                    }
                    // Old lyric blocks and rows are dropped before new lyrics load, because
                    // SortRows only appends.
                    tablepanel.Children.Clear();
                    rows = null;
                    // A return from the lyric search page lands here with "Lyric=id,title,artist"
                    // while the current song keeps playing, so the chosen lyric is fetched for it.
                    if (NavigationContext.QueryString.ContainsKey("Lyric") && e.NavigationMode != NavigationMode.Back)
                    {
                        string[] lrcinfo = NavigationContext.QueryString["Lyric"].Split(',');
                        // Only a value that splits into exactly three parts is used.
                        if (lrcinfo.Length == 3)
                        {
                            loadprogress.Visibility = Visibility.Visible;
                            LyricManager.DownloadLyric(lrcinfo, new DownloadStringCompletedEventHandler(client_DownloadStringCompleted));
                        }
                    }
                    else
                    {
                        loadprogress.Visibility = Visibility.Visible;
                        // A lyric stored under the song's name loads at once. Otherwise a search
                        // by name and artist starts, and its handler downloads the first match.
                        if (LyricManager.IsLyricExsit(_playingSong.Name))
                        {
                            try
                            {
                                SortRows(LyricManager.GetStoredLyric(_playingSong.Name));
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            loadprogress.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            LyricManager.GetLyricInforList(_playingSong.Name, _playingSong.Artist.Name, new DownloadStringCompletedEventHandler(lyriclist_DownloadStringCompleted));
                        }
                    }
                }
                else
                {
                    if (library.Songs.Count > 0)
                    {
                        // With nothing playing, a random library song is shown but not started
                        // until the play button is pressed.
                        mindex = new Random().Next(library.Songs.Count);
                        _playingSong = library.Songs[mindex];
                    }
                    else
                    {
                        SongName.Text = "no songs in library";
                    }
                }
            }
            if (_playingSong != null)
            {
                // ticks is set here so the timer has the song's length to divide by.
                ticks = _playingSong.Duration.Ticks;
            }
            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Receives a downloaded lyric and stores it under the current song's name, so later plays
        /// load it locally, then builds the rows. The progress indicator is hidden after an error,
        /// a success or a thrown exception.
        /// </summary>
        void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                loadprogress.Visibility = Visibility.Collapsed;
            }
            else
            {
                try
                {
                    LyricManager.StoreLyric(e.Result, _playingSong.Name);
                    SortRows(e.Result);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            loadprogress.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Parses lyric text into rows through LyricManager and sorts them by time. It then appends
        /// to the lyric panel five blank padding blocks followed by one 30-pixel TextBlock per row.
        /// </summary>
        private void SortRows(string content)
        {
            LyricManager.AnalysisLyric(content, out rows);
            // An exchange sort, ascending by time: each rows[i] is swapped with any later row that
            // is earlier. For example, times 300, 100, 200 become 100, 300, 200 after pass 0, and
            // 100, 200, 300 after pass 1.
            for (int i = 0; i < rows.Count; i++)
            {
                for (int j = i; j < rows.Count; j++)
                {
                    if (rows[i].time > rows[j].time)
                    {
                        RowItem temp = rows[i];
                        rows[i] = rows[j];
                        rows[j] = temp;
                    }
                }
            }
            // These five empty blocks are why a row's block is found at its index plus 5.
            for (int i = 0; i < 5; ++i)
            {
                TextBlock block = new TextBlock();
                block.Height = 30;
                block.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                tablepanel.Children.Add(block);
            }
            foreach (var row in rows)
            {
                TextBlock block = new TextBlock();
                block.Height = 30;
                block.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                block.Text = row.Content;
                tablepanel.Children.Add(block);
            }
            (tablepanel.Children[5] as TextBlock).Foreground = new SolidColorBrush(Colors.Yellow);
            // The first lyric block, child 5, has just been made yellow, so rowindex restarts at 0
            // to match it.
            rowindex = 0;
        }
        /// <summary>
        /// Runs once the page's elements exist, so the metadata, album art and app bar button can
        /// be set. A song chosen by number is played here once and the flag is cleared.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            PopulateSongMetadata();
            SetInitialButtonStates();

            if (_historyItemLaunch)
            {
                PlaySong();
                _historyItemLaunch = false;
            }
        }

        /// <summary>
        /// Handles the lyric search started for the current song by downloading the first match
        /// through client_DownloadStringCompleted. An empty result list throws on [0], which is
        /// caught, shown in a message box, and hides the progress indicator.
        /// </summary>
        void lyriclist_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                loadprogress.Visibility = Visibility.Collapsed;
            }
            else
            {
                try
                {
                    LyricInfor firstmatchlyric = LyricManager.DealWithXmlString(e.Result)[0];
                    LyricManager.DownloadLyric(new string[]{firstmatchlyric.LrcID,
                                                                firstmatchlyric.Title,
                                                                firstmatchlyric.Artist},
                                                                new DownloadStringCompletedEventHandler(client_DownloadStringCompleted));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    loadprogress.Visibility = Visibility.Collapsed;
                }
            }
        }
        private void MediaPlayer_MediaStateChanged(object sender, System.EventArgs e)
        {
            MediaPlayerStateChange();
        }

        /// <summary>
        /// Shows the name, artist and full album art of _playingSong, and refreshes ticks. The
        /// bundled large default image is used when there is no song or no art.
        /// </summary>
        private void PopulateSongMetadata()
        {
            if (_playingSong != null)
            {
                SongName.Text = _playingSong.Name;
                ArtistName.Text = _playingSong.Artist.Name;
                ticks = _playingSong.Duration.Ticks;
            }
            System.IO.Stream stream = _playingSong != null ? _playingSong.Album.GetAlbumArt() : null;
            if (stream == null)
            {
                stream = Application.GetResourceStream(new Uri("Images/defaultbig.jpg", UriKind.Relative)).Stream;
            }
            BitmapImage img = new BitmapImage();
            img.SetSource(stream);
            SongAlbumArtImage.Source = img;
        }

        private void SetInitialButtonStates()
        {
            MediaPlayerStateChange();
        }
        /// <summary>
        /// App bar button 1 is the play/pause button. It shows pause by default, and the play icon
        /// and label only while the player is paused or stopped. Its label is what
        /// playorpause_Click reads.
        /// </summary>
        private void MediaPlayerStateChange()
        {
            ApplicationBarIconButton playorpauseButton = base.ApplicationBar.Buttons[1] as ApplicationBarIconButton;
            playorpauseButton.IconUri = new Uri("Images/pause.png", UriKind.Relative);
            playorpauseButton.Text = "暂停";
            switch (MediaPlayer.State)
            {
                case MediaState.Playing:
                    playorpauseButton.IconUri = new Uri("Images/pause.png", UriKind.Relative);
                    playorpauseButton.Text = "暂停";
                    break;
                case MediaState.Paused:
                case MediaState.Stopped:
                    playorpauseButton.IconUri = new Uri("Images/play.png", UriKind.Relative);
                    playorpauseButton.Text = "播放";
                    break;
            }
        }
        /// <summary>
        /// Writes the current song to the phone's recently played history with its thumbnail, or
        /// with the default image when the album has none.
        /// </summary>
        private void AddToHistory()
        {
            if (_playingSong != null)
            {
                MediaHistoryItem mediaHistoryItem = new MediaHistoryItem();
                mediaHistoryItem.Title = _playingSong.Name;
                // The history item opens the app again with PlayerContext holding the song's 1-based
                // library number, which OnNavigatedTo reads, not a file source.
                mediaHistoryItem.Source = "";
                mediaHistoryItem.ImageStream = _playingSong.Album.GetThumbnail();
                if (mediaHistoryItem.ImageStream == null)
                {
                    mediaHistoryItem.ImageStream = Application.GetResourceStream(new Uri("Images/default.jpg", UriKind.Relative)).Stream;
                }
                mediaHistoryItem.PlayerContext[_playSongKey] = (mindex + 1).ToString();
                MediaHistory.Instance.WriteRecentPlay(mediaHistoryItem);
            }
        }


        private void playorpause_Click(object sender, EventArgs e)
        {
            // The button's label, kept in step by MediaPlayerStateChange, PlaySong and
            // StopPlayingSong, decides whether to play or pause. Only a play started from this
            // button is added to history.
            if ((sender as ApplicationBarIconButton).Text == "播放")
            {
                PlaySong();
                AddToHistory();
            }
            else
            {
                StopPlayingSong();
            }
        }
        private void PlaySong()
        {
            if (_playingSong != null)
            {
                // Resumes a pause; previous, next and a chosen song clear IsPause so a paused
                // player starts the new song instead.
                if (MediaPlayer.State == MediaState.Paused && IsPause)
                {
                    MediaPlayer.Resume();
                }
                else
                {
                    // Starting a song clears the old lyrics and rows, so the timer's lyric step
                    // waits for new rows. It then loads the stored lyric, or begins the
                    // search-and-download chain.
                    MediaPlayer.Play(_playingSong);
                    tablepanel.Children.Clear();
                    rows = null;
                    loadprogress.Visibility = Visibility.Visible;
                    if (LyricManager.IsLyricExsit(_playingSong.Name))
                    {
                        try
                        {
                            SortRows(LyricManager.GetStoredLyric(_playingSong.Name));
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                        loadprogress.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        LyricManager.GetLyricInforList(_playingSong.Name, _playingSong.Artist.Name, new DownloadStringCompletedEventHandler(lyriclist_DownloadStringCompleted));
                    }
                }
                // The button shows pause after either path.
                ApplicationBarIconButton playorpauseButton = base.ApplicationBar.Buttons[1] as ApplicationBarIconButton;
                playorpauseButton.IconUri = new Uri("Images/pause.png", UriKind.Relative);
                playorpauseButton.Text = "暂停";
            }
        }

        /// <summary>
        /// Pauses only from the playing state, and sets IsPause so the next PlaySong resumes at the
        /// same spot.
        /// </summary>
        private void StopPlayingSong()
        {
            if (MediaPlayer.State == MediaState.Playing)
            {
                MediaPlayer.Pause();
                IsPause = true;
                ApplicationBarIconButton playorpauseButton = base.ApplicationBar.Buttons[1] as ApplicationBarIconButton;
                playorpauseButton.IconUri = new Uri("Images/play.png", UriKind.Relative);
                playorpauseButton.Text = "播放";
            }
        }
        private void playlist_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/MainContent.xaml", UriKind.Relative));
        }
        /// <summary>
        /// Steps back one library song. At index 0, or when no index is known, the current song is
        /// started again from the beginning.
        /// </summary>
        private void previousmusic(object sender, EventArgs e)
        {
            MediaLibrary library = new MediaLibrary();
            if (mindex > 0)
            {
                _playingSong = library.Songs[--mindex];
            }
            // IsPause is cleared so PlaySong plays the chosen song rather than resuming.
            IsPause = false;
            PopulateSongMetadata();
            SetInitialButtonStates();
            PlaySong();
        }
        /// <summary>
        /// Steps forward one library song. At the last song, or with mindex -1, the current song is
        /// started again from the beginning.
        /// </summary>
        private void nextmusic(object sender, EventArgs e)
        {
            MediaLibrary library = new MediaLibrary();
            if (mindex != -1 && mindex < library.Songs.Count - 1)
            {
                _playingSong = library.Songs[++mindex];
            }
            IsPause = false;
            PopulateSongMetadata();
            SetInitialButtonStates();
            PlaySong();
        }

        /// <summary>
        /// Sends the song's name and artist, escaped, to the lyric search page. That page fills its
        /// boxes from them and can send a chosen lyric back to OnNavigatedTo.
        /// </summary>
        private void Lyric_Click(object sender, EventArgs e)
        {
            if (_playingSong != null)
            {
                this.NavigationService.Navigate(new Uri(string.Format("/LyricSearch.xaml?Title={0}&Artist={1}", Uri.EscapeDataString(_playingSong.Name), Uri.EscapeDataString(_playingSong.Artist.Name)), UriKind.Relative));
            }
        }
        private void About_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/About.xaml", UriKind.Relative));
        }
    }
}
