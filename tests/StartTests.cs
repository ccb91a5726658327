using Xunit;

public class StartTests
{
    [Fact]
    public void Start_opens_sign_in_without_a_stored_user_and_home_with_one()
    {
        var home = Phone.NewHome();
        Assert.StartsWith("activity: login_activity", Phone.Run(home).Screen);

        Phone.Store(home).insertUser(new prilerel.user { id = 1, name = "Alice Martin", email = "alice@example.com" });
        var run = Phone.Run(home, "screen", "back");
        Assert.StartsWith("activity: home_activity", run.Output);
        // The splash screen has left the stack: back from home leaves no activity.
        Assert.StartsWith("activity: (none)", run.Screen);
    }
}
