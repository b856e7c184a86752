// Stand-in for the phone's Silverlight runtime (System.Windows and its namespaces): only the members
// that Winplayer's code and XAML use. Nothing draws; the one UI thread is a queue that the host pumps.
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    /// <summary>
    /// Center is the only value, so it is also every element's default here, whereas Silverlight's
    /// default alignment is Stretch.
    /// </summary>
    public enum HorizontalAlignment
    {
        Center
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public class UIElement
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
    }

    public class FrameworkElement : UIElement
    {
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();
        internal readonly List<object> Elements = new List<object>();
        /// <summary>
        /// An unset Height is 0 here, whereas in Silverlight it is NaN, meaning the size comes from
        /// layout.
        /// </summary>
        public double Height { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public event EventHandler<RoutedEventArgs> Loaded;

        public object FindName(string name) => Names.TryGetValue(name, out object element) ? element : null;

        internal void RaiseLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());
    }

    public static class MessageBox
    {
        /// <summary>
        /// This prints the text and returns at once, whereas Silverlight shows a modal box and
        /// waits until it is closed.
        /// </summary>
        public static void Show(string text) => Console.WriteLine("[MessageBox] " + text);
    }

    public class Application
    {
        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }

        public Application()
        {
            // A new app is a new process: a fresh UI thread, and no page listens to the player yet.
            Current = this;
            Dispatcher.Start();
            Microsoft.Xna.Framework.Media.MediaPlayer.ForgetHandlers();
        }

        public static Resources.StreamResourceInfo GetResourceStream(Uri uri)
        {
            string path = Path.Combine(AppContext.BaseDirectory, uri.OriginalString.TrimStart('/'));
            return File.Exists(path) ? new Resources.StreamResourceInfo { Stream = File.OpenRead(path) } : null;
        }

        // "/Assembly;component/Page.xaml": the component's embedded XAML.
        public static void LoadComponent(object component, Uri uri)
        {
            string path = uri.OriginalString.Substring(uri.OriginalString.IndexOf(";component/") + 11);
            using (Stream stream = component.GetType().Assembly.GetManifestResourceStream(path))
            {
                Fill(component, XElement.Load(stream), component as FrameworkElement);
            }
        }

        private static void Fill(object element, XElement x, FrameworkElement root)
        {
            Type type = element.GetType();
            // Attribute values in braces, such as bindings and resources, are skipped, and values
            // convert only to Uri, enums or through Convert.ChangeType; Silverlight's XAML parser
            // resolves markup extensions and applies type converters.
            foreach (XAttribute a in x.Attributes().Where(a => a.Name.LocalName == "Name" || a.Name.Namespace == XNamespace.None && !a.Value.StartsWith("{")))
            {
                EventInfo e = type.GetEvent(a.Name.LocalName);
                PropertyInfo p = type.GetProperty(a.Name.LocalName);
                Type t = p?.PropertyType;
                if (a.Name.LocalName == "Name")
                {
                    root.Names[a.Value] = element;
                }
                else if (e != null)
                {
                    e.AddEventHandler(element, Delegate.CreateDelegate(e.EventHandlerType, root, a.Value));
                }
                else if (p != null)
                {
                    p.SetValue(element, t == typeof(Uri) ? new Uri(a.Value, UriKind.Relative)
                        : t.IsEnum ? Enum.Parse(t, a.Value) : Convert.ChangeType(a.Value, t, CultureInfo.InvariantCulture));
                }
            }
            foreach (XElement c in x.Elements())
            {
                // A property element (Owner.Property) sets or fills that property; a plain child goes
                // to the element's children, buttons or content.
                string[] parts = c.Name.LocalName.Split('.');
                PropertyInfo p = type.GetProperty(parts.Length == 2 ? parts[1]
                    : element is Panel ? "Children" : element is ApplicationBar ? "Buttons" : "Content");
                foreach (XElement v in parts.Length == 2 ? c.Elements() : new[] { c })
                {
                    // The default XAML namespace holds the controls; "clr-namespace:N;assembly=A" names N.
                    string ns = v.Name.NamespaceName.StartsWith("clr-namespace:") ? v.Name.NamespaceName.Substring(14).Split(';')[0] : "System.Windows.Controls";
                    // Types are looked up only in this stub assembly, whatever assembly the
                    // clr-namespace names, whereas Silverlight loads them from that assembly.
                    object child = Activator.CreateInstance(typeof(Application).Assembly.GetType(ns + "." + v.Name.LocalName, true));
                    root.Elements.Add(child);
                    // A DataTemplate is created empty and never applied to items, whereas
                    // Silverlight builds the template's elements for each list item.
                    if (!(child is DataTemplate))
                    {
                        Fill(child, v, root);
                    }
                    if (p.GetValue(element) is IList list)
                    {
                        list.Add(child);
                    }
                    else
                    {
                        p.SetValue(element, child);
                    }
                }
            }
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public Stream Stream { get; internal set; }
    }
}

