/*
 * Defines posts, a wrapper around a list of Post, and like, with an author id, a time and a string
 * id.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace prilerel
{
    public class posts
    {
        public List<Post> post_list { get; set; }
    }
    public class like
    {
        public int author_ID { get; set; }
        public DateTime like_time { get; set; }
        public string id { get; set; }
        public like()
        {

        }
        /// <summary>
        /// Of its four arguments only time is stored, in like_time.
        /// </summary>
        public like(string auth, string cont, DateTime time, int crownedNumber)
        {
            this.like_time = time;
        }
    }
}
