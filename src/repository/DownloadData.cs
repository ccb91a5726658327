using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace prilerel.repository
{
    /// <summary>
    /// The app's client of the network's web server. A list call returns null when the request
    /// fails; a string call returns the server's answer, or the exception's message.
    /// </summary>
    public class DownloadData
    {
        /// <summary>
        /// Base address of the server, ending in "/": the SERVER_URL environment variable when it
        /// is set.
        /// </summary>
        public static string server = address(Environment.GetEnvironmentVariable("SERVER_URL"));

        /// <summary>
        /// The body of the upload answer, for example {"status":"200"}.
        /// </summary>
        public class result
        {
            public string status { get; set; }
        }

        static string address(string url)
        {
            if (string.IsNullOrEmpty(url)) return "https://social-site.example/";
            return url.EndsWith("/") ? url : url + "/";
        }

        static string e(string value)
        {
            return Uri.EscapeDataString(value ?? "");
        }

        static WebClient client()
        {
            return new WebClient { Encoding = Encoding.UTF8 };
        }

        string get(string path)
        {
            using (var web = client())
            {
                return web.DownloadString(server + path);
            }
        }

        string send_form(string path, NameValueCollection form)
        {
            using (var web = client())
            {
                return Encoding.UTF8.GetString(web.UploadValues(server + path, form));
            }
        }

        /// <summary>
        /// Posts the fields as multipart/form-data, adding the file at image_path as the "image"
        /// part when the path is set.
        /// </summary>
        string multipart(string path, NameValueCollection fields, string image_path, string cookie)
        {
            string boundary = "----prilerel" + DateTime.Now.Ticks.ToString("x");
            var body = new MemoryStream();
            Action<string> write = s => { var b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); };
            foreach (string key in fields)
            {
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + key + "\"\r\n\r\n" + fields[key] + "\r\n");
            }
            if (!string.IsNullOrEmpty(image_path))
            {
                string ext = Path.GetExtension(image_path).ToLower();
                string type = ext == ".png" ? "image/png" : ext == ".gif" ? "image/gif" : "image/jpeg";
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"image\"; filename=\"" + Path.GetFileName(image_path) + "\"\r\nContent-Type: " + type + "\r\n\r\n");
                var bytes = File.ReadAllBytes(image_path);
                body.Write(bytes, 0, bytes.Length);
                write("\r\n");
            }
            write("--" + boundary + "--\r\n");

            using (var web = client())
            {
                web.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;
                if (cookie != null) web.Headers[HttpRequestHeader.Cookie] = "session=" + cookie;
                return Encoding.UTF8.GetString(web.UploadData(server + path, "POST", body.ToArray()));
            }
        }

        string answer(Func<string> call)
        {
            try
            {
                return call();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        List<T> list<T>(string path)
        {
            try
            {
                return JsonConvert.DeserializeObject<List<T>>(get(path));
            }
            catch (Exception)
            {
                return null;
            }
        }

        static string me()
        {
            return new storage().getUser().id.ToString();
        }

        public string follow(string user, string page)
        {
            return answer(() => get("mobile/follow.php?user=" + e(user) + "&page=" + e(page)));
        }

        public string unfollow(string user, string page)
        {
            return answer(() => get("mobile/unfollow.php?user=" + e(user) + "&page=" + e(page)));
        }

        /// <summary>
        /// Toggles the crown: the server answers "crowned" or "uncrowned".
        /// </summary>
        public string like_post(string user, string post)
        {
            return answer(() => get("mobile/like.php?user=" + e(user) + "&post=" + e(post)));
        }

        /// <summary>
        /// "200" when the post was deleted, otherwise the reason.
        /// </summary>
        public string delete_post(string post)
        {
            return answer(() => get("mobile/delete_post.php?post=" + e(post)));
        }

        /// <summary>
        /// Ten posts from offset, newest first: type "home" is the stored user's feed, "mypost" the
        /// posts on timeline id. The list ends with a row that has no user_author.
        /// </summary>
        public List<Post> downloadPost(int offset, string type, string id)
        {
            try
            {
                return list<Post>("mobile/posts.php?type=" + e(type) + "&id=" + e(id) + "&offset=" + offset + "&user=" + me());
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Publishes text, and the picture at path when it is set, on the timeline. The answer is
        /// JSON for result.
        /// </summary>
        public string uploadPost(string timeline, string text, string path, string cookie)
        {
            return answer(() => multipart("mobile/upload_post.php?timeline=" + e(timeline), new NameValueCollection { { "text", text ?? "" } }, path, cookie ?? ""));
        }

        /// <summary>
        /// People and pages whose name contains text. The list ends with the row of id 999999.
        /// </summary>
        public List<followers> search_follower(string text)
        {
            try
            {
                return list<followers>("mobile/search.php?q=" + e(text) + "&user=" + me());
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// People the user follows or who follow him, and the pages he follows.
        /// </summary>
        public List<followers> get_followers(string user)
        {
            return list<followers>("mobile/followers.php?user=" + e(user));
        }

        /// <summary>
        /// The pages the stored user administers.
        /// </summary>
        public List<followers> mypages()
        {
            try
            {
                return list<followers>("mobile/mypages.php?user=" + me());
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The post's comments, oldest first. The list ends with the row of id "999999".
        /// </summary>
        public List<comment> get_comment(int post)
        {
            return list<comment>("mobile/comments.php?post=" + post);
        }

        public string post_comment(int post, string text, string user)
        {
            return answer(() => send_form("mobile/comment.php", new NameValueCollection { { "post", post.ToString() }, { "text", text ?? "" }, { "user", user } }));
        }

        /// <summary>
        /// The server's time in unix seconds.
        /// </summary>
        public string getTimestamp()
        {
            return answer(() => get("mobile/timestamp.php"));
        }

        /// <summary>
        /// Sends a text message; the answer is the new message id.
        /// </summary>
        public string sendMessage(string user, string contact, string text)
        {
            return answer(() => send_form("mobile/message.php", new NameValueCollection { { "sender", user }, { "recipient", contact }, { "text", text ?? "" } }));
        }

        /// <summary>
        /// Sends a message with the picture at path; the answer is the new message id.
        /// </summary>
        public string send_message(string path, string text, string user, string contact)
        {
            return answer(() => multipart("mobile/message.php", new NameValueCollection { { "sender", user }, { "recipient", contact }, { "text", text ?? "" } }, path, null));
        }

        /// <summary>
        /// Up to 20 messages between user and contact with an id below last (last "0": the newest).
        /// The list ends with the row of id 9999999.
        /// </summary>
        public List<chat> get_messageOld(string user, string last, string contact)
        {
            return list<chat>("mobile/messages.php?user=" + e(user) + "&contact=" + e(contact) + "&last=" + e(last));
        }

        /// <summary>
        /// The user of the session cookie, or null when the server refuses it.
        /// </summary>
        public user get_user(string cookie)
        {
            try
            {
                using (var web = client())
                {
                    web.Headers[HttpRequestHeader.Cookie] = "session=" + cookie;
                    return JsonConvert.DeserializeObject<user>(web.DownloadString(server + "mobile/user.php"));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
