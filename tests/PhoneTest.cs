/*
 * Gives every test one music library and lyric server built once from inline fixture files, and
 * resets shared state before each test: console capture, library folder, lyric server address,
 * lyric store and player. Tests run one at a time because all of these are process-wide.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Net.Sockets;
using Microsoft.Xna.Framework.Media;
using Phone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Winplayer.Tests
{
    // Each test: the tests' own music and lyric server, an empty lyric store, the player stopped.
    public abstract class PhoneTest
    {
        /// <summary>
        /// songs.txt holds one Title|Artist|Album|m:ss line per song; One.jpg, the art of album
        /// One, is 3 bytes.
        /// </summary>
        protected static readonly string Music = Folder("music", "songs.txt",
            "Alpha|Ann|One|0:30\nBeta|Ann|One|0:40\n晨光|小林|Two|0:50\nDawn|Bo|Two|0:01", "One.jpg", "art");
        private static readonly string Lyrics = Folder("lrc", "1.lrc",
            "[ti:晨光]\n[ar:小林]\n[00:00.50]天亮了\n[00:01.20][00:02.00]走吧", "2.lrc", "[ti:晨光]\n[ar:合唱团]\n[00:01.00]合唱");
        private static readonly string LyricServer = FreeAddress();
        /// <summary>
        /// Static fields initialize in textual order, so Lyrics and LyricServer are set before the
        /// server starts on them.
        /// </summary>
        private static readonly object Server = global::LyricServer.Server.Start(Lyrics, LyricServer);
        protected readonly StringWriter Output = new StringWriter();
        protected Host Host;

        protected PhoneTest()
        {
            Console.SetOut(Output);
            MediaLibrary.Folder = Music;
            LyricManager.Server = LyricServer;
            IsolatedStorageFile.GetUserStoreForApplication().Remove();
            MediaPlayer.Stop();
        }

        protected void Launch(string query = null) => Host = new Host(query);

        protected void Do(params string[] actions)
        {
            foreach (string action in actions)
            {
                Host.Do(action);
            }
        }

        protected string Show => Host.Show();

        // Runs the app until the page or the console shows the text, for 5 s at most.
        protected void WaitFor(string text)
        {
            // 100 rounds of 50 ms give the 5 s limit; on timeout it just returns and the following
            // assertion fails.
            for (int i = 0; i < 100 && !(Show + Output).Contains(text); i++)
            {
                Do("wait 50");
            }
        }

        protected static Song Active => MediaPlayer.Queue.ActiveSong;

        protected string Text(string name) => ((dynamic)Host.Page.FindName(name)).Text;

        protected static string FreeAddress()
        {
            // Port 0 lets the system pick a free port, which is released and returned as a URL;
            // nothing listens there until a server is started on it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://localhost:" + port + "/";
        }

        private static string Folder(string name, params string[] files)
        {
            string folder = Directory.CreateTempSubdirectory(name).FullName;
            for (int i = 0; i < files.Length; i += 2)
            {
                // files alternates names and contents, so each pair becomes one file.
                File.WriteAllText(Path.Combine(folder, files[i]), files[i + 1]);
            }
            return folder;
        }
    }
}
