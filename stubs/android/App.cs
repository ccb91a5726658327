// Stand-in for Android.App, Android.Content, Android.OS and Android.Runtime: activities and their
// lifecycle (run by StandIn.Device), the Application, intents, receivers, fragments and dialogs.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Views;
using StandIn;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
    [AttributeUsage(AttributeTargets.All)]
    public sealed class GeneratedEnumAttribute : Attribute { }
    public class RaiseThrowableEventArgs : EventArgs { public Exception Exception { get; set; } }
}

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        public void PutString(string key, string value) => strings[key] = value;
        public string GetString(string key) => strings.TryGetValue(key, out var v) ? v : null;
    }
    public class PersistableBundle { }
    public interface IBinder { }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { ClearTop = 0x4000000, NewTask = 0x10000000, SingleTop = 0x20000000, NoHistory = 0x40000000 }

    public class ActivityNotFoundException : Exception { public ActivityNotFoundException(string m) : base("no activity for " + m) { } }

    public abstract class Context
    {
        public const string InputMethodService = "input_method";
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public virtual void StartActivity(Intent intent) => Device.StartActivity(intent);
        public virtual void StartActivity(Type type) => Device.StartActivity(new Intent(this, type));
        /// <summary>
        /// Any name but input_method gives null in this stub. Android returns the named system
        /// service.
        /// </summary>
        public object GetSystemService(string name) => name == InputMethodService ? new Android.Views.InputMethods.InputMethodManager() : null;
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Device.Lock)
            {
                if (!Device.Receivers.TryGetValue(receiver, out var r)) Device.Receivers[receiver] = r = (this, new HashSet<string>());
                r.actions.UnionWith(filter.Actions);
            }
            return null;
        }
        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Device.Lock) if (!Device.Receivers.Remove(receiver)) throw new ArgumentException("Receiver not registered");
        }
    }

    public class Intent
    {
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        readonly Dictionary<string, string> extras = new Dictionary<string, string>();
        internal Type Component { get; }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context context, Type type) { Component = type; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v : null;
        /// <summary>
        /// The target intent is dropped here and only the title is kept. Android's chooser carries
        /// the target so that the picked app receives it.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).PutExtra("title", title);
    }

    public class IntentFilter
    {
        internal readonly List<string> Actions = new List<string>();
        public IntentFilter(string action) { Actions.Add(action); }
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface IDialogInterface { void Dismiss(); }
    public class DialogClickEventArgs : EventArgs { }

    /// <summary>Answers the two queries of the image picker from the device's media store.</summary>
    public class ContentResolver
    {
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            lock (Device.Lock)
            {
                var s = uri.ToString();
                const string doc = "/document/";
                // Only document URIs and the external images URI are answered, and any other URI
                // gives null. Android routes every URI to its content provider.
                if (s.Contains(doc)) return new ListCursor(new[] { "document_id" }, new[] { s.Substring(s.LastIndexOf(doc) + doc.Length) });
                if (s == Android.Provider.MediaStore.Images.Media.ExternalContentUri.ToString())
                {
                    var rows = Device.Media.Select((path, i) => new[] { (i + 1).ToString(), path });
                    if (selection != null && selectionArgs?.Length > 0) rows = rows.Where(r => r[0] == selectionArgs[0]);
                    return new ListCursor(new[] { "_id", "_data" }, rows.ToArray());
                }
                return null;
            }
        }

        class ListCursor : ICursor
        {
            readonly string[] columns; readonly string[][] rows; int at = -1;
            public ListCursor(string[] columns, params string[][] rows) { this.columns = columns; this.rows = rows; }
            public int Count => rows.Length;
            public bool MoveToFirst() { at = 0; return rows.Length > 0; }
            public string GetString(int column) => rows[at][column];
            public int GetColumnIndexOrThrow(string name) { int i = Array.IndexOf(columns, name); if (i < 0) throw new ArgumentException("column '" + name + "' does not exist"); return i; }
            public void Dispose() { }
        }
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }
        bool MoveToFirst();
        string GetString(int columnIndex);
        int GetColumnIndexOrThrow(string columnName);
    }
}

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool NoHistory { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
    }

    public class Application : Context
    {
        public Application() { }
        public Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
        public virtual void OnCreate() { }
    }

    public class Activity : Context
    {
        internal View Content;
        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public IWindowManager WindowManager { get; } = new WindowManagerImpl();
        /// <summary>
        /// Each read makes a new manager that tracks no fragments. Android keeps one manager per
        /// activity, which holds its fragments.
        /// </summary>
        public FragmentManager FragmentManager => new FragmentManager(this);

        /// <summary>
        /// savedInstanceState is always null here. Android passes the saved Bundle when it
        /// recreates an activity.
        /// </summary>
        internal void Create() => OnCreate(null);
        internal void Resume() => OnResume();
        internal void Pause() => OnPause();
        internal void Result(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();
        public void Finish() => Device.Finish(this);

        public void SetContentView(int layoutResID) => Content = LayoutInflater.From(this).Inflate(layoutResID, null, false);
        public T FindViewById<T>(int id) where T : View => Content?.FindViewById<T>(id);
        public void RunOnUiThread(Action action) => Device.Ui(action);
        /// <summary>
        /// The result is always Ok in this stub. Android reports Canceled when the started activity
        /// sets no result.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode) =>
            Device.StartForResult(intent, data => OnActivityResult(requestCode, Android.App.Result.Ok, data));

        class WindowManagerImpl : IWindowManager { public Display DefaultDisplay { get; } = new Display(); }
    }

    public class Dialog : IDialogInterface
    {
        internal Activity Owner;
        internal string Name;
        internal View Content;
        internal readonly Dictionary<string, EventHandler<DialogClickEventArgs>> Buttons = new Dictionary<string, EventHandler<DialogClickEventArgs>>();
        internal Action Dismissed;
        public Window Window { get; } = new Window();
        internal Dialog(Activity owner, string name) { Owner = owner; Name = name; }
        internal void Open() => Device.Ui(() => Device.Dialogs.Add(this));
        public void Dismiss() => Device.Ui(() => { if (Device.Dialogs.Remove(this)) Dismissed?.Invoke(); });
    }

    /// <summary>What the two fragment kinds share: the activity, the view and the host's calls.</summary>
    public abstract class FragmentCore
    {
        internal Activity Host;
        internal Dialog ShownDialog;
        public View View { get; internal set; }
        public Bundle Arguments { get; set; }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnResume() { }
        internal abstract void Deliver(int requestCode, Intent data);
        internal void Attach(ViewGroup container)
        {
            OnCreate(null);
            View = OnCreateView(LayoutInflater.From(Host), container, null);
            if (container != null && View != null) container.AddView(View);
            OnResume();
        }
        public void StartActivity(Intent intent) => Device.StartActivity(intent);
        public void StartActivityForResult(Intent intent, int requestCode) => Device.StartForResult(intent, data => Deliver(requestCode, data));

        /// <summary>Shown as a dialog over the activity of the transaction.</summary>
        internal void ShowAsDialog(Activity act, Action<Dialog> created)
        {
            Device.Ui(() =>
            {
                Host = act;
                ShownDialog = new Dialog(act, GetType().Name);
                created(ShownDialog);
                Attach(null);
                ShownDialog.Content = View;
                ShownDialog.Open();
            });
        }
    }

    public class Fragment : FragmentCore
    {
        public Activity Activity => Host;
        public virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        internal override void Deliver(int requestCode, Intent data) => OnActivityResult(requestCode, Result.Ok, data);
    }

    public class DialogFragment : Fragment
    {
        public Dialog Dialog => ShownDialog;
        /// <summary>
        /// The tag is ignored, so the fragment cannot be found by it. Android records the tag with
        /// the fragment and commits the transaction.
        /// </summary>
        public void Show(FragmentTransaction transaction, string tag) => ShowAsDialog(transaction.Activity, d => d.Dismissed = () => OnDismiss(d));
        public void Dismiss() => ShownDialog?.Dismiss();
        public virtual void OnDismiss(IDialogInterface dialog) { }
    }

    public class FragmentManager
    {
        readonly Activity activity;
        internal FragmentManager(Activity activity) { this.activity = activity; }
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(activity);
    }

    public class FragmentTransaction
    {
        internal readonly Activity Activity;
        internal FragmentTransaction(Activity activity) { Activity = activity; }
    }
}
