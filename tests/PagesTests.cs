/*
 * Tests of the list of pages the user administers, the page screen with its publish dialog, and
 * search. As builds a script that signs in with the given account before the commands. Alice does
 * the same for the account that administers the page used here. OpenMyPage opens that page from a
 * refreshed list. Several tests fill the phone's store first, either to see what the app shows
 * without the server or to make its requests fail.
 */
using prilerel;
using Xunit;

/// <summary>My pages, the page screen with its publish dialog, and the search dialog.</summary>
public class PagesTests
{
    /// <summary>
    /// Prepends the sign-in for the given account to the commands.
    /// </summary>
    static string[] As(string email, string password, params string[] commands) => Phone.SignIn(email, password).Concat(commands).ToArray();
    static string[] Alice(params string[] commands) => As("alice@example.com", "alice123", commands);
    /// <summary>
    /// Refreshes the list so the page comes from the server, then opens its first row and waits for
    /// one of the page's posts.
    /// </summary>
    static readonly string[] OpenMyPage = { "tap home_pages", "refresh mySwipeRefresh", "wait Temple du Jazz", "tap follow_name 0", "wait Bienvenue au Temple du Jazz." };

    [Fact]
    public void My_pages_lists_the_admins_page_after_a_refresh_and_again_from_the_store()
    {
        var home = Phone.NewHome();
        // The run ends on the list screen itself, so run.Screen is that list after the refresh.
        var run = Phone.Run(home, Alice("tap home_pages", "refresh mySwipeRefresh", "wait Temple du Jazz"));
        Assert.StartsWith("activity: temple_activity", run.Screen);
        Assert.Contains("recyclePages[0]:", run.Screen);
        Assert.Contains("follow_name: TextView \"Temple du Jazz\"", run.Screen);
        // The account administers a single page on the server.
        Assert.DoesNotContain("recyclePages[1]:", run.Screen);
        Assert.DoesNotContain("refreshing", run.Screen);

        // Same phone, no refresh: the page comes from the store, and a tap on it opens it.
        run = Phone.Run(home, "tap home_pages", "screen", "tap follow_name 0", "wait Bienvenue au Temple du Jazz.");
        // Split index 1 is the first printed screen, taken before any tap and with no refresh, so
        // the row came from the store.
        Assert.Contains("follow_name: TextView \"Temple du Jazz\"", run.Output.Split("activity: ")[1]);
        Assert.StartsWith("activity: temple_activity_detail", run.Screen);
        Assert.Contains("toolbar1: Toolbar \"Temple du Jazz\"", run.Screen);
    }

    [Fact]
    public void My_pages_shows_a_stored_page_of_id_zero_and_a_refresh_drops_the_pages_no_longer_listed()
    {
        // Chloe administers no page on the server; her store still lists two, one of id 0.
        var home = Phone.NewHome();
        var store = Phone.Store(home);
        // User 9 becomes the phone's user, and two pages with admin 9 are stored; one of them has
        // id 0.
        store.insertUser(new user { id = 9, name = "Chloe", email = "chloe@example.com" });
        store.insert_temple(new followers { id = 0, name = "Atelier", type = "page", admin_id = "9" }.toMyFollower());
        store.insert_temple(new followers { id = 4, name = "Club de Lecture", type = "page", admin_id = "9" }.toMyFollower());
        // A refresh that lists no page brings nothing to wait for: a second pull gives the first time to land.
        var run = Phone.Run(home, "tap home_pages", "screen", "refresh mySwipeRefresh", "refresh mySwipeRefresh");
        Assert.Equal(0, run.Code);
        // The first screen, printed before the refresh, shows the stored page with id 0.
        Assert.Contains("follow_name: TextView \"Atelier\"", run.Output.Split("activity: ")[1]);
        Assert.StartsWith("activity: temple_activity", run.Screen);
        // The server lists no page for user 9, so after the refresh the list is empty and both
        // stored pages are gone.
        Assert.DoesNotContain("recyclePages[0]", run.Screen);
    }

