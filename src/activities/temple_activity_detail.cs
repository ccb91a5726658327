/*
 * Shows one page, given as a JSON followers object in the "page" extra, with its posts in a
 * RecyclerView, a crown button that follows or unfollows the page, and a publish button for the
 * page's admins. Startup, pull-to-refresh and closing the publish dialog each run fromintennet on
 * a background task. fromintennet appends the new posts to the shared posts list on the UI thread
 * and tells the adapter. Network calls run off the UI thread and report back through
 * RunOnUiThread, where f, the posts list and the views are updated.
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
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using prilerel.adapters;
using prilerel.fragments;
using prilerel.myActivities;
using prilerel.repository;
using Newtonsoft.Json;
using Square.Picasso;

namespace prilerel.activities
{
    [Activity(Label = "temple_activity", MainLauncher = false, Theme = "@style/Theme.DesignDemo", Icon = "@drawable/ic_launcher")]
    public class temple_activity_detail : AppCompatActivity
    {

        RecyclerView temple_posts_recycle;
        List<Post> posts;
        home_recycleAdapter adapter;
        ImageView image_temple;
        TextView niveau_intimite, temple_name, follwoer_number;
        followers f;
        FloatingActionButton fab;
        TextView fab_crown;
        SwipeRefreshLayout refresh;
        RelativeLayout intimite;
        ProgressBar progress2;


        /// <summary>
        /// base.OnBackPressed finishes this screen. ClearTop with SingleTop then brings an existing
        /// temple_activity back to the front and clears the screens above it, instead of stacking a
        /// new copy.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();
            Intent intent = new Intent(this, typeof(temple_activity));
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.AddFlags(ActivityFlags.SingleTop);
            StartActivity(intent);
        }

        /// <summary>
        /// Any exception during setup is caught and shown as a long toast. The inner block reports
        /// its own failures the same way, so the crown label code below still runs.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                SetContentView(Resource.Layout.temple_detail_layout);

                var t = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar1);
                SetSupportActionBar(t);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowTitleEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);

                follwoer_number = FindViewById<TextView>(Resource.Id.temple_follower_number);

                progress2 = FindViewById<ProgressBar>(Resource.Id.progress2);
                // The progress bar is shown only while a crown request is running.
                progress2.Visibility = ViewStates.Gone;

                refresh = FindViewById<SwipeRefreshLayout>(Resource.Id.temple_refresh);
                refresh.Refresh += Refresh_Refresh;

                image_temple = FindViewById<ImageView>(Resource.Id.temple_image);

                niveau_intimite = FindViewById<TextView>(Resource.Id.temple_intimacy_level);
                temple_name = FindViewById<TextView>(Resource.Id.temple_name);
                fab_crown = FindViewById<TextView>(Resource.Id.fab_crown);

                t.NavigationClick += Toolbar_NavigationClick;

                var img_crown = FindViewById<ImageButton>(Resource.Id.img_crown);


                try
                {
                    // The image is loaded only when its URL is longer than 10 characters, so null
                    // or short values keep the layout's default. A failed load shows empty_img.
                    f = JsonConvert.DeserializeObject<followers>(this.Intent.GetStringExtra("page"));
                    if (f.image != null && f.image.Length > 10)
                    {
                        Picasso.With(this).Load(f.image).Error(Resource.Drawable.empty_img).Into(image_temple);
                    }

                    t.Title = f.name;
                    // The about text is HTML and is rendered as styled spans, not as raw markup.
                    temple_name.SetText(Html.FromHtml(f.about), TextView.BufferType.Spannable);

                    temple_posts_recycle = FindViewById<RecyclerView>(Resource.Id.temple_list_posts);
                    this.posts = new List<Post>();

                    // The display width in pixels (size.X) is handed to the adapter.
                    Point size = new Point();
                    this.WindowManager.DefaultDisplay.GetSize(size);
                    adapter = new home_recycleAdapter(this.posts, this, size.X);
                    temple_posts_recycle.SetAdapter(adapter);
                    temple_posts_recycle.SetLayoutManager(new LinearLayoutManager(this));
                    adapter.ItemClick += Adapter_ItemClick;

                    // Posts are downloaded off the UI thread; fromintennet adds them to the list and
                    // announces them back on it, because views may only be touched from the UI thread.
                    Task.Factory.StartNew(() =>
                    {
                        fromintennet();
                    });

                    temple_posts_recycle.NestedScrollingEnabled = false;

                    fab = FindViewById<FloatingActionButton>(Resource.Id.fab);
                    var me = new storage().getUser();
                    fab.Visibility = ViewStates.Gone;
                    // admin_id is a comma-separated list of user ids compared as exact strings.
                    // For example, "3,17" with the current user 17 shows the button. The click
                    // handler is attached at most once, because the loop breaks on the first
                    // match.
                    foreach (var ii in f.admin_id.Split(','))
                    {
                        if (me.id.ToString() == ii)
                        {
                            fab.Visibility = ViewStates.Visible;
                            fab.Click += Fab_Click;
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Toast.MakeText(this, e.Message, ToastLength.Long).Show();
                }

                fab_crown.Click += delegate
                {
                    // The flag is flipped before the request, so it records the state the user
                    // asked for and decides whether to follow or unfollow. It is rolled back
                    // when the server refuses.
                    f.crowned = !f.crowned;
                    progress2.Visibility = ViewStates.Visible;
                    img_crown.Visibility = ViewStates.Invisible;

                    // Follow path: f.crowned is now true because the user asked to crown the page.
                    if (f.crowned)
                    {
                        //crowning
                        Task.Factory.StartNew(() =>
                        {
                            var res = new DownloadData().follow(new storage().getUser().id.ToString(), f.id.ToString());
                            RunOnUiThread(() =>
                            {
                                // The state is reset to not crowned before the answer is checked.
                                // Any response other than "inserted" therefore leaves the page
                                // uncrowned, which undoes the flip.
                                img_crown.SetImageResource(Resource.Drawable.decrowned);
                                f.crowned = false;
                                //check the follow
                                if (res == "inserted")
                                {
                                    img_crown.SetImageResource(Resource.Drawable.crown);
                                    f.crowned = true;
                                    // The follower count is raised locally and saved with
                                    // update_temples, and then both labels show the new count.
                                    f.follows++;

                                    new storage().update_temples(f);
                                    follwoer_number.Text = f.follows.ToString();

                                    if (f.crowned)
                                    {
                                        fab_crown.Text = "Decouronner (" + f.follows + ")";
                                    }
                                    else
                                    {
                                        fab_crown.Text = "Couronner (" + f.follows + ")";
                                    }
                                }

                                progress2.Visibility = ViewStates.Gone;
                                img_crown.Visibility = ViewStates.Visible;

                                // The raw server response is shown as a toast, whether or not it
                                // succeeded.
                                Toast.MakeText(this, res, ToastLength.Long).Show();

                            });
                        });


                    }
                    else
                    {
                        //decrowning
                        progress2.Visibility = ViewStates.Visible;
                        // Unfollow path: f.crowned is now false.
                        img_crown.Visibility = ViewStates.Invisible;

                        Task.Factory.StartNew(() =>
                        {
                            var result = new DownloadData().unfollow(new storage().getUser().id.ToString(), f.id.ToString());

                            RunOnUiThread(() =>
                            {
                                // The state is preset to crowned, so only a response containing
                                // "del", in any case (e.g. "Deleted"), completes the unfollow.
                                // Anything else restores the crown.
                                img_crown.SetImageResource(Resource.Drawable.crown);
                                f.crowned = true;
                                //check the follow
                                if (result.ToLower().Contains("del"))
                                {
                                    img_crown.SetImageResource(Resource.Drawable.decrowned);
                                    // The count drops by one and f is saved, then saved again once
                                    // crowned is false, so storage ends with the new count and the
                                    // uncrowned state.
                                    f.follows = f.follows - 1;

                                    new storage().update_temples(f);

                                    f.crowned = false;
                                    new storage().update_temples(f);
                                    follwoer_number.Text = f.follows.ToString();



                                    if (f.crowned)
                                    {
                                        fab_crown.Text = "Decouronner (" + f.follows + ")";
                                    }
                                    else
                                    {
                                        fab_crown.Text = "Couronner (" + f.follows + ")";
                                    }
                                }
                                Toast.MakeText(this, result, ToastLength.Long).Show();
                                progress2.Visibility = ViewStates.Gone;
                                img_crown.Visibility = ViewStates.Visible;
                            });
                        });
                    }
                };

                // The initial label comes from the stored state. For example, follows 5 with
                // crowned false gives "Couronner (5)" and the decrowned icon.
                if (f.crowned)
                {
                    fab_crown.Text = "Decouronner (" + f.follows + ")";
                    img_crown.SetImageResource(Resource.Drawable.crown);
                }
                else
                {
                    fab_crown.Text = "Couronner (" + f.follows + ")";
                    img_crown.SetImageResource(Resource.Drawable.decrowned);
                }
            }
            catch (Exception e)
            {
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }



        }

        /// <summary>
        /// The toolbar's up button only finishes this screen. Unlike OnBackPressed, it does not
        /// restart temple_activity.
        /// </summary>
        private void Toolbar_NavigationClick(object sender, Android.Support.V7.Widget.Toolbar.NavigationClickEventArgs e)
        {
            Finish();
        }

        private void Refresh_Refresh(object sender, EventArgs e)
        {
            // RunOnUiThread calls from one background thread run in order. The rows queued by
            // fromintennet are therefore inserted before the spinner stops.
            Task.Factory.StartNew(() =>
            {
                fromintennet();
                RunOnUiThread(() =>
                {
                    refresh.Refreshing = false;
                });

            });
        }

        /// <summary>
        /// Each click creates a new publish dialog for this page's id and subscribes to its close
        /// event, which reloads the posts.
        /// </summary>
        private void Fab_Click(object sender, EventArgs e)
        {
            publication_fragment_dialog p = new publication_fragment_dialog(f.id.ToString());
            FragmentTransaction ft = FragmentManager.BeginTransaction();
            p.DialogClosed += P_DialogClosed;

            p.Show(ft, "publish");
        }

        /// <summary>
        /// The string passed on close is not used. The reload appends only posts not already in the
        /// list.
        /// </summary>
        private void P_DialogClosed(object sender, string e)
        {
            Task.Factory.StartNew(() =>
            {
                fromintennet();
            });
        }

        /// <summary>
        /// The tapped element name picks the action: "crown_btn" crowns the post, "contact_desc"
        /// offers deletion, and any other element opens the comments.
        /// </summary>
        private void Adapter_ItemClick(object sender, home_recycleAdapter.event_click_args e)
        {
            if (e.element == "crown_btn")
            {
                var post = this.posts[e.position];
                // The crowning flag makes the row redraw in its pending state while the request
                // runs. It is cleared when the call returns, whatever the response.
                post.crowning = true;
                adapter.NotifyItemChanged(e.position);

                ThreadPool.QueueUserWorkItem(new WaitCallback(state =>
                {
                    var me = new storage().getUser();
                    // The post is taken at the tap, so rows removed meanwhile do not change which
                    // post is crowned; its row is looked up again when the answer comes.
                    var response = new DownloadData().like_post(me.id.ToString(), post.post_id.ToString());
                    RunOnUiThread(() =>
                    {
                        post.crowning = false;
                        adapter.NotifyItemChanged(this.posts.IndexOf(post));
                    });
                }));
            }
            else if (e.element == "contact_desc")
            {
                var alertdialog = new Android.Support.V7.App.AlertDialog.Builder(this);
                var post = this.posts[e.position];
                // Only the post's author, meaning a timeline_id equal to the current user's id,
                // gets the delete dialog. For anyone else the tap does nothing.
                if (new storage().getUser().id.ToString() == post.timeline_id)
                {
                    alertdialog.SetTitle("Supprimer ce post");
                    alertdialog.SetPositiveButton("Supprimer", (sendere, er) =>
                    {
                        ThreadPool.QueueUserWorkItem(new WaitCallback(state =>
                        {
                            var response = new DownloadData().delete_post(post.post_id.ToString());
                            RunOnUiThread(() =>
                            {
                                // Only the exact response "200" counts as deleted. Any other text
                                // is shown as a toast and the row stays.
                                if (response == "200")
                                {
                                    Toast.MakeText(this, "le post a été supprimer", ToastLength.Long).Show();
                                    // The row is looked up when the answer comes, as rows above it
                                    // may have been removed meanwhile.
                                    var pos = this.posts.IndexOf(post);
                                    this.posts.RemoveAt(pos);
                                    adapter.NotifyItemRemoved(pos);
                                }
                                else
                                {
                                    Toast.MakeText(this, response, ToastLength.Long).Show();
                                }
                            });
                        }));
                    });
                    alertdialog.SetNegativeButton("Annuler", (send, er) => { });
                    alertdialog.Show();
                }
            }
            else
            {
                //launch the comment activity
                string s = JsonConvert.SerializeObject(this.posts[e.position]);
                Intent intent = new Intent(this, typeof(comment_activity));
                intent.PutExtra("post", s);
                this.StartActivity(intent);
            }
        }

        /// <summary>
        /// Downloads the page's posts from offset 0 and appends the ones not seen yet, on the UI
        /// thread, announcing the appended rows. Returns true only when at least one post was new.
        /// A null result adds nothing, and posts without user_author are skipped.
        /// </summary>
        public bool fromintennet()
        {
            //fromInternet
            bool state = false;
            var data = new DownloadData().downloadPost(0, "mypost", f.id.ToString());
            var fresh = new List<Post>();
            if (data != null)
                foreach (var element in data)
                {
                    if (posts.Where(po => po.post_id == element.post_id).FirstOrDefault() == null)
                    {
                        if (element.user_author != null)
                        {
                            // Post content goes through times().htag before it is stored for
                            // display.
                            element.post_content = new times().htag(element.post_content);
                            fresh.Add(element);
                            state = true;
                        }
                    }
                }
            RunOnUiThread(() =>
            {
                // start is the row count before appending, so the announced range covers just the
                // new rows. For example, with 10 rows and 3 fresh posts of which 1 was added
                // meanwhile, 2 are appended and rows 10–11 are announced.
                int start = posts.Count;
                posts.AddRange(fresh.Where(p => posts.All(po => po.post_id != p.post_id)).ToList());
                adapter.NotifyItemRangeInserted(start, posts.Count - start);
            });
            // The result comes from the background check, so it can be true even when the UI step
            // appends nothing.
            return state;
        }
    }
}
