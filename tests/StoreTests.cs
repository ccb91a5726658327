/*
 * These tests call storage directly in an empty HOME. They check insert, update and read round
 * trips, together with the result strings the store returns. Pages are inserted either plain or
 * through toMyFollower, and the tests check that get_temples and get_temples2 keep the two apart.
 * The last test checks which tables deleteAll empties and which it keeps.
 */
using prilerel;
using prilerel.model;
using Xunit;

/// <summary>The local store, through storage's own calls, in an empty HOME.</summary>
public class StoreTests
{
    /// <summary>
    /// xUnit builds a new instance for each fact, so this initializer gives every test its own
    /// HOME. Phone.Store sets the process-wide HOME, which is why the assembly attribute turns off
    /// parallel test runs.
    /// </summary>
    readonly storage store = Phone.Store(Phone.NewHome());

    [Fact]
    public void User_contacts_places_and_my_pages_round_trip()
    {
        Assert.Null(store.getUser());
        Assert.Equal("inserted", store.insertUser(new user { id = 1, name = "Alice", email = "a@x", password = "pw", cooki = "c1" }));
        var u = store.getUser();
        Assert.Equal(("Alice", "pw", "c1"), (u.name, u.password, u.cooki));
        u.cooki = "c2";
        Assert.Equal("updated", store.update_user(u));
        Assert.Equal("c2", store.getUser().cooki);

        store.insert_contact(new contact("about", 7, "Bruno", "img", "b@x"));
        Assert.Equal("Bruno", store.getContact("7").name);
        Assert.Null(store.getContact("8"));

        store.insert_temple(new followers { id = 3, name = "Temple", type = "page" });
        // A second insert with id 3 replaces the first instead of adding a row, so one page
        // remains and it carries the later name.
        store.insert_temple(new followers { id = 3, name = "Temple du Jazz", type = "page" });
        Assert.Equal("Temple du Jazz", Assert.Single(store.get_temples()).name);

        // A row converted with toMyFollower is read back only through get_temples2, and
        // get_temples still holds one entry. toFollower brings back the name, admin_id and
        // follows.
        store.insert_temple(new followers { id = 4, name = "Club", admin_id = "2", follows = 5 }.toMyFollower());
        var mine = Assert.Single(store.get_temples2()).toFollower();
        Assert.Equal(("Club", "2", 5), (mine.name, mine.admin_id, mine.follows));
        Assert.Single(store.get_temples());

        Assert.Equal("inserted", store.insert_follower(new followers { id = 9, name = "Carla" }));
        // A follower with a repeated id is not replaced: the result string mentions a constraint,
        // compared without regard to case.
        Assert.Contains("constraint", store.insert_follower(new followers { id = 9, name = "Carla" }), StringComparison.OrdinalIgnoreCase);
    }

    [Fact]
    public void Posts_chats_and_cookies_are_kept_and_deleteAll_clears_only_user_contacts_places_and_chats()
    {
        Assert.Equal("inserted", store.insertPost(new prilerel.Post { post_id = 10, post_content = "a", comments_array = new[] { "x" } }));
        Assert.Equal("inserted", store.insertPost(new prilerel.Post { post_id = 11, post_content = "b" }));
        var p = store.select_Post(10);
        p.post_content = "changed";
        Assert.Equal("updated", store.update_post(p));
        Assert.Equal("changed", store.select_Post(10).post_content);
        // delete takes the selected list of two posts and returns "2,0", after which no post
        // remains.
        Assert.Equal("2,0", store.delete(store.select_all_Post()));
        Assert.Empty(store.select_all_Post());
        // Post 12 stays stored so that the deleteAll check below can show posts survive.
        store.insertPost(new prilerel.Post { post_id = 12 });

        store.insert_chat(new chat { id = 1, contactID = "2", text = "salut" });
        store.insert_chat(new chat { id = 2, contactID = "3", text = "autre" });
        // get_chats(2) matches the contactID "2", so only the first chat is returned.
        Assert.Equal("salut", Assert.Single(store.get_chats(2)).text);

        Assert.Equal("success", store.insert_cookies(new cookies { value = "s1" }));
        // A new cookie replaces the stored one.
        store.insert_cookies(new cookies { value = "s2" });
        Assert.Equal("s2", store.get_cookie().value);

        store.insertUser(new user { id = 1 });
        store.insert_contact(new contact("", 7, "Bruno", "", ""));
        store.insert_temple(new followers { id = 3, name = "Temple" });
        store.insert_temple(new followers { id = 4, name = "Club" }.toMyFollower());
        // After deleteAll the user, contacts, plain pages and chats are gone, while the post, the
        // cookie and the get_temples2 row remain.
        Assert.Equal("deleted", store.deleteAll());
        Assert.Null(store.getUser());
        Assert.Null(store.getContact("7"));
        Assert.Empty(store.get_temples());
        Assert.Empty(store.get_chats());
        Assert.Single(store.select_all_Post());
        Assert.Equal("s2", store.get_cookie().value);
        Assert.Single(store.get_temples2());
    }
}
