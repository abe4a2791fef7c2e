// Stand-in of Unity's audio (no sound device: a playing source's time follows game time),
// web requests (real HTTP; WEB_SERVICES_URL points every http(s) request at one base address),
// the audio loader (WAV, and MP3 through NLayer), WWW and Texture2D (PNG through StbImageSharp).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN = 0,
        MPEG = 13,
        WAV = 20
    }

    public sealed class AudioClip : Object
    {
        internal float[] data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public float length
        {
            get { return (float)samples / frequency; }
        }

        /// <summary>
        /// The stream argument is ignored: the whole clip is held as decoded samples, where Unity
        /// can stream it instead.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, this.data, offsetSamples * channels, Math.Min(data.Length, this.data.Length - offsetSamples * channels));
            return true;
        }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1;
    }

    public sealed class AudioSource : Behaviour
    {
        private AudioClip currentClip;
        private float position;
        /// <summary>
        /// This is a plain field, so a value outside 0 to 1 is kept as set, whereas Unity's volume
        /// property clamps it to that range.
        /// </summary>
        public float volume = 1;

        public AudioSource()
        {
            Engine.audioSources.Add(this);
        }

        public bool isPlaying { get; private set; }

        public AudioClip clip
        {
            get { return currentClip; }
            set
            {
                Stop();
                currentClip = value;
            }
        }

        public float time
        {
            get { return position; }
            set { position = currentClip == null ? 0 : Mathf.Clamp(value, 0, currentClip.length); }
        }

        public void Play()
        {
            isPlaying = currentClip != null;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
            position = 0;
        }

        internal void Advance(float seconds)
        {
            if (destroyed || !isPlaying || !isActiveAndEnabled)
            {
                return;
            }
            position += seconds;
            if (position >= currentClip.length)
            {
                Stop();
            }
        }
    }

    public class Texture2D : Texture
    {
        internal Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false)
        {
        }

        /// <summary>
        /// The format and mip chain arguments are ignored: every pixel is held as a Color, whatever
        /// format Unity would store it in.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        /// <summary>
        /// There is no wrap mode here: x and y index the row-major array directly, so an x past the
        /// width writes into the next row and a point outside the array throws, where Unity clamps
        /// or repeats the coordinate.
        /// </summary>
        public void SetPixel(int x, int y, Color color)
        {
            pixels[y * width + x] = color;
        }

        /// <summary>
        /// This does nothing because EncodeToPNG reads the pixel array directly, so changes show
        /// without Apply, unlike Unity, where they reach the GPU only after it.
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>A real PNG of the pixels (row 0 is the bottom row, as in Unity).</summary>
        public byte[] EncodeToPNG()
        {
            byte[] rgba = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[(height - 1 - y) * width + x];
                    int i = (y * width + x) * 4;
                    rgba[i] = (byte)Math.Round(Mathf.Clamp01(c.r) * 255);
                    rgba[i + 1] = (byte)Math.Round(Mathf.Clamp01(c.g) * 255);
                    rgba[i + 2] = (byte)Math.Round(Mathf.Clamp01(c.b) * 255);
                    rgba[i + 3] = (byte)Math.Round(Mathf.Clamp01(c.a) * 255);
                }
            }
            using (MemoryStream stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(rgba, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }

        internal static Texture2D FromPng(byte[] png)
        {
            StbImageSharp.ImageResult image = StbImageSharp.ImageResult.FromMemory(png, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            Texture2D texture = new Texture2D(image.Width, image.Height);
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    int i = (y * image.Width + x) * 4;
                    texture.SetPixel(x, image.Height - 1 - y, new Color(image.Data[i] / 255f, image.Data[i + 1] / 255f, image.Data[i + 2] / 255f, image.Data[i + 3] / 255f));
                }
            }
            return texture;
        }
    }

    /// <summary>The old WWW loader: text and texture of a URL (file URLs read the file).</summary>
    public class WWW : CustomYieldInstruction
    {
        private readonly Task<byte[]> download;

        public WWW(string url)
        {
            download = Web.Fetch(url, null).ContinueWith(t => t.Result.body);
        }

        public override bool keepWaiting
        {
            get { return !download.IsCompleted; }
        }

        private byte[] bytes
        {
            get { return download.IsFaulted ? new byte[0] : download.Result; }
        }

        public string text
        {
            get { return System.Text.Encoding.UTF8.GetString(bytes); }
        }

        public Texture2D texture
        {
            get { return Texture2D.FromPng(bytes); }
        }
    }

    internal static class Web
    {
        /// <summary>
        /// Every request gives up after 20 seconds, while a UnityWebRequest has no timeout unless
        /// one is set.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        /// <summary>With WEB_SERVICES_URL set, an http(s) address goes to that base, keeping its path and query.</summary>
        internal static string Route(string url)
        {
            string services = Environment.GetEnvironmentVariable("WEB_SERVICES_URL");
            if (!string.IsNullOrEmpty(services) && (url.StartsWith("http://") || url.StartsWith("https://")))
            {
                Uri uri = new Uri(url);
                return services.TrimEnd('/') + uri.PathAndQuery;
            }
            return url;
        }

        internal static async Task<(int status, byte[] body)> Fetch(string url, HttpContent form)
        {
            if (url.StartsWith("file:"))
            {
                return (200, File.ReadAllBytes("/" + Uri.UnescapeDataString(url.Substring(5)).TrimStart('/')));
            }
            string target = Route(url);
            using (HttpResponseMessage response = form == null ? await client.GetAsync(target) : await client.PostAsync(target, form))
            {
                return ((int)response.StatusCode, await response.Content.ReadAsByteArrayAsync());
            }
        }
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] data = new byte[0];

        public string text
        {
            get { return System.Text.Encoding.UTF8.GetString(data); }
        }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        internal AudioType audioType;
        internal AudioClip audioClip;

        public static AudioClip GetContent(UnityWebRequest www)
        {
            return ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;
        }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;

        public override bool isDone
        {
            get { return task.IsCompleted; }
        }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        private readonly string url;
        private readonly WWWForm form;

        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; private set; } = new DownloadHandler();

        private UnityWebRequest(string url, WWWForm form)
        {
            this.url = url;
            this.form = form;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, null);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, formData);
        }

        internal static UnityWebRequest AudioClipRequest(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, null) { downloadHandler = new DownloadHandlerAudioClip { audioType = audioType } };
        }

        public static string EscapeURL(string s)
        {
            return Uri.EscapeDataString(s ?? "").Replace("%20", "+");
        }

        /// <summary>
        /// Each call starts a new fetch, where Unity throws if the request was already sent.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            HttpContent content = form == null ? null : new FormUrlEncodedContent(form.fields);
            // A file URL is read at once, so its request (decoding included) is done before the next frame.
            Task task = Web.Fetch(url, content).ContinueWith(t => Complete(t), TaskContinuationOptions.ExecuteSynchronously);
            return new UnityWebRequestAsyncOperation { task = task };
        }

        private void Complete(Task<(int status, byte[] body)> fetch)
        {
            if (fetch.IsFaulted)
            {
                Exception ex = fetch.Exception.GetBaseException();
                error = ex is FileNotFoundException || ex is DirectoryNotFoundException ? "Cannot connect to destination host" : (ex.InnerException ?? ex).Message;
                result = Result.ConnectionError;
                return;
            }
            downloadHandler.data = fetch.Result.body;
            if (fetch.Result.status >= 400)
            {
                error = "HTTP/1.1 " + fetch.Result.status;
                result = Result.ProtocolError;
                return;
            }
            if (downloadHandler is DownloadHandlerAudioClip audio)
            {
                try
                {
                    audio.audioClip = AudioDecoder.Decode(audio.data, audio.audioType);
                }
                catch (Exception ex)
                {
                    error = "Error: Cannot create FMOD::Sound instance for clip (" + ex.Message + ")";
                    result = Result.DataProcessingError;
                    return;
                }
            }
            result = Result.Success;
        }

        /// <summary>
        /// This frees nothing, while Unity's Dispose releases the request's native resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return UnityWebRequest.AudioClipRequest(uri, audioType);
        }
    }

    internal static class AudioDecoder
    {
        internal static AudioClip Decode(byte[] bytes, AudioType type)
        {
            return type == AudioType.MPEG ? DecodeMp3(bytes) : DecodeWav(bytes);
        }

        private static AudioClip DecodeMp3(byte[] bytes)
        {
            using (NLayer.MpegFile mp3 = new NLayer.MpegFile(new MemoryStream(bytes)))
            {
                List<float> samples = new List<float>();
                float[] buffer = new float[4096];
                int read;
                while ((read = mp3.ReadSamples(buffer, 0, buffer.Length)) > 0)
                {
                    samples.AddRange(buffer.Take(read));
                }
                if (samples.Count == 0)
                {
                    throw new InvalidDataException("no MPEG audio frames");
                }
                AudioClip clip = AudioClip.Create("mp3", samples.Count / mp3.Channels, mp3.Channels, mp3.SampleRate, false);
                clip.SetData(samples.ToArray(), 0);
                return clip;
            }
        }

        private static AudioClip DecodeWav(byte[] bytes)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes)))
            {
                if (new string(reader.ReadChars(4)) != "RIFF" || reader.ReadInt32() < 0 || new string(reader.ReadChars(4)) != "WAVE")
                {
                    throw new InvalidDataException("not a RIFF/WAVE file");
                }
                int format = 0, channels = 0, rate = 0, bits = 0;
                while (reader.BaseStream.Position + 8 <= bytes.Length)
                {
                    string id = new string(reader.ReadChars(4));
                    int size = reader.ReadInt32();
                    long next = reader.BaseStream.Position + size + (size & 1);
                    if (id == "fmt ")
                    {
                        format = reader.ReadUInt16();
                        channels = reader.ReadInt16();
                        rate = reader.ReadInt32();
                        reader.ReadInt32();
                        reader.ReadInt16();
                        bits = reader.ReadInt16();
                        if (format == 0xFFFE && size >= 40)
                        {
                            // WAVE_FORMAT_EXTENSIBLE: the format is the start of its sub-format GUID.
                            reader.ReadBytes(8);
                            format = reader.ReadUInt16();
                        }
                    }
                    else if (id == "data")
                    {
                        bool pcm = format == 1 && (bits == 8 || bits == 16 || bits == 24 || bits == 32);
                        if (!(pcm || (format == 3 && bits == 32)) || channels == 0)
                        {
                            throw new InvalidDataException("only 8/16/24/32-bit PCM and 32-bit float WAV are read");
                        }
                        int width = bits / 8;
                        int count = Math.Min(size, bytes.Length - (int)reader.BaseStream.Position) / width;
                        float[] samples = new float[count];
                        for (int i = 0; i < count; i++)
                        {
                            switch (format == 3 ? 0 : bits)
                            {
                                case 0:
                                    samples[i] = reader.ReadSingle();
                                    break;
                                case 8:
                                    samples[i] = (reader.ReadByte() - 128) / 128f;
                                    break;
                                case 16:
                                    samples[i] = reader.ReadInt16() / 32768f;
                                    break;
                                case 24:
                                    byte[] b = reader.ReadBytes(3);
                                    samples[i] = ((b[2] << 24) | (b[1] << 16) | (b[0] << 8)) / 2147483648f;
                                    break;
                                default:
                                    samples[i] = reader.ReadInt32() / 2147483648f;
                                    break;
                            }
                        }
                        AudioClip clip = AudioClip.Create("wav", count / channels, channels, rate, false);
                        clip.SetData(samples, 0);
                        return clip;
                    }
                    reader.BaseStream.Position = next;
                }
                throw new InvalidDataException("no data chunk");
            }
        }
    }
}
