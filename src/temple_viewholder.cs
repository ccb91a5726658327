/*
 * Holds the views of one row for temple_adapter: name, description, follow button and round image.
 * Each of the four views reports taps to the listener as a temple_adapter.event_click_args. That
 * pairs the holder's position at tap time with a string naming the view, and the description uses
 * "fff".
 */
using Android.Graphics;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Refractored.Controls;
using Square.Picasso;

namespace prilerel 
{
    public class temple_viewholder : Android.Support.V7.Widget.RecyclerView.ViewHolder
    {
        public TextView follower_name { get; set; }
        public TextView follower_description { get; set; }
        public TextView follow_btn { get; set; }
        public CircleImageView follower_image { get; set; }
        public temple_viewholder(View view, System.Action<temple_adapter.event_click_args> listener) : base (view)
        {
            // The software layer type makes this row draw without hardware acceleration.
            view.SetLayerType (LayerType.Software, null);
            follower_name = view.FindViewById<TextView> (Resource.Id.follow_name);
            follow_btn = view.FindViewById<TextView> (Resource.Id.follow_btn);
            follower_description = view.FindViewById<TextView>(Resource.Id.followers_description);
            follower_image = view.FindViewById<CircleImageView> (Resource.Id.follower_image);
            follow_btn.Clickable = true;
            
            follow_btn.Click += (a,b) => listener ( new temple_adapter.event_click_args (base.Position, "follow_btn"));
            follower_name.Click += (a,b) => listener ( new temple_adapter.event_click_args (base.Position, "follower_name"));
            follower_image.Click += (a,b) => listener (new temple_adapter.event_click_args (base.Position, "follower_image"));
            follower_description.Click += (a, b) => listener(new temple_adapter.event_click_args(base.Position, "fff"));
        }
    }
}
