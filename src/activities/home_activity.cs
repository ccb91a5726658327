/*
 * Builds the home screen: a publication fragment above a feed list, and buttons that open the
 * other screens. OnCreate connects the adapter, the scroll listener and the swipe refresh to load.
 * load downloads posts on a worker thread and applies them to the shared posts list on the UI
 * thread. The loading flag lets only one download run at a time. The list may end with a waiting
 * card (post_id -1), which load adds, reuses or removes. post_click is static so that
 * profile_activity handles taps on posts the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Widget;
using prilerel.adapters;
using prilerel.fragments;
using prilerel.myActivities;
using prilerel.repository;
using Newtonsoft.Json;

namespace prilerel.Activities
{
    /// <summary>
    /// Home: the publish box above the feed of the user's timeline and the timelines they follow,
    /// and the buttons that open the pages, the search, the messages and the profile.
    /// </summary>
    [Activity(Label = "home_activity", Theme = "@style/Theme.DesignDemo")]
    public class home_activity : AppCompatActivity
    {
        List<Post> posts;
        home_recycleAdapter adapter;
        RecyclerView feed;
        SwipeRefreshLayout refresh;
        user u;
        /// <summary>
        /// Set at the start of load and cleared in its UI-thread callback. While it is set, further
        /// calls to load return at once, so a scroll or refresh during a download is dropped, not
        /// queued.
        /// </summary>
        bool loading;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.home_layout);
            SetSupportActionBar(FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.home_toolbar));
            u = new storage().getUser();

            SupportFragmentManager.BeginTransaction().Add(Resource.Id.home_publication, new publication_fragment()).Commit();

            posts = new List<Post>();
            Point size = new Point();
            WindowManager.DefaultDisplay.GetSize(size);
            adapter = new home_recycleAdapter(posts, this, size.X);
            adapter.ItemClick += Adapter_ItemClick;
            adapter.waitItemClick += Adapter_waitItemClick;
            feed = FindViewById<RecyclerView>(Resource.Id.home_feed);
            var layoutManager = new LinearLayoutManager(this);
            feed.SetLayoutManager(layoutManager);
            feed.SetAdapter(adapter);
            var scroll = new XamarinRecyclerViewOnScrollListener(layoutManager);
            // Reaching the end of the list asks for the next page, which is appended after the
            // posts already listed.
            scroll.LoadMoreEvent += (s, e) => load(true);
            feed.AddOnScrollListener(scroll);

            refresh = FindViewById<SwipeRefreshLayout>(Resource.Id.home_refresh);
            // Pull-to-refresh downloads from offset 0 and puts on top only the posts that are not
            // listed yet.
            refresh.Refresh += (s, e) => load(false);

            FindViewById<Button>(Resource.Id.home_pages).Click += (s, e) => StartActivity(typeof(temple_activity));
            FindViewById<Button>(Resource.Id.home_search).Click += (s, e) =>
            {
                new search_fragment().Show(FragmentManager.BeginTransaction(), "search");
            };
            FindViewById<Button>(Resource.Id.home_messages).Click += Messages_Click;
            FindViewById<Button>(Resource.Id.home_profile).Click += (s, e) => StartActivity(typeof(profile_activity));

            // The first fill is a refresh into the empty list: offset 0 and no waiting card.
            load(false);
        }

        /// <summary>
        /// Opens the messages, on the conversation of the newest stored message when there is one.
        /// </summary>
        private void Messages_Click(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(chat_activity));
            // get_chats may give null, hence the ?. operator, and the highest id counts as newest.
            // With no stored chats, chat_activity starts without a contactID extra.
            var last = new storage().get_chats()?.OrderByDescending(c => c.id).FirstOrDefault();
            if (last != null)
            {
                intent.PutExtra("contactID", last.contactID);
            }
            StartActivity(intent);
        }

        /// <summary>
        /// Downloads a page of the feed off the UI thread and adds the posts not listed yet: newer
        /// ones on top for a refresh, the next page at the end for more. While more is loading,
        /// the waiting card (post_id -1) shows at the end; it keeps its message when loading fails.
        /// </summary>
        void load(bool more)
        {
            if (loading)
            {
                return;
            }
            loading = true;
            Post wait = null;
            if (more)
            {
                // A card left behind by a failed load is reused, so the list holds at most one. On
                // the card, crowned true means loading and false means the last attempt failed.
                wait = posts.FirstOrDefault(p => p.post_id == -1);
                if (wait == null)
                {
                    wait = new Post { post_id = -1, crowned = true };
                    posts.Add(wait);
                    adapter.NotifyItemInserted(posts.Count - 1);
                }
                else
                {
                    wait.crowned = true;
                    adapter.NotifyItemChanged(posts.IndexOf(wait));
                }
            }
            // Only real posts count towards the offset. Example: 10 posts plus the card give
            // offset 10. A refresh always asks from 0.
            int offset = more ? posts.Count(p => p.post_id != -1) : 0;
            Task.Run(() =>
            {
                var data = new DownloadData().downloadPost(offset, "home", u.id.ToString());
                var fresh = new List<Post>();
                if (data != null)
                {
                    foreach (var element in data)
                    {
                        // Drops the closing row that has no user_author, and any post already
                        // listed or already taken from this batch. Example: a refresh returning 10
                        // posts, 7 of them shown, yields 3 fresh ones.
                        if (element.user_author != null && posts.All(p => p.post_id != element.post_id) && fresh.All(p => p.post_id != element.post_id))
                        {
                            element.post_content = new times().htag(element.post_content);
                            fresh.Add(element);
                        }
                    }
                }
                RunOnUiThread(() =>
                {
                    // Both flags are reset before the branches, so every outcome frees the next
                    // load and stops the refresh spinner.
                    loading = false;
                    refresh.Refreshing = false;
                    if (wait != null)
                    {
                        // A failed load-more keeps the card with crowned false, so tapping it
                        // retries through Adapter_waitItemClick. The return skips the insertion.
                        if (data == null)
                        {
                            wait.crowned = false;
                            adapter.NotifyItemChanged(posts.IndexOf(wait));
                            return;
                        }
                        // On success the card is removed first, so new posts land at the true end.
                        // The next load-more adds a fresh card.
                        var at = posts.IndexOf(wait);
                        posts.RemoveAt(at);
                        adapter.NotifyItemRemoved(at);
                    }
                    else if (data == null)
                    {
                        Toast.MakeText(this, "echec du chargement", ToastLength.Long).Show();
                        return;
                    }
                    // Appends for more and inserts on top for a refresh. Example: 10 posts listed,
                    // card removed, 10 fresh go to positions 10 to 19. On a refresh, 3 fresh go to
                    // 0 to 2 and the rest shift down.
                    int start = more ? posts.Count : 0;
                    posts.InsertRange(start, fresh);
                    adapter.NotifyItemRangeInserted(start, fresh.Count);
                });
            });
        }

        private void Adapter_waitItemClick(object sender, int position)
        {
            // Retries only when the card shows a failed load. A tap while it is still loading does
            // nothing, and load's own guard would drop it anyway.
            if (!posts[position].crowned)
            {
                load(true);
            }
        }

        private void Adapter_ItemClick(object sender, home_recycleAdapter.event_click_args e)
        {
            post_click(this, posts, adapter, e);
        }

        /// <summary>
        /// A tap on a post of home_recycleAdapter: crown_btn crowns it as the page screen does
        /// (crowning while like_post runs), any other tap opens its comments.
        /// </summary>
        public static void post_click(Activity act, List<Post> posts, home_recycleAdapter adapter, home_recycleAdapter.event_click_args e)
        {
            if (e.element == "crown_btn")
            {
                // crowning is set on the UI thread before the request and cleared there
                // afterwards. like_post returns the exception message instead of throwing, so the
                // row never stays in progress.
                posts[e.position].crowning = true;
                adapter.NotifyItemChanged(e.position);
                ThreadPool.QueueUserWorkItem(state =>
                {
                    // The static method has no user field, so the id is read again from storage.
                    var response = new DownloadData().like_post(new storage().getUser().id.ToString(), posts[e.position].post_id.ToString());
                    act.RunOnUiThread(() =>
                    {
                        posts[e.position].crowning = false;
                        adapter.NotifyItemChanged(e.position);
                    });
                });
            }
            else
            {
                var intent = new Intent(act, typeof(comment_activity));
                // The whole post travels to comment_activity as JSON in the "post" extra.
                intent.PutExtra("post", JsonConvert.SerializeObject(posts[e.position]));
                act.StartActivity(intent);
            }
        }
    }
}
