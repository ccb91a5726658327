/*
 * Tests of the chat screen, each driven by a script of commands through Phone.Run on a fresh phone
 * home folder. Afterwards each test checks the final printed screen (run.Screen), the run's output
 * or the phone's store. Conversation fills a store before the run with user 1, one contact and one
 * sent chat of id 50, so a test can tell stored rows from fetched or pushed ones. Row cuts out a
 * single message from the screen text, so that checks on its sent or pending marks cannot match a
 * neighbouring message.
 */
using prilerel;
using Xunit;

/// <summary>Messages (chat_activity, chat_adapter, broadcast), opened from home's messages button.</summary>
public class ChatTests
{
    /// <summary>
    /// Finds the first sender_comment whose text is exactly the given text, then steps back to the
    /// chat_layout entry that contains it. The slice stops at the next chat_layout entry. For the
    /// last message there is no next entry, so the slice stops at the first image_message: after
    /// it, and the screen must show one.
    /// </summary>
    static string Row(string screen, string text)
    {
        int at = screen.IndexOf("sender_comment: TextView \"" + text + "\"");
        Assert.True(at >= 0, text + " is not shown");
        at = screen.LastIndexOf("chat_layout[", at);
        int end = screen.IndexOf("chat_layout[", at + 1);
        return screen.Substring(at, (end < 0 ? screen.IndexOf("image_message:", at) : end) - at);
    }

    /// <summary>A phone with Alice signed in, a stored contact and one stored message with it.</summary>
    static string Conversation(int contact, string name, string text)
    {
        var home = Phone.NewHome();
        var store = Phone.Store(home);
        // Stores user id 1 and contact 2 or 77 under its numeric id; the chat's contactID carries
        // the same id as a string, as get_chats and getContact read it back.
        store.insertUser(new user { id = 1, name = "Alice Martin", email = "alice@example.com" });
        store.insert_contact(new contact("", contact, name, "", ""));
        store.insert_chat(new chat { id = 50, contactID = contact.ToString(), timeline_id = 1, recipient_id = contact, text = text, time = "hier", sent = true });
        return home;
    }

    [Fact]
    public void Picking_a_contact_and_sending_a_text_shows_it_sent_and_stores_it()
    {
        var home = Phone.NewHome();
        // The first send comes before any contact is picked and must be refused with the
        // "selectionner" notice. Only after the first search result is tapped is the second send
        // expected to reach the server and come back marked sent.
        var run = Phone.Run(home, Phone.SignIn().Concat(new[] {
            "tap home_messages",
            // No contact yet: nothing goes out.
            "type text Perdu", "tap sendbutton", "wait selectionner d abord un contact",
            "tap selectcontact", "refresh search_swip", "wait Bruno Petit", "tap follow_name 0",
            "type text Bonjour", "tap sendbutton", "wait notif_img",
        }).ToArray());

        Assert.Equal(0, run.Code);
        Assert.Contains("title: TextView \"Bruno Petit\"", run.Screen);
        // The closing quote limits the match to a shown value, so it proves the refused text left
        // no row on screen.
        Assert.DoesNotContain("Perdu\"", run.Screen);
        var row = Row(run.Screen, "Bonjour");
        // A confirmed send shows the notif_img mark and no longer shows the notif_progress
        // spinner.
        Assert.Contains("notif_img", row);
        Assert.DoesNotContain("notif_progress", row);

        var store = Phone.Store(home);
        var c = Assert.Single(store.get_chats());
        // The stored row is tied to the picked contact ("2") and to timeline 1, the signed-in
        // user's own id.
        Assert.Equal(("Bonjour", "2", 1, true), (c.text, c.contactID, c.timeline_id, c.sent));
        // Ids 1 to 5 belong to the server's seeded messages (see the third test's store), so a
        // larger id means the stored row took the id the server assigned.
        Assert.True(c.id > 5, "the server's id: " + c.id);
        Assert.Equal("Bruno Petit", store.getContact("2").name);
    }

