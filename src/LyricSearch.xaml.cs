/*
 * A lyric search page. It reads a title and an artist from the query string into its text boxes,
 * runs an online search through LyricManager, and lists the parsed matches as LyricInfor items.
 * Choosing a match navigates to the play page with the match's id, title and artist joined by
 * commas, and the play page downloads that lyric for its current song.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
namespace Winplayer
{
    /// <summary>
    /// One search match. LrcID is the first value handed to LyricManager.DownloadLyric when this
    /// match is chosen.
    /// </summary>
    public class LyricInfor
    {
        public string LrcID { get; set; }
        public string Title { get; set; }
        public string Artist { get; set; }
    }
    public partial class LyricSearch : PhoneApplicationPage
    {
        private string title = "";
        private string artist = "";
        public LyricSearch()
        {
            InitializeComponent();
        }
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Both values are optional; a missing key leaves that box and its field as they were.
            if (base.NavigationContext.QueryString.ContainsKey("Title"))
            {
                title = base.NavigationContext.QueryString["Title"];
                titlebox.Text = title;
            }
            if (base.NavigationContext.QueryString.ContainsKey("Artist"))
            {
                artist = base.NavigationContext.QueryString["Artist"];
                artistbox.Text = artist;
            }
            base.OnNavigatedTo(e);
        }
        private void Sync_Click(object sender, RoutedEventArgs e)
        {
            title = titlebox.Text.Trim();
            artist = artistbox.Text.Trim();
            // An empty title stops the search with a message, but an empty artist is allowed.
            if (title == "")
            {
                MessageBox.Show("标题不能为空！");
                return;
            }
            downloadprogress.Visibility = Visibility.Visible;
            LyricManager.GetLyricInforList(title, artist,new DownloadStringCompletedEventHandler(client_DownloadStringCompleted));
        }

        /// <summary>
        /// On a network error it shows a message, and otherwise binds the parsed matches. Parse
        /// exceptions show their message, and the progress bar is hidden in every case.
        /// </summary>
        void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show("貌似你的网络不给力...");
            }
            else
            {
                try
                {
                    lyriclist.ItemsSource = LyricManager.DealWithXmlString(e.Result);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            downloadprogress.Visibility = Visibility.Collapsed;
        }

        private void SelectLyricToSync_Click(object sender, EventArgs e)
        {
            LyricInfor l = lyriclist.SelectedItem as LyricInfor;
            if (l != null)
            {
                // This navigates forward rather than calling GoBack, because the play page only
                // reads the Lyric value on a navigation that is not Back. The three fields are
                // escaped together as one string.
                this.NavigationService.Navigate(new Uri( string.Format("/PlayPage.xaml?Lyric={0}", Uri.EscapeDataString(l.LrcID + ","+l.Title+","+l.Artist)), UriKind.Relative));
            }
            else
            {
                MessageBox.Show("选择一个歌词文件...");
            }
        }
        private void Cancel_Click(object sender, EventArgs e)
        {
            this.NavigationService.GoBack();
        }
    }
}
