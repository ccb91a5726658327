/*
 * Holds one story: its title, contact image and name, message text and date.
 */
using Android.Runtime;
using System;
using SQLite;

namespace prilerel
{
    public class story
    {
        public string story_title { get; set; }
        public string contact_image { get; set; }
        public string contact_name { get; set; }
        public string story_message { get; set; }
        public DateTime story_date { get; set; }
        /// <summary>
        /// Copies all five arguments; the time parameter becomes story_date.
        /// </summary>
        public story(string title, string contact_image, string contact_name, string story_message, DateTime time)
        {

            this.story_title = title;
            this.contact_image = contact_image;
            this.contact_name = contact_name;
            this.story_message = story_message;
            this.story_date = time;
        }
        /// <summary>
        /// Leaves every property at its default, with story_date at DateTime.MinValue.
        /// </summary>
        public story()
        {

        }
    }
}
