/*
 * Shows one post that arrives as JSON, with its author, text, optional image and crowned state,
 * and a list of its comments that the user can refresh and add to. OnCreate wires the views, reads
 * the post and starts two background jobs. htag resolves bracketed @ and # tags through the server
 * and colours them, and initialise downloads the comments and swaps them into the comments list.
 * Sending a comment adds a local row at once and posts it on a worker, and the crown button
 * toggles the crowned state through the server. Network calls run off the UI thread, and view
 * changes made from workers come back through RunOnUiThread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using Square.Picasso;
using prilerel.Activities;
using Refractored.Controls;
using prilerel.repository;
using Newtonsoft.Json;

namespace prilerel.myActivities
{
    // le 2eme argument est le theme pour supporter l'ancienne version d'android
    [Activity(Label = "comment_activity", Theme = "@style/Theme.DesignDemo", MainLauncher = false)]
    public class comment_activity : AppCompatActivity
    {
        /// <summary>
        /// Rows shown by the adapter. They are changed on the UI thread, in Send_comment_Click and
        /// in the initialise callback, and each change is followed by an adapter notification.
        /// </summary>
        public List<comment> comments { get; set; }
        public RecyclerView comment_recycle { get; set; }
        public comment_adapter adapter { get; set; }
        public TextView post_author { get; set; }
        public TextView post_time { get; set; }
        public TextView post_content { get; set; }
        public TextView crown_btn { get; set; }
        public RelativeLayout crowned_status { get; set; }
        public EditText comment_message { get; set; }
        private EditText comment_text { get; set; }
        private ImageView send_comment { get; set; }
        public ProgressBar image_progress { get; set; }
        public ImageView post_image { get; set; }
        /// <summary>
        /// Post deserialised from the "post" intent extra. If the JSON yields null, no post fields
        /// are filled and no comments are loaded.
        /// </summary>
        private Post mypost { get; set; }
        public CircleImageView post_author_image;
        /// <summary>
        /// Current user from storage, read in OnCreate and again on each crown click. Its name and
        /// id go into sent comments.
        /// </summary>
        private user u;
        SwipeRefreshLayout refresh;

        public override void OnBackPressed()
        {
            // Home is started with ClearTop and NewTask after the base handling, so an existing
            // home instance in the task has the activities above it closed.
            base.OnBackPressed();
            var intent = new Intent(this, typeof(home_activity));
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.AddFlags(ActivityFlags.NewTask);
            StartActivity(intent);
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.comment_layout);
            // listes des objet graphéique de la page
            post_author = FindViewById<TextView>(Resource.Id.post_autor);
            post_time = FindViewById<TextView>(Resource.Id.post_time);
            post_content = FindViewById<TextView>(Resource.Id.post_content);
            crown_btn = FindViewById<TextView>(Resource.Id.crown_btn);
            crowned_status = FindViewById<RelativeLayout>(Resource.Id.crowned_status);
            comments = new List<comment>();
            post_image = FindViewById<ImageView>(Resource.Id.post_image);
            comment_recycle = FindViewById<RecyclerView>(Resource.Id.comment_recycler);
            // The adapter is given this activity as its context before it is attached to the
            // recycler.
            adapter = new comment_adapter(comments);
            adapter.context = this;
            comment_recycle.SetAdapter(adapter);
            comment_recycle.SetLayoutManager(new LinearLayoutManager(this));
            refresh = FindViewById<SwipeRefreshLayout>(Resource.Id.comment_refresh);
            refresh.Refresh += Refresh_Refresh;
            string data = Intent.GetStringExtra("post");
            mypost = JsonConvert.DeserializeObject<Post>(data);
            post_content.VerticalScrollBarEnabled = true;
            post_author_image = FindViewById<CircleImageView>(Resource.Id.post_author_image);
            if (mypost!=null) {
                // user_author is a '|'-separated string. Index 1 holds the display name, and index
                // 2, read further down, holds the author image URL.
                string[] autor = mypost.user_author.Split((char)'|');
                post_author.Text = autor[1];
                if (mypost.post_content == "") 
                {
                    post_content.Visibility = ViewStates.Gone;
                }
                // The text shows at once; htag looks its tags up on a worker.
                post_content.Text = mypost.post_content;
                // htag blocks on network calls, so it runs on a worker and sets the styled text
                // back on the UI thread.
                Task.Run(() => htag(mypost.post_content, post_content));
                if (mypost.crowned) {
                    crown_btn.Text = "Decouronner";
                    crowned_status.Visibility = ViewStates.Visible;
                }
                else
                {
                    crown_btn.Text = "Couronner";
                    crowned_status.Visibility = ViewStates.Gone;
                }
                // Only a media_id longer than five characters is loaded as an image. Picasso shows
                // c_default if the load fails.
                if (mypost.media_id.Length > 5)
                {
                    post_image.Visibility = ViewStates.Visible;
                    Picasso.With(this)
                            .Load(mypost.media_id)
                            .Error(Resource.Drawable.c_default)
                            .Into(post_image);
                }
                else {
                    post_image.Visibility=ViewStates.Gone;
  
                }
                // Comments load only when a post was read; without one the list stays empty.
                initialise(mypost.post_id);
            }
            comment_text = FindViewById<EditText>(Resource.Id.comment_text);
            send_comment = FindViewById<ImageView>(Resource.Id.comment_send);
            send_comment.Click += Send_comment_Click;
            u = new storage().getUser();
            crown_btn.Clickable = true;
         
            // The like call runs on a thread-pool thread and its result is always toasted. Only
            // the exact replies "crowned" and "uncrowned" change the label and badge, so any other
            // reply leaves the shown state as it was.
            crown_btn.Click += (sender, e) => {
                System.Threading.ThreadPool.QueueUserWorkItem((v) => {
                    u = new storage().getUser();
                    DownloadData down_app = new DownloadData();
                    string result = down_app.like_post(u.id.ToString(), mypost.post_id.ToString());
                    RunOnUiThread(() => {
                        Toast.MakeText(this, result, ToastLength.Long).Show();
                       
                        if (result == "crowned" || result == "uncrowned") {
                            if (result == "crowned") {
                                crown_btn.Text = "Decouronner";
                                crowned_status.Visibility = ViewStates.Visible;
                            } else {
                                crown_btn.Text = "Couronner";
                                crowned_status.Visibility = ViewStates.Gone;
                            }
                        }
                    });
                });
            };

            // The author is set again inside a try. A failure here, such as a null post or a
            // user_author with fewer than three parts, is swallowed and leaves the default views.
            try {
                //set author name and image
                string[] autor = mypost.user_author.Split((char)'|');
                post_author.Text = autor[1];
                string f_name = autor[2];
                // Image strings of 25 characters or fewer get the default user drawable with no
                // network load.
                if (f_name.Length > 25)
                {
                    Picasso.With(this).Load(f_name).Error(Resource.Drawable.user).Into(post_author_image);
                }
                else {
                    post_author_image.SetImageResource(Resource.Drawable.user);
                }


            } catch (Exception e) { }
        }

        public void htag(string text, TextView textview)
        {
            var match = false;
            // Markup and entities become plain text, so the indexes below match the displayed
            // characters.
            text = Html.FromHtml(text).ToString();
            SpannableString ss = new SpannableString(string.Empty);
            var spans = new List<int[]>();
            for (int i = 0; i < text.Length; i++)
            {
                int k = 0;
                if (text[i] == '@' || text[i] == '#')
                {
                    int u = i;
                    string g = text.Substring(i);
                    // p stays empty when no ']' is found. That makes my empty below, so the tag is
                    // left as typed.
                    string p = "";
                    for (int j = 0; j < g.Length; j++)
                    {
                        // A tag character before the bracket starts another tag.
                        if (j > 0 && (g[j] == '@' || g[j] == '#')) break;
                        if (g[j] == ']')
                        {
                            p = g.Substring(0, j + 1);
                            k = j + 1;
                            break;
                        }
                    }

                    string h = "";
                    for (int j = 0; j < p.Length; j++)
                    {
                        if (p[j] != '[' && p[j] != ']' && p[j] != '@' && p[j] != '#')
                        {
                            h = h + p[j].ToString();
                        }
                    }
                    // h is the bare tag name, with brackets, tag characters and spaces removed,
                    // and it is URL-escaped when sent.
                    h = h.Replace(" ", string.Empty);
                    string value = "";

                    // One blocking download is made per tag. '@' asks with type=user and '#' asks
                    // with type=use.
                    if (text[i] == '@')
                        value = new System.Net.WebClient().DownloadString(repository.DownloadData.server + "mobile/htags.php?type=user&tag=" + Uri.EscapeDataString(h));
                    else if (text[i] == '#')
                    {
                        value = new System.Net.WebClient().DownloadString(repository.DownloadData.server + "mobile/htags.php?type=use&tag=" + Uri.EscapeDataString(h)) ?? "";
                    }
                    int c = 0;
                    int l = 0;
                    // l ends as the index of the last '[' in p. c is the first ']', which is the
                    // last character of p.
                    for (int j = 0; j < p.Length; j++)
                    {

                        if (p[j] == '[')
                        {
                            l = j;
                        }
                        if (p[j] == ']')
                        {
                            c = j;
                            break;
                        }
                    }


                    // From the last '[' to the end of p, which ends at the first ']'.
                    var my = p.Substring(l);

                    if (my != string.Empty)
                    {
                        // Replace changes every occurrence of my in the text, not only the one at
                        // i.
                        var user_state = text.Replace(my, value);
                        if (text[i] == '#')
                        {
                            // text still holds its old content at this point, so this search finds
                            // the tag character at i itself.
                            u = text.IndexOf('#', i);
                        }
                        else
                        {
                            u = text.IndexOf('@', i);
                        }
                        // The name stands where the '[' stood; k is one past its end.
                        k = i + l + value.Length + 1;

                        match = true;
                        // The scan goes on in the replaced text, and each tag's colour is set
                        // again on the rebuilt ss.
                        text = user_state;
                        ss = new SpannableString(user_state);
                        // The end index k-1 is exclusive. The span covers the tag character,
                        // anything between it and '[', and the whole value.
                        spans.Add(new int[] { u, k - 1 });

                        // A span that falls outside ss throws. The catch drops the colouring for
                        // this pass instead of stopping the worker.
                        try
                        {
                            foreach (int[] span in spans)
                                ss.SetSpan(new Android.Text.Style.ForegroundColorSpan(Android.Graphics.Color.Rgb(40, 163, 163)), span[0], span[1], 0);
                        }
                        catch (Exception e) { }
                    }
                }
            }
            // With no resolved tag, the decoded text is shown without colour.
            if (!match)
            {
                ss = new SpannableString(text);
            }
            var view = textview;
            RunOnUiThread(() => view.SetText(ss, TextView.BufferType.Spannable));
            textview = null;
            text = "";
            return;
        }

        private void Refresh_Refresh(object sender, EventArgs e)
        {   
            // Pull-to-refresh reloads the comments, and initialise turns the spinner off when a
            // list arrives.
            initialise(mypost.post_id);
        }

        private void Send_comment_Click(object sender, EventArgs e)
        {
            var message = comment_text.Text;
            comment_text.Text = "";
            // The row is added before the server answers, so the comment shows at once.
            var c = new comment(u.name, message, DateTime.Now, 0);
            // Whole seconds since 1970 UTC replace the DateTime.Now passed to the constructor.
            var today = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            c.comment_time = today;
            // The id -9 marks a local row. It disappears when initialise rebuilds the list from
            // the server.
            c.id = "-9";
            comments.Add(c);
            adapter.NotifyItemInserted(comments.Count - 1);
            Task.Factory.StartNew(() =>
            {
                DownloadData down_app = new DownloadData();
                // message and u were read on the UI thread before this worker started. The server
                // reply is only toasted, and the local row is left unchanged.
                string result = down_app.post_comment(mypost.post_id, message, u.id.ToString());

                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, result, ToastLength.Long).Show();
                });
            });

        }

        /// <summary>
        /// Downloads the comments for post_id on a worker, then replaces the list on the UI thread.
        /// </summary>
        public void initialise(int post_id)
        {
            Task.Run(() =>
            {
                var download = new DownloadData();
                var comments_resite = download.get_comment(post_id);

                bool added = false;
                // A null reply changes nothing, and the refresh indicator is not turned off in
                // that case.
                if (comments_resite != null)
                {
                    this.RunOnUiThread(() =>
                    {
                        // The list is made anew on the UI thread, so a refresh shows each comment
                        // once (the one sent from here comes back with its server id). Rows
                        // cleared are notified as rows added are.
                        added = this.comments.Count > 0;
                        this.comments.Clear();
                        foreach (comment com in comments_resite)
                        {
                            // Entries with id 999999 are skipped and never shown.
                            if (com.id != "999999")
                            {
                                this.comments.Add(com);
                                added = true;
                            }
                        }
                        refresh.Refreshing = false;
                        if (added)
                        {
                            adapter.NotifyDataSetChanged();
                        }
                    });

                }
            });
        }
    }
}
