/*
 * Tests of the feed, comments, profile and publishing, each a command script run through Phone.
 * Run prepends the sign-in commands. Screens splits the output at each "activity: " header, so
 * s[^1] is the final screen and s[^2] the one before it, usually printed by an explicit "screen"
 * command. Row slices one list entry out by its index marker, and Count counts matches. The last
 * test puts a local HTTP relay between the phone and the test server, so it can fail chosen
 * requests.
 */
using System.Net;
using System.Net.Sockets;
using Xunit;

/// <summary>Home (the feed, publishing), the comments and the profile, on the device.</summary>
public class HomeTests
{
    /// <summary>
    /// Every script here starts signed in; tests that need a different start call Phone.Run
    /// directly.
    /// </summary>
    static Phone.Result Run(string home, params string[] commands) => Phone.Run(home, Phone.SignIn().Concat(commands).ToArray());

    /// <summary>The screens the run printed, the last one at the end.</summary>
    static string[] Screens(Phone.Result run) => run.Output.Split("activity: ").Skip(1).ToArray();

    /// <summary>Row n of the list on the screen, up to the next row.</summary>
    static string Row(string screen, string list, int n)
    {
        // For n = 3 on home_feed, the slice runs from "home_feed[3]:" up to "home_feed[4]:", or to
        // the end of the screen when row 4 is absent.
        int at = screen.IndexOf(list + "[" + n + "]:"), next = screen.IndexOf(list + "[" + (n + 1) + "]:");
        Assert.True(at >= 0, list + "[" + n + "] missing:\n" + screen);
        return next < 0 ? screen.Substring(at) : screen.Substring(at, next - at);
    }

    /// <summary>
    /// Split gives one more piece than there are matches: a text containing the part twice splits
    /// into 3 pieces, giving 2.
    /// </summary>
    static int Count(string text, string part) => text.Split(part).Length - 1;

    [Fact]
    public void Feed_lists_the_seeded_posts_then_the_next_page_on_scroll()
    {
        // Waits until ten rows are listed and prints that screen, then scrolls so the next page
        // loads, and waits for its last post.
        var s = Screens(Run(Phone.NewHome(), "wait home_feed[9]", "screen", "scroll home_feed", "wait Bonjour a tous"));
        // s[^2] is the screen printed before the scroll, holding only the first page.
        var first = s[^2];
        Assert.Contains("item_ho_author: TextView \"Alice Martin\"", Row(first, "home_feed", 0));
        Assert.Contains("\"Qui vient au concert ?\"", Row(first, "home_feed", 0));
        Assert.Contains("\"Couronner ( 1 )\"", Row(first, "home_feed", 3));
        // A tag at the end of the text is replaced by the user's name.
        Assert.Contains("\"Repetition ce soir avec @Bruno Petit\"", Row(first, "home_feed", 8));
        // The first page holds exactly ten posts, rows 0 to 9.
        Assert.DoesNotContain("home_feed[10]", first);
        // The next page comes after the first, once each, and the waiting card is gone.
        Assert.Contains("\"Bienvenue au Club de Lecture.\"", Row(s[^1], "home_feed", 10));
        Assert.Contains("\"Bonjour a tous, premier post !\"", Row(s[^1], "home_feed", 13));
        Assert.DoesNotContain("home_feed[14]", s[^1]);
        // A post from the first page appears once on the final screen, so the next page did not
        // repeat it.
        Assert.Equal(1, Count(s[^1], "\"Qui vient au concert ?\""));
    }

    [Fact]
    public void Comments_show_with_their_tags_and_a_sent_comment_stays_once_after_refresh()
    {
        // Opens the comments of feed row 6 and prints them, then sends a comment with an @[bruno]
        // tag. After the "inserted" answer it pulls to refresh.
        var run = Run(Phone.NewHome(), "wait home_feed[9]", "tap item_ho_content 6", "wait J'y serai #jazz", "screen",
            "type comment_text Viens avec @[bruno] samedi", "tap comment_send", "wait inserted", "refresh comment_refresh");
        var s = Screens(run);
        // s[^2] is the comment screen printed before the send.
        Assert.StartsWith("comment_activity", s[^2]);
        Assert.Contains("post_content: TextView \"Jam session samedi a 20h #jazz\"", s[^2]);
        Assert.Contains("comment_txt: TextView \"J'y serai #jazz\"", Row(s[^2], "comment_recycler", 0));
        // The tag followed by text is replaced by the name, the rest kept.
        var sent = Row(s[^1], "comment_recycler", 1);
        Assert.Contains("comment_name: TextView \"Alice Martin\"", sent);
        Assert.Contains("comment_txt: TextView \"Viens avec @Bruno Petit samedi\"", sent);
        // After the refresh the list holds the seeded comment and the sent one only, with no
        // second copy of the sent one.
        Assert.DoesNotContain("comment_recycler[2]", s[^1]);
        Assert.DoesNotContain("refreshing", s[^1]);
    }

