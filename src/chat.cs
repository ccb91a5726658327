/*
 * Defines the chat row stored in the SQLite chat table, keyed on id, and a notification that
 * carries one chat as its payload.
 */
using SQLite;

namespace prilerel
{
    public class chat
    {
        [PrimaryKey]
        public int id { get; set; }
        public string media_id { get; set; }
        public int recipient_id { get; set; }
        public int timeline_id { get; set; }
        public double timestamp { get; set; }
        public string time { get; set; }
        public string text { get; set; }
        public string seen { get; set; }
        public string recipient { get; set; }
        public int sender_id { get; set; }
        public string user_author { get; set; }
        public bool sent { get; set; }
        public string contactID { get; set; }
        public string user_name { get; set; }
        public string image_local_path { get; set; }

        /// <summary>
        /// The parameterless constructor lets the SQLite mapping create instances when it reads
        /// rows.
        /// </summary>
        public chat()
        {

        }
        /// <summary>
        /// Assigns only recipient_id, timeline_id, timestamp, time and text; every other property,
        /// including id, keeps its default.
        /// </summary>
        public chat(int recipient_id, int timeline_id, double timestamp, string time, string text, string user_author, string recipient)
        {
            this.recipient_id = recipient_id;
            this.timeline_id = timeline_id;
            this.timestamp = timestamp;
            this.time = time;
            this.text = text;
        }
    }
    public class notification
    {
        public string message { get; set; }
        public string title { get; set; }
        public chat payload { get; set; }
    }
}
