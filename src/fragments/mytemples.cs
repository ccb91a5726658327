/*
 * Shows the pages the current user administers in a RecyclerView, and lets the user follow or
 * unfollow each one or open its detail screen. At creation the list is filled from local storage
 * by from_database, which keeps only entries of type "page" whose comma-separated admin ids
 * include the user's id. A pull-to-refresh replaces the contents with the server's answer from
 * mypages and writes each new page to storage. The one pagess list is shared by the adapter, the
 * click handler and both loaders, and both loaders change it on the UI thread.
 */
using System;
using System.Collections.Generic;
using Android.App;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Service.Media;
using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using Android.Util;
using Android.Views;
using Android.Widget;
using prilerel.activities;
using prilerel.repository;
using Newtonsoft.Json;
using Square.Picasso;
using SupportFragment = Android.Support.V4.App.Fragment;

namespace prilerel.fragments
{
    public class mytemples : Android.Support.V4.App.Fragment
    {
        RecyclerView recycles;
        temple_adapter adapters;

        /// <summary>
        /// Backing list handed to the adapter by reference; every load changes this instance
        /// instead of replacing it, so the adapter keeps reading the current rows.
        /// </summary>
        List<followers> pagess;
        /// <summary>
        /// Current user from storage; its id is matched against admin ids and sent with every
        /// follow and unfollow request.
        /// </summary>
        user uu;
        SwipeRefreshLayout refreshs;



        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View x = inflater.Inflate(Resource.Layout.mytemplesFragment, container, false);
            recycles = x.FindViewById<RecyclerView>(Resource.Id.recyclePages);

            //initializing followers and temples
            pagess = new List<followers>();


            // The adapter is built over the still-empty list; the loads below fill it and notify
            // the adapter.
            this.adapters = new temple_adapter(pagess, 1, Activity, 1);
            adapters.ItemClick += Adapter_ItemClick1;
            // Must be loaded before from_database runs below, because that method compares each
            // admin id with uu.id.
            uu = new storage().getUser();
            refreshs = x.FindViewById<SwipeRefreshLayout>(Resource.Id.mySwipeRefresh);
            refreshs.Refresh += Refresh_Refresh;

            refreshs.SetColorSchemeResources(new[] { Resource.Color.colorBlue });
            refreshs.Refreshing = false;

            recycles.SetLayoutManager(new LinearLayoutManager(Activity));
            recycles.SetAdapter(this.adapters);

            try
            {
                // A failure shows a toast only; the view is still returned, with whatever rows
                // were loaded.
                from_database();
            }
            catch (Exception e)
            {
                Toast.MakeText(Activity, e.Message, ToastLength.Long).Show();
            }

            return x;
        }

        private void Refresh_Refresh(object sender, EventArgs e)
        {
            // Starts the server load on a background task; the spinner stays on until get_pages
            // turns it off.
            get_pages();
        }

        /// <summary>
        /// Appends matching stored pages without removing rows already present. Example: admin_id
        /// "4,12,7" with uu.id 12 matches on the second value, and the break stops the scan so the
        /// entry is added once.
        /// </summary>
        public void from_database()
        {
            try
            {
                var pags = new storage().get_temples2();
               var a = false;
                // Position of the first appended row, used as the start of the inserted range.
                int start = pagess.Count;
                foreach (var i in pags)
                {
                        if (i.type == "page")
                        {
                            // Ids are compared as exact strings, so a value with spaces such as "
                            // 12" does not match.
                            foreach (var nn in i.admin_id.Split(','))
                            {
                                if (uu.id.ToString() == nn)
                                {
                                    pagess.Add(i.toFollower());
                                    a = true;
                                    break;
                                }
                            }
                        }
                   
                }

                if (a)
                {
                    // Every page added is reported as inserted.
                    this.adapters.NotifyItemRangeInserted(start, this.adapters.ItemCount - start);
                }
            }
            catch (Exception e)
            {
                Toast.MakeText(Activity, e.Message, ToastLength.Long).Show();
            }
        }


