// Stand-in for the maker's lyrics, sign-in and subscription services, which this machine cannot reach.
// The lyrics service looks up "<artist> - <track>.txt" in a folder; the two licence services always refuse.
using System;
using System.IO;
using System.Net;
using System.Text;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: Services <port> <lyrics folder>");
            return 1;
        }
        string prefix = "http://127.0.0.1:" + args[0] + "/";
        string folder = args[1];
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Console.WriteLine("Services listening on " + prefix);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            HttpListenerRequest request = context.Request;
            Console.WriteLine(request.HttpMethod + " " + request.Url.AbsolutePath);
            using (var reader = new StreamReader(request.InputStream))
            {
                // The posted body is read and thrown away, so the email and password sent to the
                // sign-in path never change the refusal, unlike a real sign-in check.
                reader.ReadToEnd();
            }
            int status = 200;
            string body;
            string path = request.Url.AbsolutePath;
            if (request.HttpMethod == "GET" && path == "/lyrics/getMyLyrics.php")
            {
                body = Lyrics(folder, Query(request.Url.Query, "track"), Query(request.Url.Query, "artist"));
            }
            else if (request.HttpMethod == "POST" && path == "/V3Validation.php")
            {
                body = "{\"success\":false,\"error\":\"Invalid email or password.\"}";
            }
            else if (request.HttpMethod == "POST" && path == "/php/unityCheckSub.php")
            {
                body = "{\"success\":false}";
            }
            else
            {
                status = 404;
                body = "{\"error\":\"not found\"}";
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    static string Lyrics(string folder, string track, string artist)
    {
        string wanted = artist + " - " + track + ".txt";
        if (Directory.Exists(folder))
        {
            foreach (string file in Directory.EnumerateFiles(folder, "*.txt"))
            {
                if (string.Equals(Path.GetFileName(file), wanted, StringComparison.OrdinalIgnoreCase))
                {
                    Console.WriteLine("  found " + file);
                    return "{\"lyrics\":\"" + Escape(File.ReadAllText(file)) + "\",\"title\":\"" + Escape(track)
                        + "\",\"artist\":\"" + Escape(artist) + "\"}";
                }
            }
        }
        Console.WriteLine("  no lyrics for " + wanted);
        return "{\"lyrics\":\"\"}";
    }

    static string Query(string query, string name)
    {
        foreach (string pair in query.TrimStart('?').Split('&'))
        {
            int equals = pair.IndexOf('=');
            string key = equals < 0 ? pair : pair.Substring(0, equals);
            if (key == name)
            {
                return equals < 0 ? "" : Uri.UnescapeDataString(pair.Substring(equals + 1).Replace('+', ' '));
            }
        }
        return "";
    }

    static string Escape(string text)
    {
        var builder = new StringBuilder();
        foreach (char c in text)
        {
            switch (c)
            {
                case '"': builder.Append("\\\""); break;
                case '\\': builder.Append("\\\\"); break;
                case '\n': builder.Append("\\n"); break;
                case '\r': builder.Append("\\r"); break;
                case '\t': builder.Append("\\t"); break;
                default: builder.Append(c < ' ' ? "\\u" + ((int)c).ToString("x4") : c.ToString()); break;
            }
        }
        return builder.ToString();
    }
}
