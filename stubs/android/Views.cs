// Stand-in for Android.Views and Android.Widget: views as plain objects, built by the inflater
// from the app's embedded layout XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using StandIn;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum LayerType { None = 0, Software = 1, Hardware = 2 }
    [Flags] public enum WindowManagerFlags { DrawsSystemBarBackgrounds = unchecked((int)0x80000000) }
    public enum WindowFeatures { NoTitle = 1 }
    [Flags] public enum SoftInput { AdjustResize = 0x10 }

    public class Window
    {
        public void AddFlags(WindowManagerFlags flags) { }
        /// <summary>
        /// Always true in this stub; Android's RequestFeature throws when it is called after
        /// content has been added to the window.
        /// </summary>
        public bool RequestFeature(WindowFeatures feature) => true;
        public void SetSoftInputMode(SoftInput mode) { }
    }
    public interface IWindowManager { Display DefaultDisplay { get; } }
    /// <summary>
    /// Always reports 1080 by 1920 in this stub, where Android fills in the real display's size.
    /// </summary>
    public class Display { public void GetSize(Point size) { size.X = 1080; size.Y = 1920; } }

    public class View
    {
        public View(Context context) { Context = context; }
        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Clickable { get; set; }
        public bool VerticalScrollBarEnabled { get; set; }
        public bool NestedScrollingEnabled { get; set; }
        public ViewGroup Parent { get; internal set; }
        /// <summary>
        /// Always null here; on Android a view attached to a window returns that window's token.
        /// </summary>
        public IBinder WindowToken => null;
        public event EventHandler Click;
        public void SetLayerType(LayerType layerType, Paint paint) { }
        public void ClearFocus() { }
        internal virtual IEnumerable<View> Kids => Enumerable.Empty<View>();
        internal virtual string Describe() => GetType().Name;

        /// <summary>A tap: the view's listener, else the parent's, unless the view takes taps itself.</summary>
        internal virtual void PerformClick()
        {
            if (Click != null) Click(this, EventArgs.Empty);
            else if (!Clickable) Parent?.PerformClick();
        }

        public T FindViewById<T>(int id) where T : View
        {
            var v = Lookup(id);
            return v == null ? null : v as T ?? throw new InvalidCastException(v.GetType().Name + " cannot be cast to " + typeof(T).Name);
        }
        View Lookup(int id) => Id == id ? this : Kids.Select(k => k.Lookup(id)).FirstOrDefault(v => v != null);
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        internal override IEnumerable<View> Kids => children;
        public int ChildCount => Kids.Count();
        /// <summary>
        /// Android throws when the child already has a parent; this stub re-parents it without that
        /// check.
        /// </summary>
        public void AddView(View child) { child.Parent = this; children.Add(child); }
        /// <summary>
        /// Children keep their Parent here, unlike Android, where removed views no longer report a
        /// parent.
        /// </summary>
        public void RemoveAllViews() => children.Clear();
    }

    public class LayoutInflater
    {
        readonly Context context;
        LayoutInflater(Context context) { this.context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var name = Device.ResName("Layout", resource) ?? throw new ArgumentException("no layout " + resource);
            using var stream = Device.App.GetManifestResourceStream("layout/" + name + ".xml") ?? throw new ArgumentException("layout " + name + " is not embedded");
            var view = Build(XDocument.Load(stream).Root);
            if (attachToRoot && root != null) root.AddView(view);
            // Returns the inflated view even when it was attached, unlike Android, which returns
            // root in that case.
            return view;
        }

        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<string, Type> classes = typeof(View).Assembly.GetTypes()
            .Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract).GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());

        View Build(XElement e)
        {
            var name = e.Name.LocalName.Split('.').Last();
            // An unknown tag becomes a plain View or ViewGroup here, where Android's inflater
            // throws an InflateException.
            if (!classes.TryGetValue(name, out var type)) type = e.HasElements ? typeof(ViewGroup) : typeof(View);
            var v = (View)Activator.CreateInstance(type, context);
            string Attr(string a) => (string)e.Attribute(A + a);
            if (Attr("id") is string id) v.Id = Device.Res("Id").TryGetValue(id.Substring(id.IndexOf('/') + 1), out var n) ? n : 0;
            if (Attr("visibility") is string vis) v.Visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (v is Android.Widget.TextView tv)
            {
                if (Attr("text") is string text) tv.Text = text;
                if (Attr("hint") is string hint) tv.Hint = hint;
            }
            if (v is Android.Widget.CompoundButton cb && Attr("checked") == "true") cb.Checked = true;
            if (v is Android.Widget.ImageView iv && Attr("src") is string src && Device.Res("Drawable").TryGetValue(src.Substring(src.IndexOf('/') + 1), out var d)) iv.SetImageResource(d);
            if (v is Android.Widget.Button) v.Clickable = true;
            if (v is ViewGroup g) foreach (var c in e.Elements()) g.AddView(Build(c));
            return v;
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0 }
    public class InputMethodManager { public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true; }
}

namespace Android.Widget
{
    using Android.Views;

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Device.Toast(text);
    }

    public class LinearLayout : ViewGroup { public LinearLayout(Context c) : base(c) { } }
    public class RelativeLayout : ViewGroup { public RelativeLayout(Context c) : base(c) { } }
    public class FrameLayout : ViewGroup { public FrameLayout(Context c) : base(c) { } }
    public class ScrollView : FrameLayout { public ScrollView(Context c) : base(c) { } }
    public class ProgressBar : View { public ProgressBar(Context c) : base(c) { } }

    public class TextView : View
    {
        public enum BufferType { Normal, Spannable, Editable }
        string text = "";
        public TextView(Context c) : base(c) { }
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public string Hint { get; set; }
        public string Text
        {
            get => text;
            set { text = value ?? ""; TextChanged?.Invoke(this, new TextChangedEventArgs(text)); }
        }
        public void SetText(Java.Lang.ICharSequence text, BufferType type) => Text = text?.ToString();
        internal override string Describe() => base.Describe() + " \"" + Text + "\"" + (string.IsNullOrEmpty(Hint) ? "" : " hint=\"" + Hint + "\"");
    }

    public class EditText : TextView { public EditText(Context c) : base(c) { } }
    public class Button : TextView { public Button(Context c) : base(c) { } }

    public class CompoundButton : Button
    {
        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
        bool isChecked;
        public CompoundButton(Context c) : base(c) { }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public bool Checked
        {
            get => isChecked;
            set { if (isChecked == value) return; isChecked = value; CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value)); }
        }
        internal override void PerformClick() { Checked = this is RadioButton || !Checked; base.PerformClick(); }
        internal override string Describe() => base.Describe() + (Checked ? " checked" : "");
    }

    public class RadioButton : CompoundButton { public RadioButton(Context c) : base(c) { } }

    public class ImageView : View
    {
        public ImageView(Context c) : base(c) { }
        /// <summary>What the view shows: "@drawable/NAME", a URL, a path or a content Uri.</summary>
        public string Source { get; internal set; }
        public void SetImageResource(int resId) => Source = "@drawable/" + (Device.ResName("Drawable", resId) ?? resId.ToString());
        public void SetImageURI(Android.Net.Uri uri) => Source = uri?.ToString();
        internal override string Describe() => base.Describe() + (Source == null ? "" : " src=" + Source);
    }

    public class ImageButton : ImageView { public ImageButton(Context c) : base(c) { Clickable = true; } }
}
