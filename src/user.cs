/*
 * Defines two SQLite row models keyed on id: user, the account that storage.getUser returns to
 * decide between home and login, and contact, a profile row with an image_local path.
 */
using SQLite;

namespace prilerel
{
    public class user
    {
        public string about { get; set; }
        public string followers { get; set; }
        public string followings { get; set; }
        public bool active { get; set; }
        public string last_logged { get; set; }
        public string email { get; set; }
        public string name { get; set; }
        public string username { get; set; }
        public string avatar_id{ get; set; }
        public string cover_id { get; set; }
        public string cooki { get; set; }
        public string sex { get; set; }
        public string password { get; set; }
        [PrimaryKey]
        public int id { get; set; }
        public string type { get; set; }
        /// <summary>
        /// Starts both counts as the text "0", so a freshly built user shows "0" rather than null.
        /// </summary>
        public user()
        {
            followers = "0";
            followings = "0";
        }
    }
    public class contact
    {
        public string about { get; set; }
        public bool active { get; set; }
        public string last_logged { get; set; }
        public string email { get; set; }
        public string name { get; set; }
        public string username { get; set; }
        public string avatar_id { get; set; }
        public string cover_id { get; set; }
        [PrimaryKey]
        public int id { get; set; }
        public string type { get; set; }
        public string image_local { get; set; }
        public string password { get; set; }
        public contact()
        {
        }
        /// <summary>
        /// The image argument is stored in avatar_id and mail in email; type, username and the
        /// other fields keep their defaults.
        /// </summary>
        public contact(string about, int id, string name,string image,string mail)
        {
            this.about = about;
            this.id = id;
            this.name = name;
            this.avatar_id = image;
            this.email = mail;
        }
    }
}
