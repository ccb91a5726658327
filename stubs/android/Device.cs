// Stand-in: the scriptable device that runs the app on the stand-in Android host. It holds the
// activity stack, the open dialogs, the receivers, the media store and the one UI lock, and
// reads one command a line (see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    public static class Device
    {
        /// <summary>The UI thread: every piece of UI work runs holding it.</summary>
        public static readonly object Lock = new object();
        public static Assembly App { get; private set; }
        internal static readonly List<Activity> Stack = new List<Activity>();
        internal static readonly List<Dialog> Dialogs = new List<Dialog>();
        internal static readonly Dictionary<BroadcastReceiver, (Context context, HashSet<string> actions)> Receivers = new Dictionary<BroadcastReceiver, (Context, HashSet<string>)>();
        internal static readonly List<string> Media = new List<string>();
        internal static Action<Intent> Chooser;
        static readonly List<string> toasts = new List<string>();
        static int toastMark, depth;
        static DateTime lastUi = DateTime.UtcNow;

        internal static Activity Top => Stack.LastOrDefault();

        /// <summary>Runs UI work under the lock; an exception escaping it is a crash.</summary>
        public static void Ui(Action action)
        {
            lock (Lock)
            {
                depth++;
                try { action(); }
                catch (Exception e) { Crash(e); }
                finally
                {
                    if (--depth == 0) { try { LayoutPass(); } catch (Exception e) { Crash(e); } }
                    lastUi = DateTime.UtcNow;
                }
            }
        }

        static void Crash(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            var handler = Java.Lang.Thread.DefaultUncaughtExceptionHandler;
            if (handler != null) handler.UncaughtException(Java.Lang.Thread.CurrentThread(), new Java.Lang.Throwable(e));
            else { Console.Error.WriteLine("crash: " + e); Exit(1); }
        }

        public static void Exit(int code)
        {
            Console.Out.Flush();
            Environment.Exit(code);
        }

        internal static void Toast(string text)
        {
            lock (toasts) toasts.Add(text ?? "");
            Console.WriteLine("toast: " + text);
        }

        // ---- activities ----
        internal static void StartActivity(Intent intent)
        {
            Ui(() =>
            {
                var type = intent.Component ?? throw new ActivityNotFoundException(intent.Action);
                var top = Top;
                if ((intent.Flags & ActivityFlags.ClearTop) != 0)
                {
                    var existing = Stack.LastOrDefault(a => a.GetType() == type);
                    if (existing != null)
                    {
                        if (existing == top) return;
                        // With ClearTop the activities above an existing instance are removed, and
                        // that instance is resumed as it is. It gets no new intent and is not
                        // created again. On Android, an activity with the standard launch mode is
                        // finished and created anew in this case.
                        while (Top != existing) { var t = Top; Stack.Remove(t); DropDialogs(t); t.Pause(); }
                        existing.Resume();
                        return;
                    }
                }
                var act = (Activity)Activator.CreateInstance(type);
                act.Intent = intent;
                if (top != null)
                {
                    top.Pause();
                    // A NoHistory activity leaves the stack as soon as another activity is started
                    // over it. Android also finishes such an activity once the user leaves it.
                    if (top.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) { Stack.Remove(top); DropDialogs(top); }
                }
                Stack.Add(act);
                act.Create();
                if (Top == act) act.Resume();
            });
        }

        internal static void Finish(Activity act)
        {
            Ui(() =>
            {
                if (!Stack.Contains(act)) return;
                bool wasTop = act == Top;
                Stack.Remove(act);
                DropDialogs(act);
                if (wasTop) { act.Pause(); Top?.Resume(); }
            });
        }

        static void DropDialogs(Activity act) => Dialogs.RemoveAll(d => d.Owner == act);

        internal static void StartForResult(Intent intent, Action<Intent> onPicked)
        {
            if (intent.Action == Intent.ActionChooser) Chooser = onPicked;
            else StartActivity(intent);
        }

        // ---- layout: lists are bound at their first layout, as on a phone ----
        static void LayoutPass()
        {
            var top = Top;
            if (top == null) return;
            foreach (var root in Roots(top))
                foreach (var rv in Walk(root).OfType<RecyclerView>().ToList())
                    rv.LayOut();
        }

        static IEnumerable<View> Roots(Activity top)
        {
            foreach (var d in Dialogs.Where(d => d.Owner == top).Reverse()) if (d.Content != null) yield return d.Content;
            if (top.Content != null) yield return top.Content;
        }

        static IEnumerable<View> Walk(View v)
        {
            if (v.Visibility != ViewStates.Visible) yield break;
            yield return v;
            foreach (var c in v.Kids.ToList()) foreach (var x in Walk(c)) yield return x;
        }

        // ---- resources ----
        static Dictionary<string, Dictionary<string, int>> res;
        internal static Dictionary<string, int> Res(string kind)
        {
            if (res == null)
            {
                res = new Dictionary<string, Dictionary<string, int>>();
                var r = App?.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Id") != null);
                if (r != null)
                    foreach (var n in r.GetNestedTypes())
                        res[n.Name] = n.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)).ToDictionary(f => f.Name, f => (int)f.GetValue(null));
            }
            return res.TryGetValue(kind, out var d) ? d : new Dictionary<string, int>();
        }
        internal static string ResName(string kind, int id) => Res(kind).FirstOrDefault(p => p.Value == id).Key;

        // ---- the device ----
        /// <summary>Launches the app in <paramref name="app"/> and runs the commands read from input; returns the exit status.</summary>
        public static int Run(Assembly app, TextReader input)
        {
            App = app;
            // The Personal folder (where the app keeps its SQLite file) is $HOME, as the app's own folder is on a phone.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Environment.GetEnvironmentVariable("HOME"));
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Crash((Exception)e.ExceptionObject);
            var types = app.GetTypes();
            var main = types.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Ui(() =>
            {
                var appType = types.FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null);
                if (appType != null)
                {
                    var ctor = appType.GetConstructor(new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) });
                    var application = (Application)(ctor != null ? ctor.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer }) : Activator.CreateInstance(appType));
                    application.OnCreate();
                }
                StartActivity(new Intent(null, main));
            });
            // The splash screen routes by itself: give it time to do so.
            for (int i = 0; i < 200 && Current(() => Top?.GetType() == main); i++) Thread.Sleep(50);
            Settle();
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                try { Command(line); }
                catch (Exception e) when (!(e is OutOfMemoryException)) { Console.WriteLine("error: " + e.Message); }
                Settle();
            }
            Console.Write(Screen());
            Console.Out.Flush();
            return 0;
        }

        static T Current<T>(Func<T> f) { lock (Lock) return f(); }

        /// <summary>Waits until the UI has been quiet for a moment, so that quick answers have landed.</summary>
        static void Settle()
        {
            var until = DateTime.UtcNow.AddSeconds(3);
            while (DateTime.UtcNow < until && DateTime.UtcNow - lastUi < TimeSpan.FromMilliseconds(250)) Thread.Sleep(25);
        }

        static void Command(string line)
        {
            var parts = line.Split(' ', 2);
            string verb = parts[0], rest = parts.Length > 1 ? parts[1] : "";
            switch (verb)
            {
                case "screen": Console.Write(Current(Screen)); break;
                case "tap":
                    {
                        var a = rest.Split(' ');
                        View v = Current(() => Find(a[0], a.Length > 1 ? int.Parse(a[1]) : (int?)null));
                        Ui(() => v.PerformClick());
                        break;
                    }
                case "type":
                    {
                        var a = rest.Split(' ', 2);
                        var v = Current(() => Find(a[0], null)) as TextView ?? throw new Exception(a[0] + " is not a text field");
                        Ui(() => v.Text = a.Length > 1 ? a[1] : "");
                        break;
                    }
                case "refresh":
                    {
                        var v = Current(() => Find(rest, null)) as SwipeRefreshLayout ?? throw new Exception(rest + " is not a SwipeRefreshLayout");
                        Ui(v.PullToRefresh);
                        break;
                    }
                case "scroll":
                    {
                        var v = Current(() => Find(rest, null)) as RecyclerView ?? throw new Exception(rest + " is not a RecyclerView");
                        Ui(v.ScrollToEnd);
                        break;
                    }
                case "back":
                    Ui(() =>
                    {
                        var d = Dialogs.LastOrDefault(x => x.Owner == Top);
                        if (d != null) d.Dismiss();
                        else Top?.OnBackPressed();
                    });
                    break;
                case "answer":
                    Ui(() =>
                    {
                        var d = Dialogs.LastOrDefault(x => x.Owner == Top && x.Buttons.ContainsKey(rest)) ?? throw new Exception("no dialog button " + rest);
                        d.Dismiss();
                        d.Buttons[rest]?.Invoke(d, new DialogClickEventArgs());
                    });
                    break;
                case "pick":
                    Ui(() =>
                    {
                        var picked = Chooser ?? throw new Exception("no image chooser is open");
                        var path = Path.GetFullPath(rest);
                        if (!File.Exists(path)) throw new FileNotFoundException("no such file", rest);
                        Chooser = null;
                        Media.Add(path);
                        // The Uri only carries a running count after "image:". It is resolved
                        // through Media, not through a real media provider.
                        picked(new Intent { Data = Android.Net.Uri.Parse("content://com.android.providers.media.documents/document/image:" + Media.Count) });
                    });
                    break;
                case "push":
                    {
                        var a = rest.Split(' ', 2);
                        Ui(() =>
                        {
                            foreach (var r in Receivers.Where(r => r.Value.actions.Contains(a[0])).ToList())
                                r.Key.OnReceive(r.Value.context, new Intent(a[0]).PutExtra("data", a.Length > 1 ? a[1] : ""));
                        });
                        break;
                    }
                case "wait":
                    {
                        var until = DateTime.UtcNow.AddSeconds(15);
                        while (true)
                        {
                            if (Current(Screen).Contains(rest)) break;
                            lock (toasts)
                            {
                                int i = toasts.FindIndex(toastMark, t => t.Contains(rest));
                                if (i >= 0) { toastMark = i + 1; break; }
                            }
                            if (DateTime.UtcNow > until) { Console.WriteLine("timeout: " + rest); break; }
                            Thread.Sleep(50);
                        }
                        break;
                    }
                default: throw new Exception("unknown command " + verb);
            }
        }

        /// <summary>Finds a visible view by id name, in the open dialog first; with a row, in that row of a list (or the row itself).</summary>
        static View Find(string name, int? row)
        {
            if (!Res("Id").TryGetValue(name, out int id)) throw new Exception("no id " + name);
            var top = Top ?? throw new Exception("no activity");
            foreach (var root in Roots(top))
            {
                foreach (var v in Walk(root))
                {
                    if (row == null) { if (v.Id == id) return v; }
                    else if (v is RecyclerView rv && row < rv.Rows.Count)
                    {
                        var item = rv.Rows[row.Value].ItemView;
                        if (rv.Id == id) return item;
                        var hit = Walk(item).FirstOrDefault(x => x.Id == id);
                        if (hit != null) return hit;
                    }
                }
            }
            throw new Exception("no visible view " + name + (row != null ? " in row " + row : ""));
        }

        /// <summary>The screen: top activity, its open dialogs, then each visible view that has an id.</summary>
        public static string Screen()
        {
            var sb = new StringBuilder();
            var top = Top;
            sb.AppendLine("activity: " + (top == null ? "(none)" : top.GetType().Name));
            if (Chooser != null) sb.AppendLine("chooser: pick an image");
            if (top == null) return sb.ToString();
            foreach (var d in Dialogs.Where(d => d.Owner == top))
            {
                sb.AppendLine("dialog: " + d.Name);
                foreach (var b in d.Buttons.Keys) sb.AppendLine("  button: " + b);
                if (d.Content != null) Render(d.Content, 1, sb);
            }
            if (top.Content != null) Render(top.Content, 0, sb);
            return sb.ToString();
        }

        static void Render(View v, int indent, StringBuilder sb)
        {
            if (v.Visibility != ViewStates.Visible) return;
            string name = v.Id != 0 ? ResName("Id", v.Id) : null;
            if (name != null) { sb.Append(' ', indent * 2).Append(name).Append(": ").AppendLine(v.Describe()); indent++; }
            if (v is RecyclerView rv)
            {
                for (int i = 0; i < rv.Rows.Count; i++)
                {
                    sb.Append(' ', indent * 2).Append(name).Append('[').Append(i).AppendLine("]:");
                    Render(rv.Rows[i].ItemView, indent + 1, sb);
                }
            }
            else foreach (var c in v.Kids) Render(c, indent, sb);
        }
    }
}
