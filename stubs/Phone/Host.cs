// The host example: the phone's part and no more. It launches App, opens the start page that the
// manifest names (with the launch query, if any) and drives the pages with one action a line.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Phone
{
    public class Host
    {
        private readonly PhoneApplicationFrame frame;

        public Host(string query)
        {
            frame = (PhoneApplicationFrame)new Winplayer.App().RootVisual;
            string start = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "WMAppManifest.xml"))
                .Descendants("DefaultTask").First().Attribute("NavigationPage").Value;
            frame.Navigate(new Uri("/" + start + (query == null ? "" : "?" + query), UriKind.Relative));
            Dispatcher.Pump(0);
        }

        public PhoneApplicationPage Page => (PhoneApplicationPage)frame.Service.Pages.Peek();

        public static void Main(string[] args)
        {
            Host host = new Host(args.Length > 0 ? args[0] : null);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                host.Do(line);
            }
        }

        public void Do(string line)
        {
            string[] words = line.Split(' ', 3);
            string rest = line.Substring(words[0].Length).Trim();
            object named = words.Length > 1 ? Page.FindName(words[1]) : null;
            switch (words[0])
            {
                case "tap":
                    object target = Page.Elements.FirstOrDefault(e => (e as Button)?.Content as string == rest || (e as ApplicationBarMenuItem)?.Text == rest);
                    (target as Button)?.RaiseClick();
                    (target as ApplicationBarMenuItem)?.RaiseClick();
                    break;
                case "type":
                    ((TextBox)named).Focus();
                    Dispatcher.Pump(0);
                    ((TextBox)named).Text = words.Length > 2 ? words[2] : "";
                    break;
                case "enter":
                    ((TextBox)named).RaiseKeyDown(Key.Enter);
                    break;
                case "select":
                    ((ListBox)named).SelectedItem = ((ListBox)named).ItemsSource.Cast<object>().ElementAt(int.Parse(words[2]));
                    break;
                case "back":
                    frame.BackKey();
                    break;
                case "wait":
                    Dispatcher.Pump(int.Parse(rest));
                    break;
                case "show":
                    Console.Write(Show());
                    break;
            }
            Dispatcher.Pump(0);
        }

        public string Show()
        {
            StringBuilder s = new StringBuilder(Page.Source + "\n");
            foreach (var pair in Page.Names)
            {
                object e = pair.Value;
                s.Append(pair.Key + ":" + ((e as UIElement)?.Visibility == Visibility.Collapsed ? " (collapsed) " : " ")
                    + Format((e as TextBlock)?.Text ?? (e as TextBox)?.Text ?? (object)(e as ProgressBar)?.Value ?? (e as Image)?.Source));
                foreach (object item in (e as ListBox)?.ItemsSource ?? new object[0])
                {
                    s.Append("\n  " + string.Join(", ", item.GetType().GetProperties().Select(p => p.Name + "=" + Format(p.GetValue(item)))));
                }
                foreach (TextBlock row in (e as Panel)?.Children.OfType<TextBlock>().Where(r => r.Text != null) ?? new TextBlock[0])
                {
                    s.Append("\n  " + ((row.Foreground as SolidColorBrush)?.Color == Colors.Yellow ? "* " : "  ") + row.Text);
                }
                s.Append("\n");
            }
            foreach (ApplicationBarMenuItem item in Page.ApplicationBar?.Buttons.Cast<object>().Concat(Page.ApplicationBar.MenuItems.Cast<object>()) ?? new object[0])
            {
                s.Append("[" + item.Text + "] ");
            }
            return s.Append("\n").ToString();
        }

        private static string Format(object value)
        {
            return value is BitmapImage image ? "image " + image.Bytes.Length + " bytes" : value?.ToString();
        }
    }
}
