using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework;

namespace Winplayer
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            RootVisual = new PhoneApplicationFrame();
            // XNA needs one FrameworkDispatcher.Update before MediaPlayer is used; PlayPage's timer
            // pumps it from then on.
            FrameworkDispatcher.Update();
        }
    }
}