namespace System.Windows.Threading
{
    // The UI thread: posted work, focus events and timer ticks run one at a time while it is pumped.
    public class Dispatcher : SynchronizationContext
    {
        internal static Dispatcher Running;
        internal static readonly Stopwatch Clock = Stopwatch.StartNew();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        internal static void Start()
        {
            Running = new Dispatcher();
            SetSynchronizationContext(Running);
        }

        internal static void BeginInvoke(Action action) => Running.queue.Add(action);

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        // Runs the UI thread for the given time; with 0, until nothing is left to do now.
        internal static void Pump(int milliseconds)
        {
            long end = Clock.ElapsedMilliseconds + milliseconds;
            while (true)
            {
                long next = end;
                foreach (DispatcherTimer timer in Running.Timers.ToArray())
                {
                    timer.TickIfDue();
                    next = Math.Min(next, timer.Due);
                }
                if (Running.queue.TryTake(out Action action, (int)Math.Max(0, next - Clock.ElapsedMilliseconds)))
                {
                    action();
                }
                else if (Clock.ElapsedMilliseconds >= end)
                {
                    return;
                }
            }
        }
    }

    public class DispatcherTimer
    {
        internal long Due;
        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start()
        {
            Due = Dispatcher.Clock.ElapsedMilliseconds + (long)Interval.TotalMilliseconds;
            Dispatcher.Running.Timers.Add(this);
        }

        internal void TickIfDue()
        {
            if (Dispatcher.Clock.ElapsedMilliseconds >= Due)
            {
                Due = Dispatcher.Clock.ElapsedMilliseconds + (long)Interval.TotalMilliseconds;
                Tick?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

namespace System.Windows.Input
{
    public enum Key
    {
        Enter
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; internal set; }
    }
}

namespace System.Windows.Media
{
    public readonly record struct Color(byte A, byte R, byte G, byte B);

    public static class Colors
    {
        public static Color White => new Color(255, 255, 255, 255);
        public static Color Yellow => new Color(255, 255, 255, 0);
    }

    public class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) => Color = color;

        public Color Color { get; }
    }

    public class ImageSource
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        internal byte[] Bytes;

        public void SetSource(Stream stream)
        {
            MemoryStream copy = new MemoryStream();
            stream.CopyTo(copy);
            Bytes = copy.ToArray();
        }
    }
}

namespace System.Windows.Controls
{
    public class DataTemplate
    {
    }

    public class Control : FrameworkElement
    {
        private static Control focused;
        public event EventHandler<RoutedEventArgs> GotFocus;
        public event EventHandler<RoutedEventArgs> LostFocus;
        public event EventHandler<KeyEventArgs> KeyDown;

