// Stand-in for the phone's own assemblies (Microsoft.Phone's pages, frame and app bar; Microsoft.Devices'
// media history): only the members that Winplayer's code and XAML use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
        public Shell.ApplicationBar ApplicationBar { get; set; }

        protected internal virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }
    }

    public class PhoneApplicationFrame : UIElement
    {
        internal readonly NavigationService Service = new NavigationService();

        public bool Navigate(Uri source) => Service.Navigate(source);

        // The Back key: the page may cancel it; else the frame goes back.
        internal void BackKey()
        {
            CancelEventArgs e = new CancelEventArgs();
            ((PhoneApplicationPage)Service.Pages.Peek()).OnBackKeyPress(e);
            if (!e.Cancel && Service.Pages.Count > 1)
            {
                Service.GoBack();
            }
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public class ApplicationBar
    {
        public IList Buttons { get; } = new ArrayList();
        public IList MenuItems { get; } = new ArrayList();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public event EventHandler Click;

        internal void RaiseClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }
}

namespace Microsoft.Devices
{
    public class MediaHistoryItem
    {
        public string Title { get; set; }
        public string Source { get; set; }
        public Stream ImageStream { get; set; }
        public IDictionary<string, string> PlayerContext { get; } = new Dictionary<string, string>();
    }

    public class MediaHistory
    {
        public static MediaHistory Instance { get; } = new MediaHistory();

        // Prints the item; the phone launches the app with its PlayerContext as the query.
        public void WriteRecentPlay(MediaHistoryItem item)
        {
            Console.WriteLine("[history] " + item.Title + " " + string.Join("&", item.PlayerContext.Select(p => p.Key + "=" + p.Value)));
        }
    }
}
