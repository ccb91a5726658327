/*
 * Shows a list of followers in a RecyclerView, one row per follower with a name, a round avatar
 * and a follow button. follower_adapter builds follower_viewholder1 holders from one of two
 * layouts and fills them from followers_list on bind. Each holder sends taps on its name, image
 * and button to the adapter's OnClick, which raises ItemClick with the row position and a string
 * naming the tapped view. The avatar is loaded with Picasso through whichever of the three
 * constructor-supplied contexts is set.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Preferences;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Refractored.Controls;
using Square.Picasso;using prilerel.Activities;using prilerel.myActivities;

namespace prilerel {
	
	public class follower_viewholder1 : Android.Support.V7.Widget.RecyclerView.ViewHolder {
		public  Android.Widget.TextView follower_name {
			get;
			set;
		}
		public Android.Widget.TextView follow_btn {
			get;
			set;
		}
		public CircleImageView follower_image {
			get;
			set;
		}
		public  Android.Widget.ProgressBar progress
		{
			get;
			set;
		}

		/// <summary>
		/// Each click reports the holder's Position at the moment of the tap, so a recycled holder
		/// reports the row it currently shows, not the one it was created for.
		/// </summary>
		public follower_viewholder1 (View view, System.Action<event_click_args> listener) : base (view) {
			view.SetLayerType (LayerType.Software, null);
			follower_name = view.FindViewById<TextView> (Resource.Id.follow_name);
			follow_btn = view.FindViewById<TextView> (Resource.Id.follow_btn);
			follower_image = view.FindViewById<CircleImageView> (Resource.Id.follower_image);
			progress = view.FindViewById<ProgressBar> (Resource.Id.notif_progress);
			
			progress.Visibility = ViewStates.Gone ;	
			follower_name.Click += (a , b) => listener(new event_click_args(base.Position, "follow_name"));
			follower_image.Click += (a, b) =>  listener(new event_click_args(base.Position, "follow_image"));
		
			follow_btn.Click += (a, b) =>  listener(new event_click_args(base.Position, "follow_btn"));
		}
	}

	/// <summary>
	/// Pairs a row position with a view name such as "follow_btn"; it is a separate type from the
	/// class of the same name nested in comment_adapter.
	/// </summary>
	public class event_click_args {
		public string element { get; set; }
		public int position { get; set; }
		public event_click_args (int position, string ele) {
			element = ele;
			this.position = position;
		}
	}

	public class follower_adapter : Android.Support.V7.Widget.RecyclerView.Adapter {
		home_activity homeActivity;
		temple_activity tp;
		int number;
		Context context;
	
		/// <summary>
		/// Each of the three constructors sets just one of homeActivity, tp or context and leaves
		/// the other two null, which decides the Picasso context used in OnBindViewHolder.
		/// </summary>
		public follower_adapter (List<followers> followers_list , int viewtype, home_activity act, int number) {
			this.followers_list = followers_list;
			this.viewtype = viewtype;
			this.homeActivity = act;
			this.number = number;
		}

		public follower_adapter (List<followers> followers_list , int viewtype, temple_activity act, int number) {
			this.followers_list = followers_list;
			this.viewtype = viewtype;
			this.tp = act;
			this.number = number;
		}

		public follower_adapter(List<followers> followers_list, int viewtype, Context act, int number)
		{
			this.followers_list = followers_list;
			this.viewtype = viewtype;
			this.context = act;
			this.number = number;
		}

		
		public List<followers> followers_list { get; set; }
		public int viewtype { get; }
		// Events
		public event System.EventHandler<event_click_args> ItemClick;
		
		/// <summary>
		/// Rows with a negative id get view type 0 and the rest get 1. OnCreateViewHolder picks the
		/// layout from the constructor's viewtype, so this value only decides which holders are
		/// reused for which rows.
		/// </summary>
		public override int GetItemViewType (int position) {
			if (followers_list [position].id < 0) {
				return 0;
			} else {
				return 1;
			}
		}
		public override int ItemCount {
			get { 
				return followers_list.Count;
			}
		}

		// Event Methods
		void OnClick (event_click_args args) {
			if (ItemClick != null)
				ItemClick (this, args);
		}
			
		public override void OnBindViewHolder (RecyclerView.ViewHolder holder, int position) {
			var item = holder as follower_viewholder1;
			item.follower_name.Text = followers_list [position].name;
			var follow = followers_list[position];
			// A follower already followed gets the progress bar in place of the button; otherwise
			// the button is shown and the bar hidden.
			if (follow.following) {
				item.follow_btn.Visibility = ViewStates.Gone ;
				item.progress.Visibility = ViewStates.Visible;
			}
			else {
				item.follow_btn.Visibility = ViewStates.Visible;
				item.progress.Visibility = ViewStates.Gone;
			}
			// For number 1 the button reads "Couronner" and for 3 it is blank. Any other number
			// leaves the text it already had, from the layout or from an earlier bind of a
			// recycled holder.
			if (number == 1) {
				item.follow_btn.Text = "Couronner";
			}
			else if (number == 3) {
				item.follow_btn.Text = "";
			}

			// An image that is null or at most 10 characters long gets the logo drawable at once,
			// with no load.
			if (follow.image != null) {
				if ( follow.image.Length > 10) {
					// The first non-null of homeActivity, tp and context is passed to Picasso. The
					// logo is the placeholder and the error image, and an exception while building
					// the request also falls back to it.
					if (homeActivity != null) {
						try {
							Picasso.With(homeActivity).Load(follow.image).Resize(80, 80).CenterCrop().Error(Resource.Drawable.logo).
							Placeholder(Resource.Drawable.logo).Into(item.follower_image);
						} catch (System.Exception) {
							item.follower_image.SetImageResource(Resource.Drawable.logo);
						}
					} else if (tp != null) {
						try {
							Picasso.With(tp).Load(follow.image).Resize(80, 80).CenterCrop().Error(Resource.Drawable.logo).
							Placeholder(Resource.Drawable.logo).Into(item.follower_image);
						} catch (System.Exception) {
							item.follower_image.SetImageResource(Resource.Drawable.logo);
						}
					}
					else {
						try
						{
							Picasso.With(context).Load(follow.image).Resize(80, 80).CenterCrop().Error(Resource.Drawable.logo).
							Placeholder(Resource.Drawable.logo).Into(item.follower_image);
						}
						catch (System.Exception)
						{
							item.follower_image.SetImageResource(Resource.Drawable.logo);
						}
					}
				}
				else
				{
					item.follower_image.SetImageResource(Resource.Drawable.logo);
				}
			}
			else {
				item.follower_image.SetImageResource(Resource.Drawable.logo);
			}
		}

		/// <summary>
		/// A viewtype of 1 inflates follower_list and any other value inflates followee_list.
		/// OnClick is passed as the listener so that holder taps reach ItemClick.
		/// </summary>
		public override RecyclerView.ViewHolder OnCreateViewHolder (ViewGroup parent, int viewType) {
			if (viewtype == 1){
				return new follower_viewholder1 (LayoutInflater.From (parent.Context).Inflate (Resource.Layout.follower_list, parent, false), OnClick);
			}
			else {
				return new follower_viewholder1 (LayoutInflater.From (parent.Context).Inflate (Resource.Layout.followee_list, parent, false), OnClick);
			}
		}
	}
}
