using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;
using prilerel.myActivities;

namespace prilerel
{
    /// <summary>
    /// The messages of a conversation: the user's own (timeline_id is the user's id) in chat_sent,
    /// the others' in chat_received, each through chat_viewHolder1.
    /// </summary>
    public class chat_adapter : RecyclerView.Adapter
    {
        List<chat> chats;
        int userId;
        chat_activity act;

        public chat_adapter(List<chat> chats, int userId, chat_activity act)
        {
            this.chats = chats;
            this.userId = userId;
            this.act = act;
        }

        public override int ItemCount => chats.Count;

        public override int GetItemViewType(int position)
        {
            return chats[position].timeline_id == userId ? 1 : 0;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = holder as chat_viewHolder1;
            var c = chats[position];
            viewHolder.content.Text = c.text;
            viewHolder.datetime.Text = c.time;
            // The spinner shows while the server has not given the message its id.
            viewHolder.etat.Visibility = c.sent ? ViewStates.Visible : ViewStates.Gone;
            viewHolder.progress.Visibility = c.sent ? ViewStates.Gone : ViewStates.Visible;
            // A picture just sent is shown from its local copy, the others from the server.
            string picture = !string.IsNullOrEmpty(c.image_local_path) ? c.image_local_path : c.media_id;
            if (!string.IsNullOrEmpty(picture))
            {
                viewHolder.image_message.Visibility = ViewStates.Visible;
                Square.Picasso.Picasso.With(act).Load(picture).Placeholder(Resource.Drawable.empty_img).Error(Resource.Drawable.empty_img).Into(viewHolder.image_message);
            }
            else
            {
                viewHolder.image_message.Visibility = ViewStates.Gone;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            int layout = viewType == 1 ? Resource.Layout.chat_sent : Resource.Layout.chat_received;
            return new chat_viewHolder1(LayoutInflater.From(parent.Context).Inflate(layout, parent, false));
        }
    }
}