        // As in Silverlight, the focus events come later, through the UI thread's queue.
        public bool Focus()
        {
            Control old = focused;
            focused = this;
            if (old != this)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    old?.LostFocus?.Invoke(old, new RoutedEventArgs());
                    GotFocus?.Invoke(this, new RoutedEventArgs());
                });
            }
            // This always reports success, whereas Silverlight returns false for a control that
            // cannot take focus.
            return true;
        }

        internal void RaiseKeyDown(Key key) => KeyDown?.Invoke(this, new KeyEventArgs { Key = key });
    }

    public class TextBlock : FrameworkElement
    {
        /// <summary>
        /// Text is null until set, whereas Silverlight's TextBlock.Text defaults to an empty
        /// string.
        /// </summary>
        public string Text { get; set; }
        public Media.Brush Foreground { get; set; }
    }

    public class TextBox : Control
    {
        public string Text { get; set; } = "";
    }

    public class Button : Control
    {
        public object Content { get; set; }
        public event EventHandler<RoutedEventArgs> Click;

        internal void RaiseClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class ProgressBar : Control
    {
        /// <summary>
        /// Value is stored as given, whereas Silverlight's ProgressBar coerces it into its Minimum
        /// to Maximum range, 0 to 100 by default.
        /// </summary>
        public double Value { get; set; }
    }

    public class Image : FrameworkElement
    {
        public Media.ImageSource Source { get; set; }
    }

    public class ScrollViewer : Control
    {
        public object Content { get; set; }
        public double VerticalOffset { get; private set; }

        public void ScrollToVerticalOffset(double offset) => VerticalOffset = offset;
    }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class StackPanel : Panel
    {
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public class ListBox : Control
    {
        private object selected;
        public IEnumerable ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public object SelectedItem
        {
            get => selected;
            set
            {
                selected = value;
                // The event is raised on every set, even with the same item, whereas Silverlight
                // raises SelectionChanged only when the selection changes.
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }
    }

    public class Page : FrameworkElement
    {
        internal Uri Source;
        public object Content { get; set; }
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; } = new NavigationContext();

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }
    }
}

namespace System.Windows.Navigation
{
    public enum NavigationMode
    {
        New,
        Back
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationMode NavigationMode { get; internal set; }
    }

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    // As on the phone, a navigation takes effect after the calling handler returns.
    public class NavigationService
    {
        internal readonly Stack<Page> Pages = new Stack<Page>();

        public bool Navigate(Uri uri)
        {
            Dispatcher.BeginInvoke(() =>
            {
                string[] parts = uri.OriginalString.Split('?');
                Type app = Application.Current.GetType();
                // The page class is found by file name in the app's root namespace, ignoring
                // folders in the path, whereas the phone loads the XAML at that path.
                Type type = app.Assembly.GetType(app.Namespace + "." + Path.GetFileNameWithoutExtension(parts[0]), true);
                Page page = (Page)Activator.CreateInstance(type);
                page.Source = uri;
                page.NavigationService = this;
                foreach (string pair in parts.Length > 1 ? parts[1].Split('&') : new string[0])
                {
                    string[] kv = pair.Split('=');
                    page.NavigationContext.QueryString[kv[0]] = Uri.UnescapeDataString(kv[1]);
                }
                Pages.Push(page);
                Arrive(page, NavigationMode.New);
            });
            return true;
        }

        public void GoBack()
        {
            Dispatcher.BeginInvoke(() =>
            {
                Pages.Pop();
                Arrive(Pages.Peek(), NavigationMode.Back);
            });
        }

        private static void Arrive(Page page, NavigationMode mode)
        {
            Console.WriteLine("-> " + page.Source);
            page.OnNavigatedTo(new NavigationEventArgs { NavigationMode = mode });
            page.RaiseLoaded();
        }
    }
}

// Namespaces that the pages' using directives name, and nothing in them is used.
namespace System.Windows.Documents
{
    public class Run
    {
    }
}

namespace System.Windows.Ink
{
    public class Stroke
    {
    }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard
    {
    }
}
