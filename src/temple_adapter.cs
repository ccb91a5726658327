/*
 * Feeds a RecyclerView from a list of followers and picks each row's layout from the follower's
 * id. Card rows show a name, a shortened description and a Picasso-loaded image, while the other
 * rows use the home_recycle_wait layout with a spinner or two text lines. GetItemViewType,
 * OnCreateViewHolder and OnBindViewHolder must agree on that split, because OnBindViewHolder casts
 * the holder to the type the id implies. Card holders receive OnClick, which forwards taps to
 * ItemClick subscribers.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System;
using System.Collections.Generic;
using Android.Text;

namespace prilerel
{
    public class temple_adapter:RecyclerView.Adapter
    {
        /// <summary>
        /// Carries the tapped row's position and an element string to ItemClick handlers.
        /// </summary>
        public class event_click_args
        {
            public string element { get; set; }
            public int position { get; set; }
            public event_click_args(int position, string ele)
            {
                element = ele;
                this.position = position;
            }
        }
        /// <summary>
        /// Each row's id decides its layout: ids from 0 up get a place card, -1 shows the spinner
        /// and any other negative id shows the two text lines.
        /// </summary>
        public List<followers> followers_list { get; set; }
        /// <summary>
        /// Each constructor sets just one of these three; image loading uses the first that is not
        /// null, in this order.
        /// </summary>
        prilerel.Activities.home_activity homeActivity;
        prilerel.myActivities.temple_activity tp;
        Context context;
        /// <summary>
        /// Set once by the constructor and read-only afterwards.
        /// </summary>
        public int viewtype { get; }
        int number;
        /// <summary>
        /// The three constructors differ only in the activity or context they keep for image
        /// loading.
        /// </summary>
        public temple_adapter(List<followers> followers_list,int viewtype,prilerel.Activities.home_activity act,int number)
        {
            this.followers_list = followers_list;
            this.viewtype = viewtype;
            homeActivity = act;
            this.number = number;
        }
        public temple_adapter(List<followers> followers_list, int viewtype, prilerel.myActivities.temple_activity act,int number)
        {
            this.followers_list = followers_list;
            this.viewtype = viewtype;
            tp = act;
            this.number = number;
        }
        public temple_adapter(List<followers> followers_list, int viewtype, Context act,int number)
        {
            this.followers_list = followers_list;
            this.viewtype = viewtype;
            context = act;
            this.number = number;
        }
        /// <summary>
        /// Returns 0 for every negative id and 1 otherwise, so the value groups rows rather than
        /// naming one.
        /// </summary>
        public override long GetItemId(int position)
        {
            if(followers_list[position].id<0)
            {
                return 0;
            }
            return 1;
        }
        public event EventHandler<event_click_args> ItemClick;
        /// <summary>
        /// Negative ids give -1 and all others give 1; OnCreateViewHolder treats any viewType above
        /// 0 as a card.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if(followers_list[position].id<0)
            {
                return -1;
            }
            return 1;
        }
        public override int ItemCount=> followers_list.Count;
        /// <summary>
        /// Handed to each card view holder; ItemClick is raised only when at least one handler is
        /// attached.
        /// </summary>
        void OnClick(event_click_args args)
        {
            if (ItemClick != null)
                ItemClick(this, args);
        }
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // An id of 0 is a place like any other and gets a card, as GetItemViewType decides.
            if(followers_list[position].id>=0)
            {
                // The cast holds because GetItemViewType gave this position a card holder.
                temple_viewholder view = holder as temple_viewholder;
                try
                {
                    string abt = followers_list[position].about;
                    // About text over 30 characters is cut to its first 27 plus "...", 30 in all:
                    // a 40-character text shows characters 0 to 26 and then the dots.
                    // Html.FromHtml(...).ToString() turns the markup into plain text. A null about
                    // throws on Length, and the catch leaves the description empty.
                    if (abt.Length>30)
                    {
                        view.follower_description.Text = Html.FromHtml(abt.Substring(0, 27) + "...").ToString();
                    }
                    else
                    {
                        view.follower_description.Text = Html.FromHtml(abt).ToString();
                    }                    
                }
                catch(System.Exception)
                {
                    view.follower_description.Text = "";
                }
                // When name is null the text is cleared, so a recycled view does not keep the
                // previous row's name.
                if (followers_list[position].name!=null)
                {
                    view.follower_name.Text= followers_list[position].name;
                }
                else
                {
                    view.follower_name.Text = "";
                }
                followers t = followers_list[position];
                if(t.followed)
                {
                    view.follow_btn.Text = "";
                }
                else
                {
                    view.follow_btn.Text = "";

                }
                // Only an image string longer than 10 characters goes to Picasso, which resizes it
                // to 80 by 80, center-crops it and shows the profile drawable while loading and on
                // error. A null or shorter string shows the profile drawable directly.
                if(t.image!=null)
                {
                    if (t.image.Length > 10)
                    {
                        if (homeActivity != null)
                            Square.Picasso.Picasso.
                            With(homeActivity).
                            Load(t.image).
                            Resize(80,80).
                            CenterCrop().
                            Error(Resource.Drawable.profile).
                            Placeholder(Resource.Drawable.profile).
                                Into(view.follower_image);
                        else if (tp != null)
                            Square.Picasso.Picasso.
                                With(tp).Load(t.image).
                                Resize(80, 80).
                                CenterCrop().
                                Error(Resource.Drawable.profile).
                                Placeholder(Resource.Drawable.profile).
                                Into(view.follower_image);
                        else
                            Square.Picasso.Picasso.
                                With(context).Load(t.image).
                                Resize(80,80).
                                CenterCrop().
                                Error(Resource.Drawable.profile).
                                Placeholder(Resource.Drawable.profile).
                                Into(view.follower_image);

                    }
                    else
                    {
                        view.follower_image.SetImageResource(Resource.Drawable.profile);
                    }
                }
                else
                {
                    view.follower_image.SetImageResource(Resource.Drawable.profile);
                }
            }
            else
            {
                // An id of -1 shows only the spinner. Any other negative id hides the spinner
                // and shows both message lines.
                if(followers_list[position].id==-1)
                {
                    // Negative ids reach here, so GetItemViewType gave them a home_recycle_wait
                    // holder.
                    home_recycle_wait h = holder as home_recycle_wait;
                    // The nested assignment sets txt2 and then txt1 to the same visibility.
                    h.txt1.Visibility = (h.txt2.Visibility = ViewStates.Gone);
                    h.p1.Visibility = ViewStates.Visible;
                }
                else
                {
                    home_recycle_wait h = holder as home_recycle_wait;
                    h.txt1.Visibility = (h.txt2.Visibility = ViewStates.Visible);
                    h.p1.Visibility = ViewStates.Gone;
                }
            }

            
        }

        /// <summary>
        /// Any exception in the try, whichever layout was chosen, is handled by inflating the card
        /// layout.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            try
            {
                if (viewType > 0)
                {
                    View itemView = LayoutInflater.From(parent.Context).
                           Inflate(Resource.Layout.temple_card_view, parent, false);

                    temple_viewholder vh = new temple_viewholder(itemView, OnClick);
                    return vh;
                }
                View itemView2 = LayoutInflater.From(parent.Context).
                           Inflate(Resource.Layout.home_recycle_wait, parent, false);

                home_recycle_wait vh2 = new home_recycle_wait(itemView2);
                return vh2;
            }
            catch(System.Exception )
            {
                View itemView = LayoutInflater.From(parent.Context).
                           Inflate(Resource.Layout.temple_card_view, parent, false);

                temple_viewholder vh = new temple_viewholder(itemView, OnClick);
                return vh;
            }
        }
    }
}
