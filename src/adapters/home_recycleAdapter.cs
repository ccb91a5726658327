/*
 * Binds a shared list of Post objects into a RecyclerView as two kinds of rows: placeholder cards
 * for posts whose id is -1, and full post rows for ids from 0 up. Each constructor stores one
 * hosting activity (home, temple detail or profile), and binding uses it as the Picasso context in
 * that priority order. Taps on row holders come back through the OnClick overloads and go out as
 * waitItemClick or ItemClick events. A crown tap sets crown_request on the Post, and the next bind
 * consumes it to flip crowned and adjust post_likes. Post text gets colored @ and # words, and the
 * first comment shows a relative age from a Unix timestamp.
 */
using Android.Content;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using prilerel.Activities;
using prilerel.activities;
using System;
using System.Collections.Generic;
using System.Threading;

namespace prilerel.adapters
{


    /// <summary>
    /// Adapter over a caller-owned posts list; it keeps the list by reference, so ItemCount and
    /// binding always read the caller's current contents, and bind writes crown state back into
    /// those Post objects.
    /// </summary>
    public class home_recycleAdapter : RecyclerView.Adapter
    {

     /// <summary>
     /// Each constructor sets exactly one of these three host fields and leaves the others null;
     /// binding tests homeActivity first, then temple_activity, and otherwise falls back to
     /// profile_activity.
     /// </summary>
     home_activity homeActivity;
        temple_activity_detail temple_activity;
        profile_activity profile_activity;
        public List<Post> posts {  get; set; }
        storage storage { get; set; }
        /// <summary>
        /// Raised for taps on full post rows, carrying the tapped element's name and the row
        /// position.
        /// </summary>
        public event EventHandler<event_click_args> ItemClick;
        public event EventHandler<int> waitItemClick;
        /// <summary>
        /// Sends a placeholder-row position to waitItemClick; the null-conditional invoke makes a
        /// tap with no subscribers a no-op.
        /// </summary>
        void OnClick(int position)
        {
            waitItemClick?.Invoke(this, position);
        }

        /// <summary>
        /// The same host as whichever typed field was set, kept as a plain Activity.
        /// </summary>
        Android.App.Activity act;
        /// <summary>
        /// Counts straight from posts, so the list must not be null once the RecyclerView asks for
        /// a count.
        /// </summary>
        public override int ItemCount => posts.Count;

        /// <summary>
        /// Rewritten at the end of every full-post bind to the current host activity, using the
        /// same home, temple, profile priority.
        /// </summary>
        public Context context;
        /// <summary>
        /// width is the screen's width with this constructor, as Picasso cannot resize to 0 by 0.
        /// </summary>
        public home_recycleAdapter(List<Post> posts, home_activity act)
        {
            this.posts = posts;
            this.homeActivity = act;
            storage = new storage();
            this.act = act;
            // Measures the display into a Point and keeps only its X, so on a display 1080 pixels
            // wide, post images are resized to 1080 pixels across.
            var size = new Android.Graphics.Point();
            act.WindowManager.DefaultDisplay.GetSize(size);
            this.width = size.X;
        }
        /// <summary>
        /// Target pixel width for post images, handed to Picasso as Resize(width, 0); each
        /// constructor sets it, either from the display or from the caller.
        /// </summary>
        int width = 0;
        /// <summary>
        /// Same as the home constructor above, except that the caller supplies the image width
        /// instead of having it measured.
        /// </summary>
        public home_recycleAdapter(List<Post> posts, home_activity act, int width)
        {
            this.posts = posts;
            this.homeActivity = act;
            storage = new storage();
            this.act = act;
            this.width = width;
        }

        /// <summary>
        /// Profile host: homeActivity and temple_activity stay null, so every bind takes the
        /// profile fallback for image loading and for context.
        /// </summary>
        public home_recycleAdapter(List<Post> posts, profile_activity act, int width)
        {
            this.posts = posts;
            this.profile_activity = act;
            storage = new storage();
            this.act = act;
            this.width = width;
        }

        /// <summary>
        /// Temple detail host: homeActivity stays null, so binding picks temple_activity ahead of
        /// the profile fallback.
        /// </summary>
        public home_recycleAdapter(List<Post> posts, temple_activity_detail act, int width)
        {
            this.posts = posts;
            this.temple_activity = act;
            storage = new storage();
            this.act = act;
            this.width = width;
        }

        void OnClick(event_click_args args)
        {
            // A crown tap asks for one flip of the post's crowned state, made by its next bind.
            if (args.element == "crown_btn") posts[args.position].crown_request = true;
            // The crown flag is set before this check, so a crown tap is still recorded even when
            // ItemClick has no subscribers.
            if (ItemClick != null)
            {
                ItemClick(this, args);
            }
        }


