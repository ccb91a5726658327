/*
 * Shows the stored user's name and a single download of the posts on their own timeline (type
 * "mypost", offset 0). The request runs on a worker thread, which drops rows without user_author
 * and applies htag to each post's content. The list and the adapter are changed only on the UI
 * thread. There is no paging or refresh, and a failed download shows a toast and leaves the list
 * empty.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Widget;
using prilerel.adapters;
using prilerel.repository;

namespace prilerel.Activities
{
    /// <summary>
    /// The signed-in user's name and the posts on their timeline; taps go to home_activity.post_click.
    /// </summary>
    [Activity(Label = "profile_activity", Theme = "@style/Theme.DesignDemo")]
    public class profile_activity : AppCompatActivity
    {
        List<Post> posts;
        home_recycleAdapter adapter;
        user u;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.profile_layout);
            u = new storage().getUser();
            FindViewById<TextView>(Resource.Id.profile_name).Text = u.name;

            posts = new List<Post>();
            Point size = new Point();
            WindowManager.DefaultDisplay.GetSize(size);
            adapter = new home_recycleAdapter(posts, this, size.X);
            // Taps reuse home's handling, so crowning and opening comments behave the same on both
            // screens.
            adapter.ItemClick += (s, e) => home_activity.post_click(this, posts, adapter, e);
            var list = FindViewById<RecyclerView>(Resource.Id.profile_posts);
            list.SetLayoutManager(new LinearLayoutManager(this));
            list.SetAdapter(adapter);

            Task.Run(() =>
            {
                var data = new DownloadData().downloadPost(0, "mypost", u.id.ToString());
                var mine = new List<Post>();
                if (data != null)
                {
                    foreach (var element in data)
                    {
                        if (element.user_author != null)
                        {
                            element.post_content = new times().htag(element.post_content);
                            mine.Add(element);
                        }
                    }
                }
                RunOnUiThread(() =>
                {
                    if (data == null)
                    {
                        Toast.MakeText(this, "echec du chargement", ToastLength.Long).Show();
                        return;
                    }
                    posts.AddRange(mine);
                    // Inserted from position 0 because the list was empty until this single load.
                    adapter.NotifyItemRangeInserted(0, mine.Count);
                });
            });
        }
    }
}