    [Fact]
    public void The_page_screen_shows_its_posts_crowns_publishes_deletes_and_opens_comments()
    {
        // In order, the script crowns a post, uncrowns and recrowns the page, publishes through
        // the page's button, refreshes, deletes row 0 through the dialog, and opens the comments
        // of the new row 0.
        var run = Phone.Run(Phone.NewHome(), Alice(OpenMyPage.Concat(new[] {
            "screen",
            "tap item_ho_crown 1", "wait Decouronner ( 2 )",
            "tap fab_crown", "wait Couronner (0)", "screen",
            "tap fab_crown", "wait Decouronner (1)",
            "tap fab", "type desc_pub Concert vendredi", "tap publier", "wait Concert vendredi",
            "refresh temple_refresh", "screen",
            "tap item_ho_desc 0", "answer Supprimer", "wait supprimer", "screen",
            "tap item_ho_content 0", "wait comment_activity" }).ToArray()));
        // Piece 1 is the opened page, piece 2 the uncrowned page, piece 3 the page after
        // publishing and refresh, and piece 4 the page after the delete.
        var screens = run.Output.Split("activity: ");
        // The page's three posts, and no post of another timeline.
        var page = screens[1];
        Assert.StartsWith("temple_activity_detail", page);
        Assert.Contains("temple_name: TextView \"Concerts et jam sessions\"", page);
        // At first the account crowns its own page, and the page has one crown.
        Assert.Contains("fab_crown: TextView \"Decouronner (1)\"", page);
        Assert.Contains("fab: FloatingActionButton", page);
        foreach (var text in new[] { "Merci pour le concert d'hier.", "Jam session samedi a 20h #jazz", "Bienvenue au Temple du Jazz." })
            Assert.Contains("item_ho_content: TextView \"" + text + "\"", page);
        Assert.DoesNotContain("temple_list_posts[3]", page);

        // Uncrowning the page: label and count drop; crowning again brings them back.
        Assert.Contains("fab_crown: TextView \"Couronner (0)\"", screens[2]);
        Assert.Contains("temple_follower_number: TextView \"0\"", screens[2]);
        // Uncrowning the page leaves the post crown from the step before untouched.
        Assert.Contains("item_ho_crown: TextView \"Decouronner ( 2 )\"", screens[2]);
        Assert.Contains("fab_crown: TextView \"Decouronner (1)\"", screens[3]);
        Assert.Contains("temple_follower_number: TextView \"1\"", screens[3]);

        // The post published through the page's button shows once the dialog closes.
        Assert.Contains("toast: Publié", run.Output);
        // The publish dialog has closed by the time the page is printed again.
        Assert.DoesNotContain("dialog:", screens[3]);
        Assert.Contains("item_ho_content: TextView \"Concert vendredi\"", screens[3]);
        Assert.DoesNotContain("refreshing", screens[3]);

        // Her own post is deleted through the dialog.
        Assert.Contains("toast: le post a été supprimer", run.Output);
        // The deleted post is gone and the newly published one remains.
        Assert.DoesNotContain("Merci pour le concert d'hier.", screens[4]);
        Assert.Contains("Concert vendredi", screens[4]);

        Assert.StartsWith("activity: comment_activity", run.Screen);
        // After the delete, row 0 opens the comments of the page's next post.
        Assert.Contains("post_content: TextView \"Jam session samedi a 20h #jazz\"", run.Screen);
    }

    [Fact]
    public void A_publish_the_server_refuses_keeps_the_dialog_and_its_text()
    {
        // The stored password no longer signs in, so the upload goes with the old, unknown session.
        var home = Phone.NewHome();
        // This stored user is the only start: OpenMyPage carries no sign-in commands.
        Phone.Store(home).insertUser(new user { id = 1, name = "Alice Martin", email = "alice@example.com", password = "ancien", cooki = "perime" });
        var run = Phone.Run(home, OpenMyPage.Concat(new[] { "tap fab", "type desc_pub Concert vendredi", "tap publier", "wait echec de publication" }).ToArray());
        // After the refusal the dialog stays open and keeps the typed text to send again.
        Assert.Contains("dialog: publication_fragment_dialog", run.Screen);
        Assert.Contains("desc_pub: EditText \"Concert vendredi\"", run.Screen);
        Assert.DoesNotContain("Publié", run.Output);
    }

    [Fact]
    public void Unfollowing_from_my_pages_keeps_the_row_followed_when_the_reply_is_not_deleted()
    {
        // The page is uncrowned on its screen, so my pages' row still says followed and the server
        // answers "not followed": the row must stay followed, so the second tap unfollows again.
        var run = Phone.Run(Phone.NewHome(), Alice(OpenMyPage.Concat(new[] {
            "tap fab_crown", "wait Couronner (0)", "back", "wait recyclePages[0]",
            "tap follow_btn 0", "wait not followed", "tap follow_btn 0", "wait not followed" }).ToArray()));
        // Both taps sent an unfollow request, and the server answered "not followed" each time.
        Assert.Equal(2, run.Output.Split("toast: not followed").Length - 1);
        Assert.DoesNotContain("timeout:", run.Output);
        Assert.StartsWith("activity: temple_activity", run.Screen);
        // The row keeps the page in the list after both answers.
        Assert.Contains("follow_name: TextView \"Temple du Jazz\"", run.Screen);
    }

