/*
 * Lists stories in a RecyclerView, one row per story with contact name, title, shortened message
 * and age in hours. story_adapter inflates story_contact_list rows into stories_viewholder holders
 * and passes its onclick as their listener. A tap anywhere on a row sends the holder's position to
 * onclick, which raises ItemClick with it when a handler is attached.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Refractored.Controls;
using Square.Picasso;

namespace prilerel
{
    class stories_viewholder : Android.Support.V7.Widget.RecyclerView.ViewHolder
    {
        public TextView contact_name { get; set; }
        public TextView story_time { get; set; }
        public CircleImageView contact_image { get; set; }
        public TextView story_messages { get; set; }
        public TextView story_title { get; set; }
        public stories_viewholder(View view, Action<int> listener) : base(view)
        {
            contact_name = view.FindViewById<TextView>(Resource.Id.contact_name);
            story_time = view.FindViewById<TextView>(Resource.Id.story_time);
            story_messages = view.FindViewById<TextView>(Resource.Id.story_messages);
            contact_image = view.FindViewById<CircleImageView>(Resource.Id.contact_image);
            story_title = view.FindViewById<TextView>(Resource.Id.story_title);

            // The position is read at tap time, so a recycled holder reports the row it currently
            // shows.
            view.Click += (sender, e) => listener(base.Position);
        }
    }
    class story_adapter : Android.Support.V7.Widget.RecyclerView.Adapter
    {
        public List<story> stories {get ; set; }
        public EventHandler<int> ItemClick;
        public override int ItemCount
        {
            get { return stories.Count; }
        }

		public story_adapter(List<story> stories) {
			this.stories = stories;
		}

		/// <summary>
		/// With no handler attached, the tap is dropped.
		/// </summary>
		public void onclick(int args) {
			ItemClick?.Invoke(this, args);
		}
       
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) {
            var item = holder as stories_viewholder;
            item.contact_name.Text = stories[position].contact_name;
            // A message over 30 characters is cut to its first 27 plus "...", so the shown text is
            // 30 characters long. A 45-character message becomes 27 characters and the dots, while
            // one of exactly 30 is shown whole.
            if (stories[position].story_message.Length > 30 )
            {
                item.story_messages.Text = stories[position].story_message.Substring (0,27) + "...";
            }
            else{
                item.story_messages.Text =  stories[position].story_message;
            }
			// Whole hours since the story's date and time. A story from 23:00 viewed at 01:00 the
			// next day shows "2 hour ago".
			item.story_time.Text = ((int)(System.DateTime.Now - stories[position].story_date).TotalHours).ToString ()+" hour ago";
			item.story_title.Text = stories[position].story_title;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new stories_viewholder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.story_contact_list, parent, false), onclick);
        }
    }
}
