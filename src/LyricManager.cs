using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Winplayer
{
    /// <summary>
    /// One lyric row: its time in hundredths of a second and its text.
    /// </summary>
    public class RowItem
    {
        public int time { get; set; }
        public string Content { get; set; }
    }

    /// <summary>
    /// Searches and downloads lyrics from the lyric server, keeps them per song name on the phone and
    /// reads their time tags.
    /// </summary>
    public static class LyricManager
    {
        /// <summary>The lyric server's address.</summary>
        public static string Server = "http://localhost:8520/";

        public static void GetLyricInforList(string title, string artist, DownloadStringCompletedEventHandler handler)
        {
            Download("search?title={0}&artist={1}", handler, title, artist);
        }

        public static List<LyricInfor> DealWithXmlString(string xml)
        {
            return XElement.Parse(xml).Elements("lrc").Select(e => new LyricInfor
            {
                LrcID = (string)e.Attribute("id"),
                Title = (string)e.Attribute("title"),
                Artist = (string)e.Attribute("artist")
            }).ToList();
        }

        /// <summary>
        /// Downloads the lyric named by { id, title, artist }.
        /// </summary>
        public static void DownloadLyric(string[] lyric, DownloadStringCompletedEventHandler handler)
        {
            Download("download?id={0}&title={1}&artist={2}", handler, lyric);
        }

        private static void Download(string query, DownloadStringCompletedEventHandler handler, params string[] values)
        {
            WebClient client = new WebClient();
            client.Encoding = Encoding.UTF8;
            client.DownloadStringCompleted += handler;
            client.DownloadStringAsync(new Uri(Server + string.Format(query, values.Select(v => Uri.EscapeDataString(v)).ToArray())));
        }

        public static bool IsLyricExsit(string name)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.FileExists(name + ".lrc");
            }
        }

        public static string GetStoredLyric(string name)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamReader reader = new StreamReader(store.OpenFile(name + ".lrc", FileMode.Open)))
            {
                return reader.ReadToEnd();
            }
        }

        public static void StoreLyric(string content, string name)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamWriter writer = new StreamWriter(store.OpenFile(name + ".lrc", FileMode.Create)))
            {
                writer.Write(content);
            }
        }

        /// <summary>
        /// A row for each [mm:ss.xx] tag, with the text after the line's tags; a line may carry
        /// several times, and other tags such as [ti:] give no row.
        /// </summary>
        public static void AnalysisLyric(string content, out List<RowItem> rows)
        {
            rows = new List<RowItem>();
            foreach (string line in content.Split('\n'))
            {
                Match tags = Regex.Match(line.Trim(), @"^(\[(\d+):(\d+(?:\.\d+)?)\])+(.*)$");
                for (int i = 0; i < tags.Groups[2].Captures.Count; i++)
                {
                    double seconds = int.Parse(tags.Groups[2].Captures[i].Value) * 60 + double.Parse(tags.Groups[3].Captures[i].Value, CultureInfo.InvariantCulture);
                    rows.Add(new RowItem { time = (int)Math.Round(seconds * 100), Content = tags.Groups[4].Value.Trim() });
                }
            }
        }
    }
}
