/*
 * These tests run the device as a separate process through Phone.Run with typed commands. They
 * check the final screen, the toast lines, the exit code and standard error. Afterwards they open
 * the store in the same HOME to see what sign-in saved. Each test takes a new HOME from
 * Phone.NewHome, so no stored user carries over between tests.
 */
using Xunit;

public class SignInTests
{
    [Fact]
    public void Signing_in_stores_the_user_with_password_and_cookie_and_the_next_start_goes_home()
    {
        var home = Phone.NewHome();
        Assert.StartsWith("activity: home_activity", Phone.Run(home, Phone.SignIn("bruno@example.com", "bruno123")).Screen);
        var u = Phone.Store(home).getUser();
        Assert.Equal((2, "Bruno Petit", "bruno123"), (u.id, u.name, u.password));
        Assert.False(string.IsNullOrEmpty(u.cooki));
        // This second run sends no commands and reuses the same HOME, so the user stored by the
        // first run alone must send the start to the home screen.
        Assert.StartsWith("activity: home_activity", Phone.Run(home).Screen);
    }

    [Fact]
    public void An_empty_field_or_a_wrong_password_stays_on_sign_in_with_a_toast()
    {
        var home = Phone.NewHome();
        // The first tap happens before a password is typed, which gives the empty-field toast. The
        // second tap uses a wrong password, and the run ends waiting on text that appears in the
        // second toast.
        var run = Phone.Run(home, "type login_email alice@example.com", "tap login_button",
            "type login_password wrong", "tap login_button", "wait incorrect");
        Assert.Contains("toast: remplissez l e-mail et le mot de passe", run.Output);
        Assert.Contains("toast: e-mail ou mot de passe incorrect", run.Output);
        Assert.StartsWith("activity: login_activity", run.Screen);
        Assert.Null(Phone.Store(home).getUser());
    }

    [Fact]
    public void A_crash_on_the_UI_thread_goes_through_the_apps_handler_and_ends_with_status_1()
    {
        // A pushed message without its payload makes the chat screen add an empty message.
        var run = Phone.Run(Phone.NewHome(), Phone.SignIn().Concat(new[] { "tap home_messages", "wait chat_activity", "push messaging {\"message\":\"x\"}", "screen" }).ToArray());
        // Status 1 from the process, with the exception text in standard error, is the sign that
        // the crash ended the run.
        Assert.Equal(1, run.Code);
        Assert.Contains("NullReferenceException", run.Errors);
        Assert.DoesNotContain("crash:", run.Errors);
    }
}
