// Stand-in for the Android platform (Android.Graphics, Android.Graphics.Drawables, Android.Text,
// Android.Util, Android.Net, Android.Media, Android.Resource): only the members the app calls.
using System;
using System.IO;
using Android.Content;
using Android.Host;
using Java.Lang;

namespace Android
{
    /// <summary>
    /// The framework's own resource ids.
    /// </summary>
    public static class Resource
    {
        public static class Animation
        {
            public const int FadeIn = 17432576;
            public const int FadeOut = 17432577;
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb)
        {
        }

        public Color(int r, int g, int b)
        {
        }

        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color Gray => new Color(0x88, 0x88, 0x88);
        public static Color Transparent => new Color(0);

        public static Color Argb(int a, int r, int g, int b) => new Color((a << 24) | (r << 16) | (g << 8) | b);

        public static Color Rgb(int r, int g, int b) => new Color(r, g, b);
    }

    public class Typeface : Java.Lang.Object
    {
    }

    public enum TypefaceStyle
    {
        Normal = 0
    }

    /// <summary>
    /// A picture's size in pixels. The app sets Density 0, so the scaled size is the size itself.
    /// </summary>
    public class Bitmap : Java.Lang.Object
    {
        private readonly int _width;
        private readonly int _height;

        internal Bitmap(int width, int height)
        {
            _width = width;
            _height = height;
        }

        public bool IsRecycled { get; private set; }
        public int Density { get; set; }

        public int GetScaledWidth(Util.DisplayMetrics metrics) => _width;

        public int GetScaledHeight(Util.DisplayMetrics metrics) => _height;
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Reads the width and height from a PNG's header; null when the file is missing or no
        /// PNG, as a device can't decode it.
        /// </summary>
        public static Bitmap DecodeFile(string pathName)
        {
            if (!File.Exists(pathName))
                return null;
            var header = new byte[24];
            using (var file = File.OpenRead(pathName))
            {
                if (file.Read(header, 0, header.Length) < header.Length || System.Text.Encoding.ASCII.GetString(header, 12, 4) != "IHDR")
                    return null;
            }
            return new Bitmap(System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(16)), System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(20)));
        }
    }

    public class Matrix : Java.Lang.Object
    {
        public void SetScale(float sx, float sy)
        {
        }
    }

    public class Rect : Java.Lang.Object
    {
        internal int Right { get; set; }

        public int Width() => Right;
    }

    public class Paint : Java.Lang.Object
    {
        /// <summary>
        /// Every letter counts as ten pixels wide.
        /// </summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds) => bounds.Right = (end - start) * 10;
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public void SetBounds(int left, int top, int right, int bottom)
        {
        }
    }
}

namespace Android.Text
{
    public enum SpanTypes
    {
        ExclusiveExclusive = 33
    }

    public interface ISpanned : ICharSequence
    {
    }

    [Flags]
    public enum FromHtmlOptions
    {
        ModeLegacy = 0
    }

    public class SpannableString : Java.Lang.Object, ISpanned
    {
        private readonly string _text;

        public SpannableString(string source)
        {
            _text = source;
        }

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
        }

        public override string ToString() => _text;
    }

    public static class Html
    {
        /// <summary>
        /// The text of the HTML, tags left out and line breaks kept.
        /// </summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            var text = System.Text.RegularExpressions.Regex.Replace(source ?? "", @"<br\s*/?>|</p>|</h\d>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            text = System.Text.RegularExpressions.Regex.Replace(text, "<[^>]+>", "");
            return new SpannableString(System.Net.WebUtility.HtmlDecode(text));
        }
    }
}

namespace Android.Text.Style
{
    public class ForegroundColorSpan : Java.Lang.Object
    {
        public ForegroundColorSpan(Graphics.Color color)
        {
        }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod
    {
    }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0
    }

    public interface IAttributeSet
    {
    }

