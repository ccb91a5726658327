/*
 * A dialog that lists contacts of type followers and filters them as the user types. On creation
 * it fills the list from local storage, and a swipe-to-refresh fetches followers from the server
 * and appends any not yet shown. Each text change cancels the previous search token and starts a
 * new search. When type is "message", picking a contact raises DialogClosed with "name,id", stores
 * the contact and dismisses. Otherwise it opens temple_activity_detail with the item as JSON under
 * "page". The fields u, follower and mylist are written by background tasks and read by UI-thread
 * callbacks.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Support.V4.Widget;
using Android.Widget;
using System;
using System.Collections.Generic;
using Android.Views;
using System.Linq;
using Android.Text;
using Android.Util;
using System.Threading;
using prilerel.repository;
using System.Threading.Tasks;
using Newtonsoft.Json;
using prilerel.activities;

namespace prilerel.fragments
{
    public class search_fragment : DialogFragment
    {
        RecyclerView recycle;
        /// <summary>
        /// The stored user. connectUser, fromInternet and fromdatabase all set it, and the follow
        /// action reads u.id from it.
        /// </summary>
        user u;
        SwipeRefreshLayout refresh;
        EditText search_content;
        public follower_adapter main_adapter { get; set; }
        List<followers> mylist;
        /// <summary>
        /// cs and ts belong to the latest search. Every text change cancels the old source and
        /// replaces both fields.
        /// </summary>
        CancellationTokenSource cs;
        CancellationToken ts;
        public string type;
        /// <summary>
        /// The most recent search text. A search result is applied only if its own text still
        /// equals this value, so a late reply for an older query is dropped. Example: type "ab"
        /// then "abc"; if the "ab" reply arrives last, it is ignored.
        /// </summary>
        string current_text;
        List<followers> follower { get; set; }

        public search_fragment(string type)
        {
            this.type = type;
        }

        /// <summary>
        /// With this constructor type stays null. Every type == "message" test is then false, so
        /// the dialog behaves as in non-message mode.
        /// </summary>
        public search_fragment()
        {
        }

        /// <summary>
        /// Reads the stored user on a worker thread and shows its name in a toast on the UI thread.
        /// </summary>
        void connectUser()
        {
            Task.Run(() =>
            {
                u = new storage().getUser();
                if (u != null)
                    Activity.RunOnUiThread(() => { Toast.MakeText(Activity, u.name, ToastLength.Long).Show(); });
            });
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// The follower list is created before main_adapter wraps it. cs is created before the view
        /// is returned. fromdatabase runs last, so the list and adapter it fills already exist.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View a = inflater.Inflate(Resource.Layout.search_fragment, container, false);
            connectUser();
            recycle = a.FindViewById<RecyclerView>(Resource.Id.search_recycle);
            follower = new List<followers>();
             refresh = a.FindViewById<SwipeRefreshLayout>(Resource.Id.search_swip);
            refresh.Refresh += Refresh_Refresh;
            refresh.SetColorSchemeResources(Resource.Color.colorPrimaryDark);
            refresh.Refreshing = true;
            search_content = a.FindViewById<EditText>(Resource.Id.search_text);
            search_content.TextChanged += Search_content_TextChanged;
            // Android requires window features to be requested before the dialog's content is set,
            // which is why this runs here in OnCreateView.
            this.Dialog.Window.RequestFeature(WindowFeatures.NoTitle); 
            main_adapter = new follower_adapter(follower, 1, Activity, 3);
            search_content.Hint = "Rechercher un contact";
            main_adapter.ItemClick += Main_adapter_ItemClick;
            recycle.SetLayoutManager(new LinearLayoutManager(Activity));
            search_content.Visibility = ViewStates.Visible;
            recycle.SetAdapter(main_adapter);
            cs = new CancellationTokenSource();
            ts = cs.Token;
            fromdatabase();
            return a;
        }

        /// <summary>
        /// In non-message mode it searches the server on a worker thread and falls back to a local
        /// filter if the server gives nothing. In "message" mode it filters local followers
        /// synchronously on the UI thread.
        /// </summary>
        private void Search_content_TextChanged(object sender, TextChangedEventArgs e)
        {
            cs.Cancel();
            cs = new CancellationTokenSource();
            ts = cs.Token;
            Log.Debug("text changed", e.Text.ToString());
            string text = search_content.Text;
            current_text = text;
             

            if (type != "message")
            {
                Task.Factory.StartNew(() =>
                {
                    Log.Debug("task numero : ", Task.CurrentId.Value.ToString());
                // The token is checked once, when the task starts. A search already past this
                // point is not stopped, and the current_text check below discards its result
                // instead.
                if (ts.IsCancellationRequested)
                {
                    Log.Debug("cancelation token  " + Task.CurrentId.Value.ToString(), "task canceld");
                    return;
                }
                follower = new List<followers>();
                    // Network call on the worker thread. A null result sends the UI callback to
                    // the local fallback branch.
                    List<followers> ff = new DownloadData().search_follower(text);
                    Activity.RunOnUiThread(() =>
                    {
                        if (current_text == text)
                        {
                            if (ff != null)
                            {
                            // The last entry of the server result is removed before display. This
                            // expects at least one entry, because for an empty list Count - 1 is
                            // -1 and RemoveAt throws ArgumentOutOfRangeException.
                            ff.RemoveAt(ff.Count - 1);
                            follower_adapter mal = new follower_adapter(ff, 1, Activity, 3);
                                if (type == "message")
                                {
                                    mal.ItemClick += Mai_adapter_ItemClick;
                                }
                                else
                                {
                                    mal.ItemClick += (object sendere, event_click_args ee) =>
                                    {
                                        // A tap on "follow_btn" sends a follow request. A tap on
                                        // any other element opens the detail screen for that
                                        // entry.
                                        if (ee.element != "follow_btn")
                                        {
                                            Intent intent = new Intent(Activity, typeof(temple_activity_detail));
                                            intent.PutExtra("page", JsonConvert.SerializeObject(ff[ee.position]));
                                            StartActivity(intent);

                                        }
                                        else
                                        {
                                            Task.Factory.StartNew(() =>
                                            {
                                                // Runs on a worker thread and uses u.id, so u must
                                                // already have been loaded.
                                                string res = new DownloadData().follow(u.id.ToString(), ff[ee.position].id.ToString());
                                                Activity.RunOnUiThread(() =>
                                                {
                                                    ff[ee.position].following = false;
                                                    // The entry is saved locally only when the server
                                                    // answers "inserted". Any other reply is still shown
                                                    // in the toast.
                                                    if (res == "inserted")
                                                    {
                                                        new storage().insert_temple(ff[ee.position]);
                                                    }
                                                    Toast.MakeText(Activity, res, ToastLength.Long).Show();
                                                   
                                                });

                                            });
                                        }

                                    };
                                }
                                // follower now points at the search results. From here on,
                                // Main_adapter_ItemClick indexes this list.
                                this.follower = ff;
                                // Passing true makes RecyclerView remove and recycle the views of
                                // the old adapter instead of reusing them.
                                recycle.SwapAdapter(mal, true);
                            }
                            else
                            {
                                ff = new storage().getFollowers();
                                if (ff != null)
                                {
                                    // Case-insensitive substring match on name. Example: "jo"
                                    // matches "Joseph" and "MARJOLAINE".
                                    var rr = ff.Where(sf => sf.name.ToLower().Contains(text.ToLower())).ToList();
                                    follower_adapter mal = new follower_adapter(rr, 1, Activity, 3);
                                    if (type == "message")
                                    {
                                        mal.ItemClick += Mai_adapter_ItemClick;
                                    }
                                    else
                                    {
                                        mal.ItemClick += (object sendere, event_click_args ee) =>
                                        {
                                            Intent intent = new Intent(Activity, typeof(temple_activity_detail));
                                            intent.PutExtra("page", JsonConvert.SerializeObject(rr[ee.position]));
                                            StartActivity(intent);

                                        };
                                    }
                                    recycle.SwapAdapter(mal, true);
                                }
                            }
                        }
                    });
                });
               
               
            }
            else {
                // Message mode reads only local storage. The filtered list goes into mylist
                // because Mai_adapter_ItemClick looks up picks by index in it.
                var ff = new storage().getFollowers();
                if(ff != null)
                {
                    mylist = ff.Where(sf => sf.name.ToLower().Contains(text.ToLower())).ToList();
                    follower_adapter mal = new follower_adapter(mylist, 1, Activity, 3);
                    if (type == "message")
                    {
                        mal.ItemClick += Mai_adapter_ItemClick;
                    }
                    recycle.SwapAdapter(mal, true);
                }
            }

          
        }
        /// <summary>
        /// The payload is name and id joined by a comma.
        /// </summary>
        public event EventHandler<string> DialogClosed;

        private void Refresh_Refresh(object sender, EventArgs e)
        {
            fromInternet();
        }

        /// <summary>
        /// Handles taps on the list shown at creation. Positions are indices into follower.
        /// </summary>
        private void Main_adapter_ItemClick(object sender, event_click_args e)
        {
            if (type == "message")
            {
                // For name "Ana" and id 42 the listener receives "Ana,42". The contact is then
                // stored with an empty last argument before the dialog closes.
                DialogClosed?.Invoke(this, follower[e.position].name + "," + follower[e.position].id.ToString());
                new storage().insert_contact(new contact(follower[e.position].about, follower[e.position].id, follower[e.position].name, follower[e.position].image, ""));
                Dismiss();

            }
            else
            {
               
                    Intent intent = new Intent(Activity, typeof(temple_activity_detail));
                    intent.PutExtra("page", JsonConvert.SerializeObject(follower[e.position]));
                    StartActivity(intent);

            }

        }

        /// <summary>
        /// Same as the "message" branch of Main_adapter_ItemClick, but it indexes mylist, the local
        /// filter result.
        /// </summary>
        private void Mai_adapter_ItemClick(object sender, event_click_args e)
        {
            DialogClosed?.Invoke(this, mylist[e.position].name + "," + mylist[e.position].id.ToString());
            new storage().insert_contact(new contact(mylist[e.position].about, mylist[e.position].id, mylist[e.position].name, mylist[e.position].image,""));
            Dismiss();
        }

        /// <summary>
        /// Fetches followers on a worker thread. Any exception becomes a toast, and the spinner is
        /// stopped either way.
        /// </summary>
        void fromInternet()
        {
            Task.Factory.StartNew(() =>
            {
                try
            {
                u = new storage().getUser();
                if (u != null)
                {
                    var friends = new DownloadData().get_followers(u.id.ToString());
                    if (friends != null)
                    {
                        // The list is changed on the UI thread, where the adapter reads it, and each
                        // added item is reported at its own index.
                        Activity.RunOnUiThread(() => {
                        foreach (followers element in friends)
                        {
                            // Adds an entry only if its id is not 999999, it is not already in
                            // follower (a linear scan per entry), and its type is not "page". New
                            // entries are also saved to local storage.
                            if (element.id != 999999 && follower.Where(e => e.id == element.id).FirstOrDefault() == null && (element.type != "page"))
                            {
                                follower.Add(element);
                                    new storage().insert_follower(element);
                                        main_adapter.NotifyItemInserted(follower.Count - 1);
                                }
                            }
                        });
                }
                }
                } catch (Exception e)
            {
                    Activity.RunOnUiThread(() => { Toast.MakeText(Activity, e.Message, ToastLength.Long).Show(); });
            }
                Activity.RunOnUiThread(() =>
                {
                    refresh.Refreshing = false;
                });
            });
             
        }
        /// <summary>
        /// Runs synchronously on the UI thread during OnCreateView and applies the same filter to
        /// stored followers, without saving them again. Exceptions are swallowed, leaving the list
        /// as far as it was filled.
        /// </summary>
        void fromdatabase()
        {
            try
            {
                u = new storage().getUser();
                if (u != null)
                {
                    var friends = new storage().getFollowers();
                    if (friends != null)
                    {
                        foreach (followers element in friends)
                        {
                            if (element.id != 999999 && follower.Where(e => e.id == element.id).FirstOrDefault() == null && (element.type != "page"))
                            {
                                follower.Add(element);
                                // Each add is reported at its own index, so the adapter inserts
                                // one row at a time.
                                main_adapter.NotifyItemInserted(follower.Count - 1);
                            }
                        }

                    }
                }
            }
            catch(Exception e)
            {
            }
        }
    }
}