    [Fact]
    public void A_picked_contact_with_nothing_stored_gets_its_history_on_refresh()
    {
        // Nothing is stored for the picked contact, so the history can only come from the pull on
        // refresh_layout_news.
        var run = Phone.Run(Phone.NewHome(), Phone.SignIn().Concat(new[] {
            "tap home_messages", "tap selectcontact", "refresh search_swip", "wait Bruno Petit", "tap follow_name 0",
            "refresh refresh_layout_news", "wait Super, a samedi !",
        }).ToArray());

        Assert.Equal(0, run.Code);
        var s = run.Screen;
        Assert.True(s.IndexOf("Salut Bruno") < s.IndexOf("Super, a samedi !"));
        // No "refreshing" left on screen means the pull's spinner was stopped once the history
        // arrived.
        Assert.DoesNotContain("refreshing", s);
    }

    [Fact]
    public void A_stored_conversation_gets_older_messages_above_it_and_pushed_ones_below()
    {
        var home = Conversation(2, "Bruno Petit", "Bonjour");
        var push = "{\"message\":\"Nouveau message\",\"title\":\"Bruno Petit\",\"payload\":"
            + "{\"id\":51,\"timeline_id\":2,\"contactID\":\"2\",\"text\":\"Tu es la ?\",\"time\":\"maintenant\",\"sent\":true}}";
        var other = "{\"message\":\"Nouveau message\",\"title\":\"Zoe\",\"payload\":"
            + "{\"id\":52,\"timeline_id\":9,\"contactID\":\"9\",\"text\":\"Autre conversation\",\"time\":\"maintenant\",\"sent\":true}}";
        // The push for timeline 9 arrives before the refresh and the one for this contact after
        // it. The final screen must list only this contact's messages, in time order.
        var run = Phone.Run(home, "wait home_activity", "tap home_messages", "wait Salut Bruno",
            "push messaging " + other, "refresh refresh_layout_news", "push messaging " + push, "wait Tu es la ?");

        Assert.Equal(0, run.Code);
        var s = run.Screen;
        Assert.Contains("title: TextView \"Bruno Petit\"", s);
        string[] order = { "Salut Bruno, ca va ?", "Tres bien et toi ?", "Super, a samedi !", "Bonjour", "Tu es la ?" };
        var at = order.Select(t => s.IndexOf("\"" + t + "\"")).ToList();
        // Each message's position on screen must rise from one to the next: fetched history above
        // the stored "Bonjour", and the pushed message below it.
        Assert.Equal(at.OrderBy(i => i), at);
        Assert.DoesNotContain(-1, at);
        Assert.DoesNotContain("Autre conversation", s);
        // The refresh found nothing older and listed nothing twice.
        Assert.Equal(s.IndexOf("Salut Bruno"), s.LastIndexOf("Salut Bruno"));
        // The store ends with the five fetched messages plus the stored 50. Neither pushed message
        // (51, 52) is written to the store.
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 50 }, Phone.Store(home).get_chats().Select(c => c.id).OrderBy(i => i));
    }

    [Fact]
    public void Sends_the_server_refuses_stay_unsent_and_unstored()
    {
        // A stored conversation with an account the server does not know.
        var home = Conversation(77, "Zoe Ancienne", "Tu es la ?");
        // A separate fresh home folder serves only as a place to write the picture file that the
        // run will pick.
        var png = Path.Combine(Phone.NewHome(), "photo.png");
        File.WriteAllBytes(png, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAAEUlEQVR42mPQWLwYK2IYWhIAohVbgc/W914AAAAASUVORK5CYII="));
        // Two sends to contact 77: one text alone, then a picked picture with text. The run waits
        // for the server's "unknown user" answer.
        var run = Phone.Run(home, "wait home_activity", "tap home_messages", "wait Zoe Ancienne",
            "type text Allo", "tap sendbutton",
            "tap image_message", "pick " + png, "type text Une photo", "tap sendbutton", "wait unknown user");

        Assert.Equal(0, run.Code);
        Assert.DoesNotContain("timeout", run.Output);
        foreach (var text in new[] { "Allo", "Une photo" })
        {
            var row = Row(run.Screen, text);
            // Each refused message keeps its pending spinner and never gets the sent mark.
            Assert.Contains("notif_progress", row);
            Assert.DoesNotContain("notif_img", row);
            // Its own time, not the stored message's.
            Assert.DoesNotContain("hier", row);
        }
        Assert.Contains("sender_avatar", Row(run.Screen, "Une photo"));
        // Neither refused send was stored; only the chat written by Conversation remains.
        Assert.Equal(new[] { 50 }, Phone.Store(home).get_chats().Select(c => c.id));
    }
}
