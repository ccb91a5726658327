/*
 * Holds one comment with its author, content, crown count and time. One constructor sets time
 * directly, and the other derives it from comment_time, read as seconds since the Unix epoch in
 * local time.
 */
using System;

namespace prilerel
{
    public class comment
    {
        public string comment_author { get; set; }
        public int author_ID { get; set; }

        public string comment_content { get; set; }

        public double comment_time { get; set; }

        public int crownedNumber { get; set; }

        public string media_id { get; set; }

        public string id { get; set; }

        public DateTime time { get; set; }

        public comment()
        {

            // comment_time still holds its default of 0 here, so time starts at the Unix epoch in
            // local time.
            time = UnixTimeStampToDateTime(comment_time);
        }

        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // Unix timestamp is seconds past epoch
            System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dtDateTime = dtDateTime.AddSeconds(unixTimeStamp).ToLocalTime();
            return dtDateTime;
        }

        public comment(string auth, string cont, DateTime time,
            int crownedNumber)
        {
            comment_author = auth;
            comment_content = cont;
            this.time = time;
            this.crownedNumber = crownedNumber;
        }

    }
}
