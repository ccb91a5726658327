using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;
using prilerel.myActivities;

namespace prilerel
{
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

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return null;
        }
    }
}
