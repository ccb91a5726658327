/*
 * Defines three RecyclerView view holders that look up their child views once in the constructor
 * and expose them as properties for adapters to fill. chat_viewHolder1 serves chat message rows,
 * comment_viewholder the comment rows bound by comment_adapter, and home_recycle_wait a row with
 * two texts and a progress bar.
 */
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Square.Picasso;using System;

namespace prilerel {
	public class chat_viewHolder1 : Android.Support.V7.Widget.RecyclerView.ViewHolder {
		public  Android.Widget.TextView content {
			get;
			set;
		}
		public  Android.Widget.TextView datetime {
			get;
			set;
		}
		public  Android.Widget.ProgressBar progress {
			get;
			set;
		}
		public  Android.Widget.ImageView etat {
			get;
			set;
		}
		public  Android.Widget.ImageView image_message {
			get;
			set;
		}

		public chat_viewHolder1 (Android.Views.View itemview) : base (itemview) {

			content = itemview.FindViewById<Android.Widget.TextView> (prilerel.Resource.Id.sender_comment);
			datetime = itemview.FindViewById<Android.Widget.TextView> (prilerel.Resource.Id.sender_time);
			etat = itemview.FindViewById<Android.Widget.ImageView> (prilerel.Resource.Id.notif_img);
			progress = itemview.FindViewById<Android.Widget.ProgressBar> (Resource.Id.notif_progress);
			// The progress bar starts hidden, so an adapter must make it visible to show it.
			progress.Visibility = Android.Views.ViewStates.Gone;
			// image_message is read from the sender_avatar view.
			image_message = itemview.FindViewById<Android.Widget.ImageView> (Resource.Id.sender_avatar);
		}
	}

	public class comment_viewholder : Android.Support.V7.Widget.RecyclerView.ViewHolder {
		public Android.Widget.TextView comment_author {
			get;
			set;
		}
		public Android.Widget.TextView comment_content {
			get;
			set;
		}
		public Android.Widget.TextView comment_time {
			get;
			set;
		}
		public Android.Widget.TextView comment_crownednumber {
			get;
			set;
		}
		public Android.Widget.TextView commentcrowbtn {
			get;
			set;
		}
		public comment_viewholder (Android.Views.View itemview) : base (itemview) {
			comment_author = itemview.FindViewById<Android.Widget.TextView> (Resource.Id.comment_name);
			comment_content = itemview.FindViewById<Android.Widget.TextView> (Resource.Id.comment_txt);
			comment_time = itemview.FindViewById<Android.Widget.TextView> (Resource.Id.comment_time);
			commentcrowbtn = itemview.FindViewById<Android.Widget.TextView> (Resource.Id.commentcrowbtn);
			// Invisible hides the crown button but keeps its space in the layout. comment_adapter
			// sets its text to "crown" on bind and leaves it invisible.
			commentcrowbtn.Visibility = ViewStates.Invisible;
		}
	}

	public class home_recycle_wait : Android.Support.V7.Widget.RecyclerView.ViewHolder {
		public Android.Widget.TextView txt1 { get; set; }
		public Android.Widget.TextView txt2 { get; set; }
		public Android.Widget.ProgressBar p1 { get; set; }

		/// <summary>
		/// This holder changes no visibility, so its views keep the states given in the layout.
		/// </summary>
		public home_recycle_wait (View v) : base (v) {
			txt1 = v.FindViewById<Android.Widget.TextView> (Resource.Id.txt1);
			txt2 = v.FindViewById<Android.Widget.TextView> (Resource.Id.txt2);
			p1 = v.FindViewById<Android.Widget.ProgressBar> (Resource.Id.notif_progress);
		}
	}
}
