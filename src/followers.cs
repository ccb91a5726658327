/*
 * Defines the followers row model, keyed on id, and a myfollower subclass that the SQLite mapping
 * stores in a separate table named after it. toMyFollower and toFollower copy every property
 * across, so a row can move between the two tables.
 */
using SQLite;

namespace prilerel
{
    public class followers
    {
        [PrimaryKey]
        public int id { get; set; }
        public string name { get; set; }
        public string image { get; set; }
        public string image_local { get; set; }
        public string about { get; set; }
        public bool crowned { get; set; }
        public string type { get; set; }
        public string admin_id { get; set; }
        public string phone { get; set; }
        public string website { get; set; }
        public int follows { get; set; }
        public bool followed { get; set; }
        public bool following { get; set; }


        public followers(string name,string image)
        {
            this.name = name;
            this.image = image;
        }
        /// <summary>
        /// This is the constructor used when rows are read; following starts false.
        /// </summary>
        public followers()
        {
            following = false;
        }
        /// <summary>
        /// Copies all thirteen properties into a new myfollower, which storage writes to its own
        /// table.
        /// </summary>
        public myfollower toMyFollower()
        {
            return new myfollower { about = this.about,admin_id=admin_id,crowned=crowned,follows=follows,followed=followed,following=following,id=id,image=image,image_local=image_local,name=name,phone=phone,type=type,website=website};
        }
    }
        public class myfollower : followers
    {
        public followers toFollower()
        {
            return new followers { about = this.about, admin_id = admin_id, crowned = crowned, follows = follows, followed = followed, following = following, id = id, image = image, image_local = image_local, name = name, phone = phone, type = type, website = website };

        }
    }
}
