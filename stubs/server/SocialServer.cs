// Stand-in for the network's web server: the routes the app calls, answered from the in-memory State.
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

public static class SocialServer
{
    public static WebApplication Build(string[] args) => Build(args, false);

    /// <summary>Starts on a free 127.0.0.1 port in the background, quietly; returns the base URL ending in "/".</summary>
    public static string Start()
    {
        var app = Build(new[] { "--urls", "http://127.0.0.1:0" }, true);
        app.StartAsync().GetAwaiter().GetResult();
        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        return address.TrimEnd('/') + "/";
    }

    static WebApplication Build(string[] args, bool quiet)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        if (quiet)
        {
            builder.Logging.ClearProviders();
            // The host program keeps Ctrl+C and its own console.
            builder.Services.AddSingleton<IHostLifetime, QuietLifetime>();
        }
        var app = builder.Build();
        Map(app, State.Load());
        return app;
    }

    class QuietLifetime : IHostLifetime
    {
        public Task WaitForStartAsync(CancellationToken token) => Task.CompletedTask;
        public Task StopAsync(CancellationToken token) => Task.CompletedTask;
    }

    // Rows as the app's classes read them (Post, followers, comment, chat, user).
    public class PostRow { public int post_id; public string timeline_id, user_author; public long post_time; public string post_content = "", media_id = ""; public int post_likes; public bool crowned; public string comments; }
    public class PlaceRow { public int id; public string name = "", image = "", about = "", type = "", admin_id = ""; public int follows; public bool crowned, followed; }
    public class CommentRow { public string id; public int author_ID; public string comment_author = "", comment_content = ""; public long comment_time; }
    public class MessageRow { public int id, timeline_id, sender_id, recipient_id; public string contactID = "", user_author = "", recipient = "", user_name = "", text = "", media_id = "", time = ""; public long timestamp; public bool sent; }

    static int Int(string value) => int.TryParse(value, out var n) ? n : 0;
    static int Query(HttpRequest r, string name) => Int(r.Query[name]);
    static async Task<IFormCollection> Form(HttpRequest r) => r.HasFormContentType ? await r.ReadFormAsync() : FormCollection.Empty;

    static void Map(WebApplication app, State s)
    {
        var json = new System.Text.Json.JsonSerializerOptions { IncludeFields = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        IResult Json(object value) => Results.Json(value, json);

        string Card(HttpRequest r, int id)   // author of posts: id|name|avatar url
        {
            var u = s.GetUser(id);
            return $"{id}|{u?.name}|{(u == null ? "" : s.MediaUrl(r, u.avatar))}";
        }
        string Contact(HttpRequest r, int id)   // as chat_activity builds it: about|id|name|avatar|email
        {
            var u = s.GetUser(id);
            return $"{u?.about}|{id}|{u?.name}|{(u == null ? "" : s.MediaUrl(r, u.avatar))}|{u?.email}";
        }
        PlaceRow Place(HttpRequest r, int id, int viewer)
        {
            var followed = s.Follows(viewer, id);
            var row = new PlaceRow { id = id, follows = s.FollowerCount(id), crowned = followed, followed = followed };
            var u = s.GetUser(id);
            if (u != null) { row.name = u.name; row.image = s.MediaUrl(r, u.avatar); row.about = u.about; row.type = "user"; row.admin_id = id.ToString(); }
            var p = s.GetPage(id);
            if (p != null) { row.name = p.name; row.image = s.MediaUrl(r, p.image); row.about = p.about; row.type = "page"; row.admin_id = p.admin_id; }
            return row;
        }
        IResult Places(HttpRequest r, IEnumerable<int> ids, int viewer)
        {
            var rows = ids.Select(id => Place(r, id, viewer)).ToList();
            rows.Add(new PlaceRow { id = 999999 });
            return Json(rows);
        }
        PostRow PostOf(HttpRequest r, Post p, int viewer)
        {
            var last = s.comments.Where(c => c.post == p.id).OrderBy(c => c.time).ThenBy(c => c.id).LastOrDefault();
            return new PostRow
            {
                post_id = p.id, timeline_id = p.author.ToString(), user_author = Card(r, p.author), post_time = p.time,
                post_content = p.text ?? "", media_id = s.MediaUrl(r, p.media), post_likes = p.likes.Count, crowned = p.likes.Contains(viewer),
                comments = last == null ? null : $"{s.GetUser(last.author)?.name}|{last.text}|{last.time}",
            };
        }
        int? Session(HttpRequest r) => r.Cookies.TryGetValue("session", out var token) && s.sessions.TryGetValue(token, out var id) ? id : null;

        app.MapPost("/request.php", async (HttpContext ctx) =>
        {
            if (ctx.Request.Query["t"] != "login") return Results.NotFound();
            var form = await Form(ctx.Request);
            lock (s)
            {
                var u = s.users.FirstOrDefault(x => string.Equals(x.email, form["login_id"], StringComparison.OrdinalIgnoreCase) && x.password == form["login_password"]);
                if (u == null) return Results.Text("wrong e-mail or password", statusCode: 403);
                var token = Guid.NewGuid().ToString("N");
                s.sessions[token] = u.id;
                ctx.Response.Cookies.Append("session", token, new CookieOptions { Path = "/" });
                return Results.Text("ok");
            }
        });

        app.MapGet("/mobile/user.php", (HttpRequest r) =>
        {
            lock (s)
            {
                var u = Session(r) is int id ? s.GetUser(id) : null;
                if (u == null) return Results.Text("unknown session", statusCode: 403);
                return Json(new
                {
                    u.id, u.name, u.username, u.email, u.about, u.sex, avatar_id = s.MediaUrl(r, u.avatar), cover_id = "", active = true, type = "user",
                    followers = s.FollowerCount(u.id).ToString(), followings = s.follows.Count(f => f[0] == u.id).ToString(),
                });
            }
        });

        app.MapGet("/mobile/htags.php", (HttpRequest r) =>
        {
            string tag = r.Query["tag"];
            lock (s)
            {
                if (r.Query["type"] == "user")
                    return Results.Text(s.users.FirstOrDefault(u => string.Equals(u.username, tag, StringComparison.OrdinalIgnoreCase))?.name ?? tag ?? "");
                return Results.Text(tag ?? "");
            }
        });

        app.MapGet("/mobile/posts.php", (HttpRequest r) =>
        {
            int user = Query(r, "user"), id = Query(r, "id"), offset = Query(r, "offset");
            string type = r.Query["type"];
            lock (s)
            {
                var chosen = type == "mypost" ? s.posts.Where(p => p.timeline == id)
                    : type == "home" ? s.posts.Where(p => p.timeline == user || s.Follows(user, p.timeline))
                    : Enumerable.Empty<Post>();
                var rows = chosen.OrderByDescending(p => p.time).ThenByDescending(p => p.id).Skip(offset).Take(10).Select(p => PostOf(r, p, user)).ToList();
                rows.Add(new PostRow());
                return Json(rows);
            }
        });

        app.MapGet("/mobile/like.php", (HttpRequest r) =>
        {
            int user = Query(r, "user"), post = Query(r, "post");
            lock (s)
            {
                var p = s.posts.FirstOrDefault(x => x.id == post);
                if (p == null) return Results.Text("post not found");
                if (s.GetUser(user) == null) return Results.Text("unknown user");
                if (p.likes.Remove(user)) return Results.Text("uncrowned");
                p.likes.Add(user);
                return Results.Text("crowned");
            }
        });

        app.MapGet("/mobile/delete_post.php", (HttpRequest r) =>
        {
            int post = Query(r, "post");
            lock (s)
            {
                if (s.posts.RemoveAll(p => p.id == post) == 0) return Results.Text("post not found");
                s.comments.RemoveAll(c => c.post == post);
                return Results.Text("200");
            }
        });

        app.MapGet("/mobile/follow.php", (HttpRequest r) =>
        {
            int user = Query(r, "user"), page = Query(r, "page");
            lock (s)
            {
                if (s.GetUser(user) == null) return Results.Text("unknown user");
                if (s.GetUser(page) == null && s.GetPage(page) == null) return Results.Text("unknown page");
                if (user == page) return Results.Text("you cannot follow yourself");
                if (s.Follows(user, page)) return Results.Text("already followed");
                s.follows.Add(new[] { user, page });
                return Results.Text("inserted");
            }
        });

        app.MapGet("/mobile/unfollow.php", (HttpRequest r) =>
        {
            int user = Query(r, "user"), page = Query(r, "page");
            lock (s)
            {
                if (s.follows.RemoveAll(f => f[0] == user && f[1] == page) == 0) return Results.Text("not followed");
                return Results.Text("deleted");
            }
        });

        app.MapGet("/mobile/mypages.php", (HttpRequest r) =>
        {
            int user = Query(r, "user");
            lock (s)
                return Places(r, s.pages.Where(p => p.admin_id.Split(',').Contains(user.ToString())).Select(p => p.id), user);
        });

        app.MapGet("/mobile/followers.php", (HttpRequest r) =>
        {
            int user = Query(r, "user");
            lock (s)
            {
                var people = s.users.Where(u => u.id != user && (s.Follows(user, u.id) || s.Follows(u.id, user))).Select(u => u.id);
                var pages = s.pages.Where(p => s.Follows(user, p.id)).Select(p => p.id);
                return Places(r, people.Concat(pages), user);
            }
        });

        app.MapGet("/mobile/search.php", (HttpRequest r) =>
        {
            int user = Query(r, "user");
            string q = r.Query["q"].ToString();
            lock (s)
            {
                var people = s.users.Where(u => u.name.Contains(q, StringComparison.OrdinalIgnoreCase)).Select(u => u.id);
                var pages = s.pages.Where(p => p.name.Contains(q, StringComparison.OrdinalIgnoreCase)).Select(p => p.id);
                return Places(r, people.Concat(pages), user);
            }
        });

        app.MapPost("/mobile/upload_post.php", async (HttpRequest r) =>
        {
            var form = await Form(r);
            int timeline = Query(r, "timeline");
            lock (s)
            {
                if (Session(r) is not int author) return Json(new { status = "403" });
                if (s.GetUser(timeline) == null && s.GetPage(timeline) == null) return Json(new { status = "404" });
                var image = form.Files["image"];
                s.posts.Add(new Post { id = s.NextId(s.posts, p => p.id), author = author, timeline = timeline, text = form["text"].ToString(), time = State.Now(), media = image == null ? 0 : s.AddMedia(image) });
                return Json(new { status = "200" });
            }
        });

        app.MapGet("/mobile/comments.php", (HttpRequest r) =>
        {
            int post = Query(r, "post");
            lock (s)
            {
                var rows = s.comments.Where(c => c.post == post).OrderBy(c => c.time).ThenBy(c => c.id)
                    .Select(c => new CommentRow { id = c.id.ToString(), author_ID = c.author, comment_author = s.GetUser(c.author)?.name ?? "", comment_content = c.text, comment_time = c.time }).ToList();
                rows.Add(new CommentRow { id = "999999" });
                return Json(rows);
            }
        });

        app.MapPost("/mobile/comment.php", async (HttpRequest r) =>
        {
            var form = await Form(r);
            int post = Int(form["post"]), user = Int(form["user"]);
            string text = form["text"].ToString();
            lock (s)
            {
                if (!s.posts.Any(p => p.id == post)) return Results.Text("post not found");
                if (s.GetUser(user) == null) return Results.Text("unknown user");
                if (text == "") return Results.Text("empty comment");
                s.comments.Add(new Comment { id = s.NextId(s.comments, c => c.id), post = post, author = user, text = text, time = State.Now() });
                return Results.Text("inserted");
            }
        });

        app.MapGet("/mobile/timestamp.php", () => Results.Text(State.Now().ToString()));

        app.MapPost("/mobile/message.php", async (HttpRequest r) =>
        {
            var form = await Form(r);
            int sender = Int(form["sender"]), recipient = Int(form["recipient"]);
            lock (s)
            {
                if (s.GetUser(sender) == null || s.GetUser(recipient) == null) return Results.Text("unknown user");
                var image = form.Files["image"];
                var m = new Message { id = s.NextId(s.messages, x => x.id), sender = sender, recipient = recipient, text = form["text"].ToString(), time = State.Now(), media = image == null ? 0 : s.AddMedia(image) };
                s.messages.Add(m);
                return Results.Text(m.id.ToString());
            }
        });

        app.MapGet("/mobile/messages.php", (HttpRequest r) =>
        {
            int user = Query(r, "user"), contact = Query(r, "contact"), last = Query(r, "last");
            lock (s)
            {
                var rows = s.messages
                    .Where(m => (m.sender == user && m.recipient == contact || m.sender == contact && m.recipient == user) && (last == 0 || m.id < last))
                    .OrderByDescending(m => m.id).Take(20)
                    .Select(m => new MessageRow
                    {
                        id = m.id, timeline_id = m.sender, sender_id = m.sender, recipient_id = m.recipient, contactID = contact.ToString(),
                        user_author = Contact(r, m.sender), recipient = Contact(r, m.recipient), user_name = s.GetUser(m.sender)?.name ?? "",
                        text = m.text ?? "", media_id = s.MediaUrl(r, m.media), timestamp = m.time, sent = true,
                        time = DateTimeOffset.FromUnixTimeSeconds(m.time).ToLocalTime().ToString("yyyy-MM-dd HH:mm"),
                    }).ToList();
                rows.Add(new MessageRow { id = 9999999 });
                return Json(rows);
            }
        });

        app.MapGet("/media/{name}", (string name) =>
        {
            lock (s)
            {
                var m = s.media.FirstOrDefault(x => x.id == Int(name.Split('.')[0]));
                return m == null ? Results.NotFound() : Results.Bytes(m.bytes, m.type);
            }
        });
    }
}
