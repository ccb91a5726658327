// Stand-in for the smaller parts of Android the app uses (graphics, text, Uri, MediaStore, Log),
// Java.Lang, and Square.Picasso; plus one empty type for each namespace the app imports unused.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Android.Widget;
using StandIn;

namespace Android.Graphics
{
    public struct Color
    {
        public int A, R, G, B;
        public static Color Rgb(int red, int green, int blue) => new Color { A = 255, R = red, G = green, B = blue };
    }
    public class Point { public int X, Y; }
    public class Paint { }

    public class Bitmap
    {
        public class CompressFormat
        {
            public static readonly CompressFormat Png = new CompressFormat(), Jpeg = new CompressFormat();
        }
        internal byte[] Bytes;
        /// <summary>Writes the picture's bytes as they are.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream) { stream.Write(Bytes, 0, Bytes.Length); return true; }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Any existing file gives a Bitmap holding its raw bytes. Android returns null for a file
        /// it cannot decode as an image.
        /// </summary>
        public static Bitmap DecodeFile(string pathName) => File.Exists(pathName) ? new Bitmap { Bytes = File.ReadAllBytes(pathName) } : null;
    }
}

namespace Android.Graphics.Drawables { public class Drawable { } }

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence { }

    public static class Html
    {
        /// <summary>The text without its tags, entities decoded.</summary>
        public static ISpanned FromHtml(string source) =>
            new SpannableString(WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(source, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase), "<[^>]*>", "")));
    }

    public enum SpanTypes { ExclusiveExclusive = 33, InclusiveExclusive = 17 }

    public class SpannableString : ISpanned
    {
        readonly string text;
        public SpannableString(string source) { text = source ?? throw new NullReferenceException(); }
        /// <summary>
        /// Only the bounds are checked and the span itself is not stored, unlike Android, which
        /// attaches it to the text.
        /// </summary>
        public void SetSpan(object what, int start, int end, SpanTypes flags)
        {
            if (start < 0 || end > text.Length || start > end)
                throw new IndexOutOfRangeException("setSpan (" + start + " ... " + end + ") ends beyond length " + text.Length);
        }
        public override string ToString() => text;
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text) { Text = text; }
        public string Text { get; }
    }
}

namespace Android.Text.Style
{
    public class ForegroundColorSpan { public ForegroundColorSpan(Android.Graphics.Color color) { } }
}

namespace Android.Text.Format { public static class DateUtils { } }

namespace Android.Util
{
    /// <summary>
    /// Nothing is logged and 0 is always returned. Android writes to the log and returns the number
    /// of bytes written.
    /// </summary>
    public static class Log { public static int Debug(string tag, string msg) => 0; }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string uri;
        Uri(string uri) { this.uri = uri; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => uri;
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public static class Images
        {
            public static class Media
            {
                public static readonly Android.Net.Uri ExternalContentUri = Android.Net.Uri.Parse("content://media/external/images/media");
                public static class InterfaceConsts { public const string Id = "_id", Data = "_data"; }
            }
        }
    }
}

namespace Android.Content.PM { public class PackageManager { } }
namespace Android.Content.Res { public class AssetManager { } }
namespace Android.Media { public class MediaPlayer { } }
namespace Android.Opengl { public static class GLES20 { } }
namespace Android.Preferences { public static class PreferenceManager { } }
namespace Android.Service.Media { public class MediaBrowserService { } }
namespace Android.Webkit { public class MimeTypeMap { } }
namespace Java.Text { public class SimpleDateFormat { } }
namespace Java.Util { public class Locale { } }
namespace Java.Net { public class URLEncoder { } }

namespace Java.Lang
{
    public interface ICharSequence { }

    public class Throwable : Exception
    {
        public Throwable(Exception cause) : base(cause.Message, cause) { }
        public void PrintStackTrace() => Console.Error.WriteLine(InnerException);
    }

    public class Thread
    {
        public interface IUncaughtExceptionHandler { void UncaughtException(Thread thread, Throwable ex); }
        public static IUncaughtExceptionHandler DefaultUncaughtExceptionHandler { get; set; }
        /// <summary>
        /// Each call returns a new object, whereas Java returns the same object for the same
        /// thread.
        /// </summary>
        public static Thread CurrentThread() => new Thread();
    }

    public static class JavaSystem
    {
        public static void Exit(int status) => Device.Exit(status);
    }
}

namespace Square.Picasso
{
    public enum MemoryPolicy { NoCache = 1, NoStore = 2 }

    public class Picasso
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        /// <summary>
        /// Each call returns a new instance; the real library returns one shared singleton.
        /// </summary>
        public static Picasso With(Context context) => new Picasso();
        public RequestCreator Load(string path) => new RequestCreator(path);
        public RequestCreator Load(Android.Net.Uri uri) => new RequestCreator(uri?.ToString());

        /// <summary>The bytes of a URL, a content Uri of the media store, or a file.</summary>
        internal static byte[] Fetch(string source)
        {
            if (source.StartsWith("http://") || source.StartsWith("https://")) return http.GetByteArrayAsync(source).Result;
            if (source.StartsWith("content://"))
                using (var c = new ContentResolver().Query(Android.Net.Uri.Parse(source), null, null, null, null))
                {
                    c.MoveToFirst();
                    var id = c.GetString(0);
                    using var m = new ContentResolver().Query(Android.Provider.MediaStore.Images.Media.ExternalContentUri, null, "_id =? ", new[] { id.Substring(id.LastIndexOf(':') + 1) }, null);
                    m.MoveToFirst();
                    source = m.GetString(1);
                }
            return File.ReadAllBytes(source);
        }
    }

    public class RequestCreator
    {
        readonly string source;
        int placeholder, error;
        internal RequestCreator(string source) { this.source = source; }
        /// <summary>
        /// Resize, CenterCrop and MemoryPolicy are ignored here.
        /// </summary>
        public RequestCreator Resize(int targetWidth, int targetHeight) => this;
        public RequestCreator CenterCrop() => this;
        public RequestCreator Error(int errorResId) { error = errorResId; return this; }
        public RequestCreator Placeholder(int placeholderResId) { placeholder = placeholderResId; return this; }
        public RequestCreator MemoryPolicy(Square.Picasso.MemoryPolicy policy, params Square.Picasso.MemoryPolicy[] additional) => this;

        /// <summary>Shows the placeholder, fetches on a worker, then shows the source or the error drawable.</summary>
        public void Into(ImageView target)
        {
            Device.Ui(() => { if (placeholder != 0) target.SetImageResource(placeholder); });
            Task.Run(() =>
            {
                bool ok;
                try { ok = source != null && Picasso.Fetch(source).Length > 0; }
                catch (Exception) { ok = false; }
                Device.Ui(() =>
                {
                    if (ok) target.Source = source;
                    else if (error != 0) target.SetImageResource(error);
                });
            });
        }
    }
}