    [Fact]
    public void Tags_after_a_plain_hashtag_several_tags_and_an_empty_tag_show_in_the_feed_and_comments()
    {
        // Publishes a post with a plain hashtag, a tag and an empty tag @[] at the end. It then
        // comments twice on that post: once with two tags, once with an empty tag inside the text.
        var s = Screens(Run(Phone.NewHome(), "wait home_feed[9]", "type desc_pub Ce soir #jazz avec @[bruno] et @[]", "tap publier", "wait Publié",
            "refresh home_refresh", "wait Ce soir", "screen", "tap item_ho_content 7", "wait comment_recycler[0]",
            "type comment_text Samedi #jazz avec @[bruno] et @[alice]", "tap comment_send", "wait inserted",
            "type comment_text Rendez-vous @[] demain", "tap comment_send", "wait inserted", "wait @Alice Martin", "wait Rendez-vous @ demain"));
        // An empty tag at the end of a post becomes a bare "@".
        Assert.Contains("item_ho_content: TextView \"Ce soir #jazz avec @Bruno Petit et @\"", Row(s[^2], "home_feed", 0));
        Assert.Contains("comment_txt: TextView \"Samedi #jazz avec @Bruno Petit et @Alice Martin\"", Row(s[^1], "comment_recycler", 1));
        // An empty tag inside the text also becomes a bare "@", and the words around it are kept.
        Assert.Contains("comment_txt: TextView \"Rendez-vous @ demain\"", Row(s[^1], "comment_recycler", 2));
    }

