// Stand-in for the Android support libraries (v4, v7 AppCompat/RecyclerView/Toolbar, Design) and
// Refractored.Controls.CircleImageView.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.Support.V4.App
{
    public class FragmentActivity : Activity
    {
        /// <summary>
        /// Each access returns a new manager, whereas Android returns one manager for each
        /// activity.
        /// </summary>
        public FragmentManager SupportFragmentManager => new FragmentManager(this);
    }

    public class Fragment : FragmentCore
    {
        public FragmentActivity Activity => (FragmentActivity)Host;
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
        /// <summary>
        /// The result code is always Ok, whatever the started activity set.
        /// </summary>
        internal override void Deliver(int requestCode, Intent data) => OnActivityResult(requestCode, (int)Result.Ok, data);
    }

    public class FragmentManager
    {
        readonly Android.App.Activity activity;
        internal FragmentManager(Android.App.Activity activity) { this.activity = activity; }
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(activity);
    }

    public class FragmentTransaction
    {
        readonly Android.App.Activity activity;
        readonly List<Action> ops = new List<Action>();
        internal FragmentTransaction(Android.App.Activity activity) { this.activity = activity; }
        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Op(containerViewId, fragment, false);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Op(containerViewId, fragment, true);
        FragmentTransaction Op(int id, Fragment fragment, bool replace)
        {
            ops.Add(() =>
            {
                var container = activity.FindViewById<ViewGroup>(id) ?? throw new ArgumentException("No view found for id " + id);
                if (replace) container.RemoveAllViews();
                fragment.Host = activity;
                fragment.Attach(container);
            });
            return this;
        }
        /// <summary>
        /// The operations run at once on the UI lock and 0 is returned. Android schedules a commit
        /// to run later and returns a negative number unless the transaction was added to the back
        /// stack.
        /// </summary>
        public int Commit() { Device.Ui(() => ops.ForEach(op => op())); return 0; }
    }
}

namespace Android.Support.V4.Content { public static class ContextCompat { } }

namespace Android.Support.V4.View
{
    public class ViewPager : ViewGroup { public ViewPager(Context c) : base(c) { } }
}

namespace Android.Support.V4.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context c) : base(c) { }
        public event EventHandler Refresh;
        public bool Refreshing { get; set; }
        public void SetColorSchemeResources(params int[] colorResIds) { }
        internal void PullToRefresh() { Refreshing = true; Refresh?.Invoke(this, EventArgs.Empty); }
        internal override string Describe() => base.Describe() + (Refreshing ? " refreshing" : "");
    }
}