    [Fact]
    public void On_another_admins_page_there_is_no_publish_button_and_no_delete_of_others_posts()
    {
        // Opens a page found by search that another account administers, taps a post's description
        // and prints the screen.
        var run = Phone.Run(Phone.NewHome(), Alice("tap home_search", "type search_text lect", "wait Club de Lecture",
            "tap follow_name 0", "wait Bienvenue au Club de Lecture.", "tap item_ho_desc 0", "screen"));
        Assert.StartsWith("activity: temple_activity_detail", run.Screen);
        Assert.Contains("toolbar1: Toolbar \"Club de Lecture\"", run.Screen);
        // Neither the publish button nor the delete dialog appears on another admin's page.
        Assert.DoesNotContain("fab:", run.Screen);
        Assert.DoesNotContain("dialog:", run.Screen);
    }

    [Fact]
    public void Search_finds_a_page_by_part_of_its_name_opens_it_and_following_it_stores_it()
    {
        var home = Phone.NewHome();
        // Signs in as a second account, refreshes the search list, filters it by "jazz" and
        // follows the first result. It then opens the page and taps its crown twice.
        var run = Phone.Run(home, As("bruno@example.com", "bruno123", "tap home_search", "refresh search_swip", "wait search_recycle[0]",
            "screen", "type search_text jazz", "wait Temple du Jazz", "tap follow_btn 0", "wait inserted",
            "tap follow_name 0", "wait Jam session", "tap fab_crown", "wait already followed", "tap fab_crown", "wait already followed"));
        // The refresh lists the people Bruno follows or is followed by, not the pages.
        var search = run.Output.Split("activity: ")[1];
        // The refresh lists people only; the Club de Lecture page is absent.
        Assert.Contains("follow_name: TextView \"Alice Martin\"", search);
        Assert.DoesNotContain("follow_name: TextView \"Club de Lecture\"", search);
        Assert.Contains("toast: inserted", run.Output);
        Assert.StartsWith("activity: temple_activity_detail", run.Screen);
        Assert.Contains("toolbar1: Toolbar \"Temple du Jazz\"", run.Screen);
        Assert.DoesNotContain("fab:", run.Screen);
        // The page's row still says not followed, so crowning it is refused; the crown stays off and
        // the second tap asks to follow again.
        Assert.Equal(2, run.Output.Split("toast: already followed").Length - 1);
        Assert.DoesNotContain("timeout:", run.Output);
        Assert.Contains("img_crown: ImageButton src=@drawable/decrowned", run.Screen);
        // Following from search stored the page; user 1 is in the store as well.
        var stored = Phone.Store(home).getFollowers();
        Assert.Contains(stored, f => f.id == 1 && f.name == "Alice Martin");
        Assert.Contains(stored, f => f.id == 3 && f.name == "Temple du Jazz" && f.type == "page");
    }

    [Fact]
    public void Search_with_the_server_gone_lists_and_filters_the_stored_people_and_pages()
    {
        var home = Phone.NewHome();
        var store = Phone.Store(home);
        store.insertUser(new user { id = 2, name = "Bruno Petit", email = "bruno@example.com" });
        store.insert_follower(new followers { id = 1, name = "Alice Martin", type = "user", admin_id = "1" });
        store.insert_follower(new followers { id = 3, name = "Temple du Jazz", about = "Concerts", type = "page", admin_id = "1", follows = 1 });
        // Points the app at a loopback address where no test server runs, so every request fails.
        var gone = new Dictionary<string, string> { ["SERVER_URL"] = "http://127.0.0.1:9/" };
        var run = Phone.Run(home, gone, "tap home_search", "screen", "type search_text JAZ", "wait Temple du Jazz", "screen",
            "tap follow_name 0", "wait temple_activity_detail");
        var screens = run.Output.Split("activity: ");
        // Before any typing, the stored person is listed and the stored page is not.
        Assert.Contains("follow_name: TextView \"Alice Martin\"", screens[1]);
        Assert.DoesNotContain("Temple du Jazz", screens[1]);
        // The filter "JAZ" matches the page's name regardless of case, and hides the person.
        Assert.Contains("search_recycle[0]:", screens[2]);
        Assert.Contains("follow_name: TextView \"Temple du Jazz\"", screens[2]);
        Assert.DoesNotContain("Alice Martin", screens[2]);
        Assert.StartsWith("activity: temple_activity_detail", run.Screen);
        // Opened with no server, the page shows the crown count stored with it (follows = 1).
        Assert.Contains("fab_crown: TextView \"Couronner (1)\"", run.Screen);
    }
}
