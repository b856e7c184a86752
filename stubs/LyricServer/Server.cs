// Stand-in for the lyric server, which can't be had: serves a folder of .lrc files on loopback.
// GET search?title=T&artist=A lists the files whose [ti:] and [ar:] tags contain T and A (ignoring case)
// as <result><lrc id title artist/></result>; GET download?id=I returns file I.lrc. UTF-8.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace LyricServer
{
    public static class Server
    {
        public static void Main(string[] args)
        {
            Start(args.Length > 0 ? args[0] : "stubs/LyricServer/lrc", "http://localhost:8520/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string folder, string prefix)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        Answer(listener.GetContext(), folder);
                    }
                    catch (HttpListenerException)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Answer(HttpListenerContext context, string folder)
        {
            var query = HttpUtility.ParseQueryString(context.Request.Url.Query);
            string path = context.Request.Url.AbsolutePath, body = null;
            string file = Path.Combine(folder, Path.GetFileName(query["id"] ?? "") + ".lrc");
            if (path.EndsWith("/search"))
            {
                body = new XElement("result",
                    from lrc in Directory.GetFiles(folder, "*.lrc")
                    let text = File.ReadAllText(lrc)
                    let title = Tag(text, "ti")
                    let artist = Tag(text, "ar")
                    where Contains(title, query["title"]) && Contains(artist, query["artist"])
                    select new XElement("lrc", new XAttribute("id", Path.GetFileNameWithoutExtension(lrc)), new XAttribute("title", title), new XAttribute("artist", artist))).ToString();
            }
            else if (path.EndsWith("/download") && File.Exists(file))
            {
                body = File.ReadAllText(file);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body ?? "not found");
            context.Response.StatusCode = body == null ? 404 : 200;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string Tag(string lyric, string name)
        {
            return Regex.Match(lyric, @"\[" + name + @":([^\]]*)\]").Groups[1].Value.Trim();
        }

        private static bool Contains(string value, string part)
        {
            return value.IndexOf(part ?? "", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
