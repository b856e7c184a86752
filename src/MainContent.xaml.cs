/*
 * Builds the song list page from the device's media library. The constructor makes one MusicItem
 * per song with a 1-based number, a formatted duration, the play count, the track position and
 * album art, then binds the list. Album thumbnails are decoded once per album name and shared
 * through a dictionary, with a bundled default image for albums without art. Picking an item opens
 * the play page with that number. A search mode swaps the header for a text box, filters by title
 * on Enter, and is left with the back key, which restores the full list.
 */
using System;
using Microsoft.Phone.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework.Media;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using Microsoft.Phone.Shell; 
namespace Winplayer
{
    public partial class MainContent : PhoneApplicationPage
    {
        /// <summary>
        /// True while the search box replaces the header; the back key checks it to leave search
        /// instead of leaving the page.
        /// </summary>
        private bool IsSearch = false;
        /// <summary>
        /// Album art cache keyed by album name, plus the default image under its own key. Songs
        /// from the same album share one BitmapImage.
        /// </summary>
        private Dictionary<string, BitmapImage> dictionary = null;
        /// <summary>
        /// All songs in library order. Search builds new lists from it, and back rebinds this one.
        /// </summary>
        private List<MusicItem> list = null;
        public MainContent()
        {
            InitializeComponent();
            dictionary = new Dictionary<string, BitmapImage>();
            BitmapImage defaultImage = new BitmapImage();
            defaultImage.SetSource(Application.GetResourceStream(new Uri("Images/default.jpg", UriKind.Relative)).Stream);
            dictionary.Add("defaultiamge",defaultImage);
            list = new List<MusicItem>();
            MediaLibrary library = new MediaLibrary();
            // The number is 1-based and follows library.Songs order, so the play page finds the
            // song at number - 1.
            int number = 0;
            foreach (var song in library.Songs)
            {
                // The duration's ticks go through a DateTime only to format minutes and seconds,
                // and the track text pairs the song's track number with its album's song count,
                // e.g. "3 / 12".
                MusicItem item = new MusicItem
                {
                    Number = (++number).ToString(),
                    Title = song.Name,
                    Artist = song.Artist.Name,
                    Album = song.Album.Name,
                    Duration = new DateTime(song.Duration.Ticks).ToString("mm:ss"),
                    PlayCount = song.PlayCount.ToString(),
                    TrackNumber = song.TrackNumber.ToString() + " / " + song.Album.Songs.Count.ToString(),
                };
                // Each album is decoded once. An album with no thumbnail gets the default image
                // but is not cached, so each of its songs asks for the thumbnail again.
                if (dictionary.ContainsKey(song.Album.Name) == false)
                {
                    System.IO.Stream stream = song.Album.GetThumbnail();
                    if (stream != null)
                    {
                        BitmapImage img = new BitmapImage();
                        img.SetSource(stream);
                        stream.Dispose();
                        dictionary.Add(song.Album.Name, img);
                        item.AlbumArtImage = dictionary[song.Album.Name];
                    }
                    else
                    {
                        item.AlbumArtImage = dictionary["defaultiamge"];
                    }
                }
                else
                {
                    item.AlbumArtImage = dictionary[song.Album.Name];
                }
                list.Add(item);
            }
            playlist.ItemsSource = list;
        }

        /// <summary>
        /// Numbers are kept through filtering, so a pick from search results still opens the right
        /// library song.
        /// </summary>
        private void playlist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MusicItem selected = playlist.SelectedItem as MusicItem;
            if (selected == null)
            {
                return;
            }
            this.NavigationService.Navigate(new Uri( string.Format("/PlayPage.xaml?playSong={0}", selected.Number), UriKind.Relative));
        }

        private void Search_CLick(object sender, RoutedEventArgs e)
        {
            IsSearch = true;
            header.Visibility = System.Windows.Visibility.Collapsed;
            searchbox.Visibility = System.Windows.Visibility.Visible;
            searchbox.Focus();
        }

        /// <summary>
        /// While searching, back restores the header and the full list and cancels the navigation;
        /// otherwise the page goes back as normal.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            if (IsSearch == true)
            {
                searchbox.Visibility = System.Windows.Visibility.Collapsed;
                header.Visibility = System.Windows.Visibility.Visible;
                playlist.ItemsSource = list;
                IsSearch = false; 
                e.Cancel = true;
            }
        }

        private void Home_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/PlayPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// When the box loses focus empty, it shows the word Search at half opacity as a
        /// placeholder.
        /// </summary>
        private void searchbox_LostFocus(object sender, RoutedEventArgs e)
        {
            searchbox.Opacity = 0.5; 
            if (searchbox.Text == "")
            { 
            searchbox.Text = "Search";
            }
        }

        /// <summary>
        /// Gaining focus clears the box, which also wipes the placeholder and any earlier query.
        /// </summary>
        private void searchbox_GotFocus(object sender, RoutedEventArgs e)
        {
            searchbox.Opacity = 1.0;
            searchbox.Text = "";
        }

        private void searchbox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Focus moves off the text box before filtering.
                playlist.Focus();
                string s = searchbox.Text;
                List<MusicItem> musicFiltered = new List<MusicItem>();
                foreach(var item in list)
                {
                    // A case-insensitive title match made by upper-casing both sides, e.g. "lo"
                    // matches "Hello"; an empty query matches every song.
                    if (item.Title.ToUpper().Contains(s.ToUpper()))
                    {
                        musicFiltered.Add(item);
                    }
                }
                playlist.ItemsSource = musicFiltered;
            }
        }
    }
}