    /// <summary>
    /// One phone screen: 1080 x 2280 pixels at 440 dpi.
    /// </summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; } = 1080;
        public int HeightPixels { get; } = 2280;
        public float Density { get; } = 2.75f;
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static string Encode(string s) => System.Uri.EscapeDataString(s ?? "");

        public override string ToString() => _text;
    }

    public class Network : Java.Lang.Object
    {
    }

    public enum TransportType
    {
        Cellular = 0,
        Wifi = 1,
        Bluetooth = 2,
        Ethernet = 3
    }

    public class NetworkCapabilities : Java.Lang.Object
    {
        public bool HasTransport(TransportType transportType) => transportType == TransportType.Wifi;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => Device.Online;
    }

    /// <summary>
    /// Online, over wifi, only when a content server address is set.
    /// </summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        public Network ActiveNetwork => Device.Online ? new Network() : null;

        public NetworkCapabilities GetNetworkCapabilities(Network network) => network == null ? null : new NetworkCapabilities();

        public NetworkInfo ActiveNetworkInfo => new NetworkInfo();
    }
}

namespace Android.Media
{
    public enum AudioUsageKind
    {
        Game = 14
    }

    public enum AudioContentType
    {
        Unknown = 0
    }

    public class AudioAttributes : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetUsage(AudioUsageKind usage) => this;

            public Builder SetContentType(AudioContentType contentType) => this;

            public AudioAttributes Build() => new AudioAttributes();
        }
    }

    /// <summary>
    /// Plays nothing but keeps its state: a started track is playing until it is paused, stopped
    /// or released, or, when it does not loop, until its (short) length has passed and it
    /// completes. The host's log shows what is played.
    /// </summary>
    public class MediaPlayer : Java.Lang.Object
    {
        private string _source;
        private int _playId;
        private MediaPlayer _next;
        private bool _released;

        public bool IsPlaying { get; private set; }

        public event EventHandler Completion;

        /// <summary>
        /// An android.resource URI must name a raw resource of the app.
        /// </summary>
        public void SetDataSource(Context context, Net.Uri uri)
        {
            var text = uri.ToString();
            if (text.StartsWith("android.resource://", StringComparison.OrdinalIgnoreCase))
                Device.Resources.File("raw", int.Parse(text.Substring(text.LastIndexOf('/') + 1)));
            _source = text;
        }

        public void SetDataSource(string path) => _source = path;

        public void SetAudioAttributes(AudioAttributes attributes)
        {
        }

        /// <summary>
        /// Fails, as on a device, when there is no source or its file is missing.
        /// </summary>
        public void Prepare()
        {
            if (_source == null)
                throw new InvalidOperationException("IllegalStateException: no data source");
            if (!_source.Contains("://") && !File.Exists(_source))
                throw new IOException("Prepare failed: no file " + _source);
        }

        /// <summary>
        /// A released player is not started, neither here nor as a chained next player.
        /// </summary>
        public void Start()
        {
            if (IsPlaying || _released)
                return;
            IsPlaying = true;
            var id = ++_playId;
            Device.Log("media: play " + _source);
            OS.Looper.MainLooper.Enqueue(() =>
            {
                if (id != _playId || !IsPlaying)
                    return;
                IsPlaying = false;
                Device.Log("media: completed " + _source);
                _next?.Start();
                Completion?.Invoke(this, EventArgs.Empty);
            }, Device.TrackLengthMs);
        }

        public void Pause()
        {
            if (IsPlaying)
                Device.Log("media: pause " + _source);
            IsPlaying = false;
            _playId++;
        }

        public void Stop()
        {
            if (IsPlaying)
                Device.Log("media: stop " + _source);
            IsPlaying = false;
            _playId++;
        }

        public virtual void Release()
        {
            _released = true;
            IsPlaying = false;
            _playId++;
        }

        public virtual void SetVolume(float leftVolume, float rightVolume)
        {
        }

        public void SetNextMediaPlayer(MediaPlayer next) => _next = next;
    }
}
