// Stand-in for XNA's media part: the music library is a folder (songs.txt: title|artist|album|m:ss a
// line, album art as "<album>.jpg"), and the player keeps a state and a clock; no sound.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Microsoft.Xna.Framework
{
    public static class FrameworkDispatcher
    {
        public static void Update() => Media.MediaPlayer.Update();
    }
}

// Namespaces that the pages' using directives name, and nothing in them is used.
namespace Microsoft.Xna.Framework.Audio
{
    public class SoundEffect
    {
    }
}

namespace Microsoft.Xna.Framework.Input
{
    public class GamePad
    {
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState
    {
        Stopped,
        Playing,
        Paused
    }

    public class SongCollection : ReadOnlyCollection<Song>
    {
        internal SongCollection(IList<Song> songs) : base(songs) { }
    }

    public class Artist
    {
        public string Name { get; internal set; }
    }

    public class Album
    {
        internal readonly List<Song> List = new List<Song>();
        internal string Art;

        internal Album() => Songs = new SongCollection(List);

        public string Name { get; internal set; }
        public SongCollection Songs { get; }

        public Stream GetAlbumArt() => File.Exists(Art) ? File.OpenRead(Art) : null;

        /// <summary>
        /// This returns the full album art, whereas XNA's GetThumbnail returns a smaller image.
        /// </summary>
        public Stream GetThumbnail() => GetAlbumArt();
    }

    public class Song
    {
        public string Name { get; internal set; }
        public Artist Artist { get; internal set; }
        public Album Album { get; internal set; }
        public TimeSpan Duration { get; internal set; }
        /// <summary>
        /// Play counts start at 0 on each load and live only in memory, whereas the phone's library
        /// keeps them.
        /// </summary>
        public int PlayCount { get; internal set; }
        public int TrackNumber { get; internal set; }
    }

    public class MediaLibrary
    {
        private static string loadedFrom;
        private static SongCollection songs;

        // The music folder, a setting of the stand-in.
        public static string Folder { get; set; } = "stubs/Music";

        // The same Song objects each time, while the folder stays the same.
        public SongCollection Songs
        {
            get
            {
                if (loadedFrom != Folder)
                {
                    string file = Path.Combine(Folder, "songs.txt");
                    List<Song> list = new List<Song>();
                    foreach (string[] f in (File.Exists(file) ? File.ReadAllLines(file) : new string[0]).Select(l => l.Split('|')))
                    {
                        Album album = list.Select(s => s.Album).FirstOrDefault(a => a.Name == f[2])
                            ?? new Album { Name = f[2], Art = Path.Combine(Folder, f[2] + ".jpg") };
                        // Track numbers count songs per album in file order, so an album's third
                        // line in songs.txt gets 3; XNA reads them from the song's metadata.
                        Song song = new Song { Name = f[0], Artist = new Artist { Name = f[1] }, Album = album, TrackNumber = album.List.Count + 1 };
                        song.Duration = TimeSpan.ParseExact(f[3], @"m\:ss", null);
                        album.List.Add(song);
                        list.Add(song);
                    }
                    songs = new SongCollection(list);
                    loadedFrom = Folder;
                }
                return songs;
            }
        }
    }

    public class MediaQueue
    {
        public Song ActiveSong { get; internal set; }
    }

    // The phone's one player: it outlives the app, so a new app finds it as the last one left it.
    public static class MediaPlayer
    {
        private static readonly Stopwatch clock = new Stopwatch();
        private static MediaState state;
        private static MediaState reported;
        private static TimeSpan position;

        public static event EventHandler<EventArgs> MediaStateChanged;
        public static MediaQueue Queue { get; } = new MediaQueue();

        public static MediaState State
        {
            get
            {
                Advance();
                return state;
            }
        }

        public static TimeSpan PlayPosition
        {
            get
            {
                Advance();
                return position + clock.Elapsed;
            }
        }

        public static void Play(Song song)
        {
            Queue.ActiveSong = song;
            song.PlayCount++;
            Set(MediaState.Playing, TimeSpan.Zero);
        }

        public static void Pause()
        {
            if (State == MediaState.Playing)
            {
                Set(MediaState.Paused, PlayPosition);
            }
        }

        public static void Resume()
        {
            if (State == MediaState.Paused)
            {
                Set(MediaState.Playing, position);
            }
        }

        public static void Stop() => Set(MediaState.Stopped, TimeSpan.Zero);

        // Once the song passes its end, the player stops at 0.
        private static void Advance()
        {
            if (state == MediaState.Playing && position + clock.Elapsed >= Queue.ActiveSong.Duration)
            {
                Set(MediaState.Stopped, TimeSpan.Zero);
            }
        }

        private static void Set(MediaState to, TimeSpan at)
        {
            state = to;
            position = at;
            if (to == MediaState.Playing)
            {
                clock.Restart();
            }
            else
            {
                clock.Reset();
            }
        }

        // As in XNA, MediaStateChanged is raised from FrameworkDispatcher.Update.
        internal static void Update()
        {
            if (State != reported)
            {
                reported = state;
                MediaStateChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        internal static void ForgetHandlers() => MediaStateChanged = null;
    }
}
