/*
 * Two RecyclerView view holders. homeRec_viewholder looks up the child views of a feed post row
 * once and sends each tap to one listener as an event_click_args holding the row's Position and a
 * string tag. home_recycle_wait does the same for a status row, but sends only the position. The
 * adapter supplies the listener. The holders keep no state beyond references to their views, so
 * one holder can be rebound to any row.
 */
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Refractored.Controls;
using System;

namespace prilerel.adapters
{
    /// <summary>
    /// Each tap handler builds its event when the tap happens. A recycled holder therefore reports
    /// the row it currently shows, not the one it was created for.
    /// </summary>
    public class homeRec_viewholder : RecyclerView.ViewHolder
    {
        public TextView post_author { get; set; }
        public TextView post_time { get; set; }
        public TextView post_content { get; set; }
        public TextView comment_btn { get; set; }
        public TextView crown_btn { get; set; }
        public RelativeLayout crowned_status { get; set; }
        public TextView comment_author { get; set; }
        public TextView comment_content { get; set; }
        public TextView comment_time { get; set; }
        public TextView comment_crownednumber { get; set; }
        public ImageView contact_desc { get; set; }
        public ImageView post_image { get; set; }
        public RelativeLayout comment_layout { get; set; }
        public CircleImageView post_author_image;
        public ProgressBar image_progress { get; set; }
        public TextView comment_launcher { get; set; }
        public TextView comment_crown { get; set; }
        public ProgressBar crown_progress { get; set; }

        public homeRec_viewholder(View itemview, Action<home_recycleAdapter.event_click_args> listener) : base(itemview) {
            // Draws this row in a software layer instead of a hardware one, so its children are
            // also drawn without hardware acceleration.
            itemview.SetLayerType(LayerType.Software, null);
            // Every id looked up here must exist in the inflated layout. FindViewById returns null
            // for a missing id, and subscribing to Click on null in the code below throws
            // NullReferenceException.
            post_author = itemview.FindViewById<TextView>(Resource.Id.item_ho_author);
            post_time = itemview.FindViewById<TextView>(Resource.Id.item_ho_time);
            post_content = itemview.FindViewById<TextView>(Resource.Id.item_ho_content);
            comment_btn = itemview.FindViewById<TextView>(Resource.Id.item_ho_crownnumber);
            crown_btn = itemview.FindViewById<TextView>(Resource.Id.item_ho_crown);
            crowned_status = itemview.FindViewById<RelativeLayout>(Resource.Id.item_ho_crowned);
            comment_author = itemview.FindViewById<TextView>(Resource.Id.item_ho_com_author);
            comment_content = itemview.FindViewById<TextView>(Resource.Id.item_ho_com_content);
            comment_time = itemview.FindViewById<TextView>(Resource.Id.item_ho_com_time);
            comment_crownednumber = itemview.FindViewById<TextView>(Resource.Id.item_ho_com_crownnumber);
            contact_desc = itemview.FindViewById<ImageView>(Resource.Id.item_ho_desc);
            post_image = itemview.FindViewById<ImageView>(Resource.Id.item_ho_image);
            comment_layout = itemview.FindViewById<RelativeLayout>(Resource.Id.item_ho_comment_heap);
            image_progress = itemview.FindViewById<ProgressBar>(Resource.Id.item_ho_progress);
            post_author_image = itemview.FindViewById<CircleImageView>(Resource.Id.item_ho_author_image);
            comment_launcher = itemview.FindViewById<TextView>(Resource.Id.item_ho_comment);
            comment_crown = itemview.FindViewById<TextView>(Resource.Id.item_ho_com_crown);
            crown_progress = itemview.FindViewById<ProgressBar>(Resource.Id.item_ho_crown_progress);

            // Position is read inside each handler at tap time. RecyclerView can report
            // NO_POSITION (-1) while the row is being removed or relaid out, so the listener
            // should expect -1.
            post_author_image.Clickable = true;
            post_author_image.Click+= (object a, EventArgs b) =>
            {
                // The author image and the author name both send the tag "author", so the listener
                // treats them as the same action.
                listener(new home_recycleAdapter.event_click_args(Position, "author"));
            };
            post_author.Click += (object a, EventArgs b) =>
            {
                listener(new home_recycleAdapter.event_click_args(Position, "author"));
            };
            // comment_btn, post_image, post_time, post_content, comment_crown and comment_launcher
            // all send "crow", so the listener cannot tell them apart. A tap on the time of row 3
            // gives event_click_args(3, "crow").
            comment_btn.Click += (object a, EventArgs b) =>
            {
                listener(new home_recycleAdapter.event_click_args(Position,"crow"));
            };
            // Only crown_btn and contact_desc send a tag that no other view shares.
            crown_btn.Click += delegate (object a, EventArgs b) { listener(new home_recycleAdapter.event_click_args(Position, "crown_btn")); };
            contact_desc.Click += delegate (object a, EventArgs b) { listener(new home_recycleAdapter.event_click_args(Position, "contact_desc")); };
            post_image.Click += (object a, EventArgs b) =>
            {
                listener(new home_recycleAdapter.event_click_args(Position, "crow"));
            };
            post_time.Click += (object a, EventArgs b) =>
            {
                listener(new home_recycleAdapter.event_click_args(Position, "crow"));
            };
            post_content.Click += (object a, EventArgs b) =>
            {
                listener(new home_recycleAdapter.event_click_args(Position, "crow"));
            };
            comment_crown.Click += (object a, EventArgs b) =>
            {
                listener(new home_recycleAdapter.event_click_args(Position, "crow"));
            };
            comment_launcher.Click += (object a, EventArgs b) =>
            {
                listener(new home_recycleAdapter.event_click_args(Position, "crow"));
            };
        }

    }

    /// <summary>
    /// Holder for a status row with two texts and a progress bar. A tap anywhere on the row reports
    /// its adapter position as a plain int.
    /// </summary>
    public class home_recycle_wait : RecyclerView.ViewHolder
    {
        public TextView txt1 { get; set; }
        public TextView txt2 { get; set; }
        public ProgressBar p1 { get; set; }

        public home_recycle_wait(View v, Action<int> listener) : base(v)
        {
            txt1 = v.FindViewById<TextView>(Resource.Id.allert_text1);
            txt2 = v.FindViewById<TextView>(Resource.Id.allert_text2);
            p1 = v.FindViewById<ProgressBar>(Resource.Id.bas_progress);
            txt1.Clickable = false;
            txt2.Clickable = false;
            // The texts and the progress bar are set not to take taps, so they reach the row's own
            // click handler.
            p1.Clickable = false;
            // Position is evaluated when the tap happens, as in homeRec_viewholder.
            v.Click += (object sender, EventArgs e) => { listener(Position); };
        }

    }
}