namespace Android.Support.V7.App
{
    public class ActionBar
    {
        public void SetDisplayHomeAsUpEnabled(bool value) { }
        public void SetDisplayShowTitleEnabled(bool value) { }
        public void SetHomeButtonEnabled(bool value) { }
    }

    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) => SupportActionBar = new ActionBar();
    }

    public class AlertDialog
    {
        public class Builder
        {
            readonly Dialog dialog;
            public Builder(Context context) { dialog = new Dialog((Android.App.Activity)context, "alert"); }
            public Builder SetTitle(string title) { dialog.Name = "alert " + title; return this; }
            /// <summary>
            /// Positive and negative buttons share one map keyed by their text, so two buttons with
            /// the same text keep only the last handler. Android keeps them apart.
            /// </summary>
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.Buttons[text] = handler; return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.Buttons[text] = handler; return this; }
            public AlertDialog Show() { dialog.Open(); return new AlertDialog(); }
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public class NavigationClickEventArgs : EventArgs { }
        public Toolbar(Context c) : base(c) { }
        public string Title { get; set; }
        public event EventHandler<NavigationClickEventArgs> NavigationClick;
        internal override void PerformClick()
        {
            if (NavigationClick != null) NavigationClick(this, new NavigationClickEventArgs());
            else base.PerformClick();
        }
        internal override string Describe() => base.Describe() + (Title == null ? "" : " \"" + Title + "\"");
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
        public bool StackFromEnd { get; set; }
        /// <summary>
        /// This always returns 0, even for an empty list, where Android gives -1.
        /// </summary>
        public int FindFirstVisibleItemPosition() => 0;
    }

    /// <summary>
    /// A list: one holder a row, all rows shown. Rows are made at the first layout; after it,
    /// each notification creates, rebinds or drops just its positions, then the rows are brought
    /// to the adapter's count.
    /// </summary>
    public class RecyclerView : ViewGroup
    {
        public abstract class LayoutManager { }

        public abstract class OnScrollListener
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
        }

        public abstract class ViewHolder
        {
            internal RecyclerView Owner;
            internal int ViewType;
            protected ViewHolder(View itemView) { ItemView = itemView; }
            public View ItemView { get; }
            public int Position => Owner?.Rows.IndexOf(this) ?? -1;
            /// <summary>
            /// This is always the row's current index; Android gives -1 while updates are still
            /// pending.
            /// </summary>
            public int AdapterPosition => Position;
            public int LayoutPosition => Position;
        }

        public abstract class Adapter
        {
            internal RecyclerView Owner;
            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) => 0;
            public virtual long GetItemId(int position) => -1;
            public void NotifyDataSetChanged() => Owner?.Notify(r => r.Rebuild());
            public void NotifyItemInserted(int position) => NotifyItemRangeInserted(position, 1);
            public void NotifyItemRangeInserted(int start, int count) => Owner?.Notify(r => { for (int i = start; i < start + count; i++) r.CreateAt(i); });
            public void NotifyItemChanged(int position) => Owner?.Notify(r =>
            {
                if (position < 0 || position >= r.Rows.Count || position >= ItemCount) return;
                if (GetItemViewType(position) != r.Rows[position].ViewType) { r.Rows.RemoveAt(position); r.CreateAt(position); }
                else OnBindViewHolder(r.Rows[position], position);
            });
            public void NotifyItemRemoved(int position) => Owner?.Notify(r => { if (position >= 0 && position < r.Rows.Count) r.Rows.RemoveAt(position); });
        }

        Adapter adapter;
        bool laidOut;
        readonly List<OnScrollListener> scrollListeners = new List<OnScrollListener>();
        internal readonly List<ViewHolder> Rows = new List<ViewHolder>();

        public RecyclerView(Context c) : base(c) { }
        internal override IEnumerable<View> Kids => Rows.Select(h => h.ItemView);
        public void SetAdapter(Adapter a)
        {
            if (adapter != null) adapter.Owner = null;
            adapter = a;
            if (a != null) a.Owner = this;
            Rows.Clear();
            if (laidOut) Rebuild();
        }
        public void SwapAdapter(Adapter a, bool removeAndRecycleExistingViews) => SetAdapter(a);
        public Adapter GetAdapter() => adapter;
        public void SetLayoutManager(LayoutManager layout) { }
        public void AddOnScrollListener(OnScrollListener listener) => scrollListeners.Add(listener);
        /// <summary>
        /// Neither scroll method moves anything or calls the scroll listeners.
        /// </summary>
        public void SmoothScrollToPosition(int position) { }
        public void ScrollToPosition(int position) { }
        internal void ScrollToEnd() { foreach (var l in scrollListeners.ToList()) l.OnScrolled(this, 0, 100); }

        internal void LayOut() { if (!laidOut) { laidOut = true; Rebuild(); } }
        void Rebuild() { Rows.Clear(); Normalize(); }
        void Notify(Action<RecyclerView> change) => Device.Ui(() => { if (!laidOut) return; change(this); Normalize(); });
        void Normalize()
        {
            if (adapter == null) return;
            while (Rows.Count > adapter.ItemCount) Rows.RemoveAt(Rows.Count - 1);
            while (Rows.Count < adapter.ItemCount) CreateAt(Rows.Count);
        }
        void CreateAt(int position)
        {
            if (position < 0 || position > Rows.Count || position >= adapter.ItemCount) return;
            int type = adapter.GetItemViewType(position);
            var holder = adapter.OnCreateViewHolder(this, type);
            holder.Owner = this;
            holder.ViewType = type;
            holder.ItemView.Parent = this;
            Rows.Insert(position, holder);
            adapter.OnBindViewHolder(holder, position);
        }
    }
}

namespace Android.Support.V7.Widget.Helper { public class ItemTouchHelper { } }

namespace Android.Support.Design.Widget
{
    public class FloatingActionButton : ImageButton { public FloatingActionButton(Context c) : base(c) { } }
}

namespace Refractored.Controls
{
    public class CircleImageView : ImageView { public CircleImageView(Context c) : base(c) { } }
}
