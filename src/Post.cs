/*
 * Holds one post as a sqlite-net row keyed by post_id, with its author, content, media, link and
 * crown fields. One constructor sets time directly, and the other derives it from post_time.
 */
using Android.Text.Format;
using Java.Text;
using System;

namespace prilerel
{
    public class Post
    {
        public string post_author_image { get; set; }
        public bool crowned { get; set; }

        public string author_name { get; set; }

        public double post_time { get; set; }

        public string image_local { get; set; }

        public string post_content { get; set; }

        public string timeline_id { get; set; }

        [SQLite.PrimaryKey]
        public int post_id { get; set; }

        public int post_likes { get; set; }

        public string comments { get; set; }

        // sqlite-net cannot store an array, so this column is left out of the Post table.
        [SQLite.Ignore]
        public string[] comments_array { get; set; }

        public string user_author { get; set; }

        public string media_id { get; set; }

        public string link_title { get; set; }

        public string link_url { get; set; }

        public DateTime time { get; set; }

        public bool crown_request { get; set; }
        public bool crowning { get; set; }

        public Post()
        {
            
            // No property is set yet at this point, so post_time is 0 and time becomes the Unix
            // epoch shown in local time.
            time = UnixTimeStampToDateTime(post_time);
            image_local = "nothing";
        }

        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // Unix timestamp is seconds past epoch
            System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            // For 86400, the result is one day past the UTC epoch, then shown in the device's
            // local zone.
            dtDateTime = dtDateTime.AddSeconds(unixTimeStamp).ToLocalTime();
            return dtDateTime;
        }

        /// <summary>
        /// With this constructor, image_local stays null rather than "nothing", and post_time and
        /// post_id stay 0.
        /// </summary>
        public Post(string auth_name, DateTime time, string content, string comments, 
            bool crowned)
        {
            this.post_content = content;
            this.time = time;
            this.author_name = auth_name;
            this.comments = comments;
            this.crowned = crowned;
        }


    }
}