    [Fact]
    public void Publishing_text_with_a_picked_picture_shows_the_post_with_it_after_refresh()
    {
        var png = Path.Combine(Phone.NewHome(), "photo.png");
        File.WriteAllBytes(png, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAAEUlEQVR42mPQWLwYK2IYWhIAohVbgc/W914AAAAASUVORK5CYII="));
        // The picked picture gets media id 6 from State.NextId, one past the highest seeded media
        // id. The ".png" ending means the upload's content type was image/png, per MediaUrl's
        // switch.
        var run = Run(Phone.NewHome(), "wait home_feed[0]", "type desc_pub Photo avec @[bruno] au parc", "tap image_inputs",
            "pick " + png, "tap publier", "wait Publié", "refresh home_refresh", "wait /media/6.png");
        Assert.Contains("toast: Publié", run.Output);
        var row = Row(run.Screen, "home_feed", 0);
        Assert.Contains("item_ho_author: TextView \"Alice Martin\"", row);
        Assert.Contains("item_ho_content: TextView \"Photo avec @Bruno Petit au parc\"", row);
        // MediaUrl builds the address from the request's own host, so the port changes with each
        // run and is matched with \d+.
        Assert.Matches("item_ho_image: ImageView src=http://127.0.0.1:\\d+/media/6.png", row);
        // A successful publish empties the text box.
        Assert.Contains("desc_pub: EditText \"\"", run.Screen);
    }

    [Fact]
    public void Profile_shows_the_users_own_posts_crowns_and_opens_comments()
    {
        // Opens the profile, crowns its row 0 and prints the screen, then opens the comments of
        // row 1.
        var s = Screens(Run(Phone.NewHome(), "wait home_feed[0]", "tap home_profile", "wait profile_posts[3]", "tap item_ho_crown 0", "screen",
            "tap item_ho_content 1", "wait Elle est superbe !"));
        var profile = s[^2];
        Assert.StartsWith("profile_activity", profile);
        Assert.Contains("profile_name: TextView \"Alice Martin\"", profile);
        Assert.Contains("\"Qui vient au concert ?\"", Row(profile, "profile_posts", 0));
        Assert.Contains("\"Bonjour a tous, premier post !\"", Row(profile, "profile_posts", 3));
        // The profile lists exactly four posts, rows 0 to 3.
        Assert.DoesNotContain("profile_posts[4]", profile);
        // Nor Bruno's posts, nor hers on a page.
        Assert.DoesNotContain("item_ho_author: TextView \"Bruno Petit\"", profile);
        Assert.DoesNotContain("Merci pour le concert", profile);
        // The crown tap on row 0 flips its label to the uncrown form with a count of 1.
        Assert.Contains("item_ho_crown: TextView \"Decouronner ( 1 )\"", Row(profile, "profile_posts", 0));
        Assert.StartsWith("comment_activity", s[^1]);
        Assert.Contains("post_content: TextView \"Nouvelle guitare !\"", s[^1]);
        Assert.Contains("\"Elle est superbe !\"", s[^1]);
    }

    [Fact]
    public void Crowning_twice_restores_the_count_on_the_row_and_on_the_server()
    {
        // The crown request runs on a worker, so the profile is opened twice: the second load
        // comes after the server has the crown.
        var profile = new[] { "tap home_profile", "wait profile_posts[3]", "back", "tap home_profile", "wait profile_posts[3]" };
        // Crowns feed row 3, prints the feed, opens the profile twice and prints it, goes back,
        // taps the crown again and prints the feed, then opens the profile twice more. In order,
        // s[^4] to s[^1] are: feed after the crown, profile, feed after the second tap, final
        // profile.
        var s = Screens(Run(Phone.NewHome(), new[] { "wait home_feed[3]", "tap item_ho_crown 3", "screen" }.Concat(profile)
            .Concat(new[] { "screen", "back", "tap item_ho_crown 3", "screen" }).Concat(profile).ToArray()));
        Assert.Contains("item_ho_crown: TextView \"Decouronner ( 2 )\"", Row(s[^4], "home_feed", 3));
        // Feed row 3 is the same post as profile row 1, so both must show the same count.
        Assert.Contains("item_ho_crown: TextView \"Decouronner ( 2 )\"", Row(s[^3], "profile_posts", 1));
        Assert.Contains("item_ho_crown: TextView \"Couronner ( 1 )\"", Row(s[^2], "home_feed", 3));
        Assert.Contains("item_ho_crown: TextView \"Couronner ( 1 )\"", Row(s[^1], "profile_posts", 1));
    }

    [Fact]
    public void Empty_text_is_refused_and_an_upload_the_server_refuses_fails()
    {
        // The stored password no longer signs in, so the re-login gets no session.
        var home = Phone.NewHome();
        // Starts from this stored user alone: Phone.Run is called without the sign-in commands.
        Phone.Store(home).insertUser(new prilerel.user { id = 1, name = "Alice Martin", email = "alice@example.com", password = "ancien", cooki = "perime" });
        // The first publish has empty text and must be refused on the phone. The second has text
        // and is sent, then fails on the server.
        var run = Phone.Run(home, "wait home_feed[0]", "tap publier", "wait ecrivez", "type desc_pub Texte refuse", "tap publier", "wait echec de publication");
        Assert.Contains("toast: ecrivez au quelque chose avant de publier", run.Output);
        Assert.Contains("toast: echec de publication", run.Output);
        Assert.DoesNotContain("Publié", run.Output);
        // After the failure the button is back to its "Publier" label.
        Assert.Contains("publier: Button \"Publier\"", run.Screen);
        // Nothing was posted, so the text stays to send again.
        Assert.Contains("desc_pub: EditText \"Texte refuse\"", run.Screen);
    }

    [Fact]
    public void A_failed_load_of_more_shows_the_waiting_card_and_a_tap_on_it_retries()
    {
        // The device reaches the server through a relay that fails the first two requests for the
        // second page, as a dropped connection would; a tap on the card's text retries too.
        var server = SocialServer.Start();
        // Port 0 makes the system choose a free port. The port is read and the socket released,
        // and the relay then listens on that port.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var relay = new HttpListener();
        relay.Prefixes.Add("http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/");
        free.Stop();
        relay.Start();
        // Counts down the forced failures; only the relay loop reads and changes it.
        int failures = 2;
        Task.Run(async () =>
        {
            using var http = new HttpClient();
            while (relay.IsListening)
            {
                var c = await relay.GetContextAsync();
                var path = c.Request.Url.PathAndQuery.TrimStart('/');
                try
                {
                    // The second page is requested with offset=10. The first check sees 2 and the
                    // second sees 1, so both fail; from the third on the counter is 0 and the
                    // request passes.
                    if (path.Contains("offset=10") && failures-- > 0) throw new HttpRequestException();
                    // Other requests are forwarded to the test server by path and query, and its
                    // body is copied back.
                    await c.Response.OutputStream.WriteAsync(await http.GetByteArrayAsync(server + path));
                }
                catch (Exception) { c.Response.StatusCode = 500; }
                c.Response.Close();
            }
        });
        var home = Phone.NewHome();
        Phone.Store(home).insertUser(new prilerel.user { id = 1, name = "Alice Martin", email = "alice@example.com" });
        // SERVER_URL sends every request of the phone through the relay.
        var env = new Dictionary<string, string> { ["SERVER_URL"] = relay.Prefixes.First() };
        // The scroll fails and shows the card. A tap on its text fails again and shows the card
        // again. A tap on the row itself then loads the page.
        var s = Screens(Phone.Run(home, env, "wait home_feed[9]", "scroll home_feed", "wait Touchez pour reessayer", "screen",
            "tap allert_text2 10", "wait Touchez pour reessayer", "tap home_feed 10", "wait Bonjour a tous"));
        relay.Close();
        // s[^2] is the card printed after the first failure.
        var card = Row(s[^2], "home_feed", 10);
        Assert.Contains("allert_text1: TextView \"Echec du chargement\"", card);
        Assert.Contains("allert_text2: TextView \"Touchez pour reessayer\"", card);
        Assert.Contains("\"Bienvenue au Club de Lecture.\"", Row(s[^1], "home_feed", 10));
        Assert.Contains("\"Bonjour a tous, premier post !\"", Row(s[^1], "home_feed", 13));
        // The retried page fills rows 10 to 13, and the card takes no row of its own.
        Assert.DoesNotContain("home_feed[14]", s[^1]);
    }
}
