using System;
using Android.Content;

namespace prilerel
{
    /// <summary>
    /// Receiver of the "messaging" broadcasts that chat_activity registers for. Received carries
    /// the Intent's extra "data", the notification as JSON.
    /// </summary>
    public class broadcast : BroadcastReceiver
    {
        public class handlerClass : EventArgs
        {
            public string data { get; set; }
        }

        public event EventHandler<handlerClass> Received;

        public override void OnReceive(Context context, Intent intent)
        {
            Received?.Invoke(this, new handlerClass { data = intent.GetStringExtra("data") });
        }
    }
}