        /// <summary>
        /// Maps post_id -1 to view type 0 (placeholder card) and any other id to 1 (post row); any
        /// exception, such as a position beyond the list, also yields 0. OnCreateViewHolder
        /// inflates by this value, and OnBindViewHolder repeats the same -1 test to decide which
        /// holder type to cast to.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            try
            {
                if (posts[position].post_id == -1)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            catch (Exception)
            {

                return 0;
            }
        }
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (posts[position].post_id == -1)
            {

                // On a placeholder row the crowned flag picks the layout state: true removes both
                // texts and hides p1 while keeping its space, false shows both texts and removes
                // p1.
                if (posts[position].crowned)
                {
                    var viewholder = holder as home_recycle_wait;
                    viewholder.txt2.Visibility = viewholder.txt1.Visibility = ViewStates.Gone;
                    viewholder.p1.Visibility = ViewStates.Invisible;

                }
                else
                {
                    var viewholder = holder as home_recycle_wait;
                    viewholder.txt2.Visibility = viewholder.txt1.Visibility = ViewStates.Visible;
                    viewholder.p1.Visibility = ViewStates.Gone;
                }

            }
            else
            {
                // Every post id from 0 up is filled in. Other negative ids get a type 1 holder that
                // is left as inflated or as last bound.
                if (posts[position].post_id >= 0)
                {
                    var viewholder = holder as homeRec_viewholder;
                    var post = posts[position];
                    // All three comment cases set visibility explicitly: null hides it here, and
                    // the later block shows it only for strings longer than 4 characters and hides
                    // it otherwise. This matters because a recycled holder keeps its previous
                    // state.
                    if (post.comments == null)
                    {
                        viewholder.comment_layout.Visibility = ViewStates.Gone;
                    }
                    if (post.user_author == null)
                    {
                        viewholder.post_author.Text = "Anonymous";

                    }
                    // The author string splits on '|' into an ignored field, the display name and
                    // the avatar URL, so it needs at least two separators. A null author becomes
                    // "|Anonymous|", which splits to "", "Anonymous", "" and so shows the name
                    // Anonymous with an empty URL.
                    var t = (post.user_author ?? "|Anonymous|").Split('|');
                    viewholder.post_author.Text = t[1];
                    var url = t[2];
                           
                    // URLs of 10 characters or fewer, including the empty one from a null author,
                    // skip loading and show the icon.
                    if (url.Length > 10)
                    {
                        
                        // The avatar is center-cropped to 100 by 100, and NoCache keeps it out of
                        // Picasso's memory cache. Error shows the icon if loading fails later,
                        // while the catch shows it if the call itself throws.
                        if (homeActivity!=null)
                        {
                            try
                            {
                                Square.Picasso.Picasso.With(homeActivity).Load(url).Error(Resource.Drawable.icon).Resize(100,100).CenterCrop().MemoryPolicy(Square.Picasso.MemoryPolicy.NoCache).Into(viewholder.post_author_image);

                            }
                            catch (Exception)
                            {
                                viewholder.post_author_image.SetImageResource(Resource.Drawable.icon);
                            }
                        }
                        else if(temple_activity!=null)
                        {
                            try
                            {
                                Square.Picasso.Picasso.With(temple_activity).Load(url).Error(Resource.Drawable.icon).Resize(100,100).CenterCrop().MemoryPolicy(Square.Picasso.MemoryPolicy.NoCache).Into(viewholder.post_author_image);

                            }
                            catch (Exception)
                            {
                               
                                viewholder.post_author_image.SetImageResource(Resource.Drawable.icon);
                            }
                        }
                        else
                        {
                            try
                            {
                                Square.Picasso.Picasso.With(profile_activity).Load(url).Error(Resource.Drawable.icon).Resize(100,100).CenterCrop().MemoryPolicy(Square.Picasso.MemoryPolicy.NoCache).Into(viewholder.post_author_image);

                            }
                            catch (Exception)
                            {
                                viewholder.post_author_image.SetImageResource(Resource.Drawable.icon);
                            }
                        }
                        
                    }
                    else
                    {
                        viewholder.post_author_image.SetImageResource(Resource.Drawable.icon);
                    }
                    // Only the exact empty string hides the content view, yet the text is still
                    // set below, so a recycled holder never keeps the previous post's spans.
                    if (post.post_content == "")
                    {
                        viewholder.post_content.Visibility = ViewStates.Gone;

                    }
                    else
                    {
                        viewholder.post_content.Visibility = ViewStates.Visible;
                    }
                    // FromHtml turns the stored markup into plain text, and htag then colors
                    // mention and tag words before putting the result into the view.
                    var text = Html.FromHtml(post.post_content).ToString();
                    htag(text,viewholder.post_content);
                            
                    // The spinner first follows the pending-request flag; the crowning block
                    // further down sets it again, so its final state comes from there.
                    if (post.crown_request)
                    {
                        viewholder.crown_progress.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        viewholder.crown_progress.Visibility = ViewStates.Invisible;
                    }

                    // Sets the base label and badge from crowned; a like count is appended further
                    // down when post_likes is above zero.
                    if (post.crowned)
                    {
                        viewholder.crown_btn.Text = "Decouronner";
                        viewholder.crowned_status.Visibility = ViewStates.Visible;

                    }
                    else
                    {
                        viewholder.crown_btn.Text = "Couronner";
                        viewholder.crowned_status.Visibility = ViewStates.Gone;
                    }
                    if (post.media_id != null)
                    {
                        // Only a media_id longer than 25 characters is loaded as an image; a
                        // shorter or null one removes both the image and its progress view.
                        if (post.media_id.Length > 25)
                        {

                            viewholder.post_image.Visibility = ViewStates.Visible;
                            if (homeActivity!=null)
                            {
                                try
                                {
                                    // A height of 0 keeps the aspect ratio at the given width.
                                    Square.Picasso.Picasso.With(homeActivity).Load(post.media_id).Resize(width, 0).Into(viewholder.post_image);
                                }
                                catch (Exception)
                                {
                                    viewholder.post_image.Visibility = ViewStates.Gone;
                                }
                            }
                            else
                            {
                                try
                                {
                                    // The cast gives the ?? operator a common Context type, so the
                                    // temple host is used if present and the profile host
                                    // otherwise.
                                    Square.Picasso.Picasso.With((Context)temple_activity ?? profile_activity).Load(post.media_id).Resize(width, 0).Into(viewholder.post_image);
                                }
                                catch (Exception)
                                {
                                    viewholder.post_image.Visibility = ViewStates.Gone;
                                }
                            }
                        }
                        else
                        {
                            viewholder.post_image.Visibility = ViewStates.Gone;
                            viewholder.image_progress.Visibility = ViewStates.Gone;
                        }

                    }
                    else
                    {
                        viewholder.post_image.Visibility = ViewStates.Gone;
                        viewholder.image_progress.Visibility = ViewStates.Gone;
                    }

                    if (post.comments != null)
                    {
                        // A comment string longer than 4 characters is read as author, HTML text
                        // and Unix seconds separated by '|', so it needs at least two separators.
                        // A timestamp that fails to parse becomes 0, the 1970 epoch, and is shown
                        // as a date.
                        if (post.comments.Length > 4)
                        {
                            viewholder.comment_layout.Visibility = ViewStates.Visible;

                            var comments = post.comments.Split('|');
                            viewholder.comment_author.Text = comments[0];
                            viewholder.comment_content.Text = Html.FromHtml(comments[1]).ToString();
                            double g = 0;
                            try
                            {
                                g = double.Parse(comments[2]);
                            }
                            catch (Exception ex)
                            {
                                g = 0;
                            }
                            string tf = "";
                            // Local now minus the comment's local time picks the label. From 1 to
                            // 8 days gives " il y a N jours", 9 or more gives a short date, and
                            // under a day the label uses hours, then minutes, then "Maintenant".
                            // For example, 3 h 20 min ago has Days 0 and Hours 3, so it shows " il
                            // y a 3heures".
                            var diff = DateTime.Now - UnixTimeStampToDateTime(g);
                            if (diff.Days > 0)
                            {
                                if (diff.Days < 9)
                                {
                                    tf += " il y a " + diff.Days + " jours";

                                }
                                else
                                {
                                    tf = UnixTimeStampToDateTime(g).ToShortDateString();
                                }
                            }
                            else if (diff.Hours != 0)
                            {
                                tf += " il y a " + diff.Hours + "heures";


                            }
                            else if (diff.Minutes != 0)
                            {
                                tf += " il y a " + diff.Minutes + "Min";

                            }
                            else
                            {
                                tf = "Maintenant";

                            }
                            viewholder.comment_time.Text = tf;
                        }
                        else
                        {
                            viewholder.comment_layout.Visibility = ViewStates.Gone;
                        }
                    }

                    // The comment's own crown indicators are hidden on every bind whatever the
                    // data.
                    viewholder.comment_crown.Visibility = ViewStates.Invisible;
                    viewholder.comment_crownednumber.Visibility = ViewStates.Invisible;
                    // With a positive count the label gains it, for example crowned with 5 likes
                    // reads "Decouronner ( 5 )"; a count of 0 or less leaves the bare label.
                    if (post.post_likes > 0)
                    {
                        if (post.crowned)
                        {
                            viewholder.crown_btn.Text = "Decouronner ( " + post.post_likes + " )";

                        }
                        else
                        {
                            viewholder.crown_btn.Text = "Couronner ( " + post.post_likes + " )";

                        }
                    }
                    var timee = new times();
                    viewholder.post_time.Text = timee.ago(post.post_time);

                    // The first bind after a crown tap, while crowning, toggles crowned and moves
                    // post_likes by one on the shared Post object; later binds show them as they are.
                    if (post.crowning && post.crown_request)
                    {
                        viewholder.crown_progress.Visibility = ViewStates.Visible;
                        post.crown_request = false;
                        // Example: crowned false with 4 likes becomes crowned true with 5 likes
                        // and the label "Decouronner ( 5 )". Clearing crown_request first means a
                        // later rebind of the same row doesn't flip it again.
                        post.crowned = !post.crowned;
                        if (post.crowned)
                        {
                            viewholder.crown_btn.Text = "Decouronner";
                            post.post_likes++;
                            viewholder.crowned_status.Visibility = ViewStates.Visible;

                        }
                        else
                        {
                            viewholder.crown_btn.Text = "Couronner";
                            post.post_likes--;
                            viewholder.crowned_status.Visibility = ViewStates.Gone;
                        }
                        if (post.post_likes > 0)
                        {
                            if (post.crowned)
                            {
                                viewholder.crown_btn.Text = "Decouronner ( " + post.post_likes + " )";

                            }
                            else
                            {
                                viewholder.crown_btn.Text = "Couronner ( " + post.post_likes + " )";

                            }
                        }

                    }
                    else
                    {
                        // A request made while crowning is false stays pending, keeping the
                        // spinner visible, until a bind sees both flags set.
                        viewholder.crown_progress.Visibility = post.crowning || post.crown_request ? ViewStates.Visible : ViewStates.Invisible;
                    }
                    // The contact description is made clickable on every bind.
                    viewholder.contact_desc.Clickable = true;
                    // Refreshes the shared context field to the host in the same home, temple,
                    // profile order that image loading uses.
                    if (homeActivity != null)
                    {
                        context = this.homeActivity;
                    }
                    else
                    {
                        if (temple_activity != null)
                        {
                            context = temple_activity;
                        }
                        else
                        {
                            context = profile_activity;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Colors every word starting with '@' or '#': each span runs from that character through
        /// the next space, or through the last character if no space follows. For example, in "hi
        /// #tag now" the '#' at index 3 finds a space at 7, so the span covers [3, 8), which is
        /// "#tag ". Empty text sets an empty spannable.
        /// </summary>
        public void htag(string text,TextView textview)
        {
            SpannableString spanText = new SpannableString(text);
            int i;
            for (i = 0; i < text.Length; i++)
            {
                if (text[i] == '@' || text[i] == '#')
                {
                    int start = i;
                    int end = text.Length - 1;


                    for (int b = start; b < text.Length; b++)
                    {
                        if (text[b] == ' '||text[b]==0)
                        {
                            end = b;
                            break;
                        }
                    }

                    // end+1 is at most text.Length, so a word at the end of the string stays
                    // within the span bounds.
                    spanText.SetSpan(new ForegroundColorSpan(Android.Graphics.Color.Rgb(40,163,163)), start, end+1, 0);


                }
            }
            textview.SetText(spanText, TextView.BufferType.Spannable);
        }

        void launch_post(Post mypost)
        {
        }

        void imageDownloader(string url, int position)
        {

        }

        /// <summary>
        /// Payload for ItemClick: element names the tapped control, and OnClick compares it with
        /// "crown_btn" before forwarding.
        /// </summary>
        public class event_click_args
        {
            public string element { get; set; }
            public int position { get; set; }
            public event_click_args(int position, string ele)
            {
                this.element = ele;
                this.position = position;
            }




        }

        /// <summary>
        /// AddSeconds keeps fractional seconds, and the result is converted to local time so it can
        /// be subtracted from DateTime.Now. For example, 86400 gives midnight UTC on 2 January
        /// 1970, expressed in local time.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // Unix timestamp is seconds past epoch
            System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dtDateTime = dtDateTime.AddSeconds(unixTimeStamp).ToLocalTime();
            return dtDateTime;
        }

        /// <summary>
        /// View type 0 inflates the waiting card with a home_recycle_wait holder, and any other
        /// type inflates a post row with a homeRec_viewholder. The OnClick method group binds to
        /// whichever overload matches each holder constructor's delegate type.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType == 0)
            {
                View itemView = LayoutInflater.From(parent.Context).Inflate(prilerel.Resource.Layout.waiting_event_card, parent, false);
                return new home_recycle_wait(itemView, OnClick);
            }
            else
            {
                View itemView = LayoutInflater.From(parent.Context).Inflate(prilerel.Resource.Layout.home_layout_row, parent, false);
                return new homeRec_viewholder(itemView, OnClick);
            }
        }
    }
}
