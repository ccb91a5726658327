// Stand-in for the network's web server: its in-memory state, loaded from the embedded seed.json.
using System.Text.Json;

public class User { public int id; public string email, password, username, name, about, sex; public int avatar; }
public class Page { public int id; public string name, about, admin_id; public int image; }
public class Post { public int id, author, timeline, media; public string text; public long ago, time; public List<int> likes = new(); }
public class Comment { public int id, post, author; public string text; public long ago, time; }
public class Message { public int id, sender, recipient, media; public string text; public long ago, time; }
public class Media { public int id; public string type, data; public byte[] bytes; }

/// <summary>Everything the server knows. Callers lock on it around each request.</summary>
public class State
{
    public List<User> users = new();
    public List<Page> pages = new();
    public List<int[]> follows = new();   // [follower user id, followed timeline id]
    public List<Post> posts = new();
    public List<Comment> comments = new();
    public List<Message> messages = new();
    public List<Media> media = new();
    public Dictionary<string, int> sessions = new();

    /// <summary>Reads seed.json; each seeded "ago" (seconds) becomes a time relative to now.</summary>
    public static State Load()
    {
        using var stream = typeof(State).Assembly.GetManifestResourceStream("seed.json");
        var state = JsonSerializer.Deserialize<State>(stream, new JsonSerializerOptions { IncludeFields = true });
        var now = Now();
        foreach (var p in state.posts) p.time = now - p.ago;
        foreach (var c in state.comments) c.time = now - c.ago;
        foreach (var m in state.messages) m.time = now - m.ago;
        foreach (var m in state.media) m.bytes = Convert.FromBase64String(m.data);
        return state;
    }

    public static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    public User GetUser(int id) => users.FirstOrDefault(u => u.id == id);
    public Page GetPage(int id) => pages.FirstOrDefault(p => p.id == id);
    public bool Follows(int user, int timeline) => follows.Any(f => f[0] == user && f[1] == timeline);
    public int FollowerCount(int timeline) => follows.Count(f => f[1] == timeline);
    public int NextId<T>(List<T> list, Func<T, int> id) => list.Count == 0 ? 1 : list.Max(id) + 1;

    public int AddMedia(IFormFile file)
    {
        using var copy = new MemoryStream();
        file.CopyTo(copy);
        var m = new Media { id = NextId(media, x => x.id), type = string.IsNullOrEmpty(file.ContentType) ? "image/jpeg" : file.ContentType, bytes = copy.ToArray() };
        media.Add(m);
        return m.id;
    }

    /// <summary>Absolute URL of a picture on this server, built from the request's own address; "" for none.</summary>
    public string MediaUrl(HttpRequest request, int id)
    {
        var m = media.FirstOrDefault(x => x.id == id);
        if (m == null) return "";
        var ext = m.type switch { "image/png" => ".png", "image/gif" => ".gif", _ => ".jpg" };
        return $"{request.Scheme}://{request.Host}/media/{m.id}{ext}";
    }
}