        /// <summary>
        /// A tap on the follow button toggles the page's follow state through a request on a pool
        /// thread; any other tap opens the detail activity.
        /// </summary>
        private void Adapter_ItemClick1(object sender, global::prilerel.temple_adapter.event_click_args e)
        {
            try
            {

                if (e.element == "follow_btn")
                {


                    // e.position indexes pagess directly, so it must name a current row when the
                    // tap arrives.
                    var page = pagess[e.position];
                    if (page.followed)
                    {

                        ThreadPool.QueueUserWorkItem(v =>
                        {

                            // The page is taken at the tap, so a refresh meanwhile does not change
                            // which page is unfollowed; its row is looked up again for the answer.
                            var res = new DownloadData().unfollow(uu.id.ToString(), page.id.ToString());

                            Activity.RunOnUiThread(() =>
                            {
                                // Only the reply "deleted" clears the flag; any reply, including
                                // an error text, is shown as a toast.
                                if (res == "deleted")
                                {
                                    page.followed = false;
                                    // The row is found again from the page object, since its index
                                    // may have changed while the request ran.
                                    adapters.NotifyItemChanged(pagess.IndexOf(page));
                                }
                                Toast.MakeText(Activity, res, ToastLength.Long).Show();
                            });

                        });

                    }
                    else
                    {

                        ThreadPool.QueueUserWorkItem(v =>
                        {
                            var res = new DownloadData().follow(uu.id.ToString(), page.id.ToString());
                            Activity.RunOnUiThread(() =>
                            {
                                // Only the reply "inserted" marks the page as followed; unlike
                                // unfollow, no toast is shown.
                                if (res == "inserted")
                                {
                                    page.followed = true;
                                    adapters.NotifyItemChanged(pagess.IndexOf(page));
                                }
                            });

                        });


                    }

                }
                else
                {
                    var intent = new Intent(Activity, typeof(temple_activity_detail));
                    // The whole page is passed as JSON under the "page" extra for the detail
                    // activity to read.
                    intent.PutExtra("page", Newtonsoft.Json.JsonConvert.SerializeObject(pagess[e.position]));
                    StartActivity(intent);
                }
            }
            catch (Exception h)
            {
                Toast.MakeText(Activity, h.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Fetches the user's pages on a background task, filters them into a new list, stores each
        /// kept page locally, then swaps the contents of pagess on the UI thread.
        /// </summary>
        private void get_pages()
        {

            Task.Factory.StartNew(() =>
            {
                try
                {
                    var n = new DownloadData().mypages();
                    if (n != null)
                    {
                        var fresh = new List<followers>();
                        foreach (var i in n)
                        {
                            // Skips entries with the id 999999 and entries with a null or empty
                            // name.
                            if (i.id != 999999 && i.name != null && i.name.Length > 0)
                            {
                                
                                // Keeps the first entry for each id; later duplicates are neither
                                // shown nor stored. Example: ids 5, 8, 5 give rows 5 and 8.
                                var ss = fresh.Where(e => e.id == i.id).FirstOrDefault();
                                if (ss == null)
                                {


                                   
                                    fresh.Add(i);
                                    // Storage is written from the background task, page by page,
                                    // before the UI update.
                                    new storage().insert_temple(i.toMyFollower());
                                }
                            }
                        }


                        // The list is refilled in place on the UI thread, because the adapter holds
                        // this same instance since OnCreateView and reads it there.
                        Activity.RunOnUiThread(() =>
                        {
                            pagess.Clear();
                            pagess.AddRange(fresh);
                            this.adapters.NotifyDataSetChanged();
                            // The spinner is cleared on the success, null and error paths.
                            refreshs.Refreshing = false;
                        });
                    }
                    else
                    {
                        // A null reply leaves the list unchanged and only stops the spinner.
                        Activity.RunOnUiThread(() => refreshs.Refreshing = false);
                    }
                }
                catch (Exception e)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        Toast.MakeText(Activity, e.Message, ToastLength.Long).Show();
                        refreshs.Refreshing = false;
                    });
                }
            });
        }
    }
}
