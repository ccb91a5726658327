using System.Diagnostics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the device (stubs/device) as its own process with the given HOME and a fresh server
/// stand-in, feeding it commands; and opens the app's store in that HOME from the test itself.
/// </summary>
public static class Phone
{
    public record Result(string Output, string Errors, int Code)
    {
        /// <summary>The screen printed at the end of the run.</summary>
        public string Screen => Output.Substring(Output.LastIndexOf("activity: "));
    }

    public static string NewHome()
    {
        var home = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(home);
        return home;
    }

    public static Result Run(string home, params string[] commands) => Run(home, null, commands);

    /// <summary>The same, with <paramref name="env"/> set for the device (e.g. an unreachable SERVER_URL).</summary>
    public static Result Run(string home, IDictionary<string, string> env, params string[] commands)
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "device.dll"))
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
        };
        start.Environment["HOME"] = home;
        start.Environment.Remove("SERVER_URL");
        foreach (var v in env ?? new Dictionary<string, string>()) start.Environment[v.Key] = v.Value;
        using var p = Process.Start(start);
        var output = p.StandardOutput.ReadToEndAsync();
        var errors = p.StandardError.ReadToEndAsync();
        foreach (var c in commands) p.StandardInput.WriteLine(c);
        p.StandardInput.Close();
        if (!p.WaitForExit(180_000)) { p.Kill(true); throw new TimeoutException(string.Join("; ", commands)); }
        return new Result(output.Result, errors.Result, p.ExitCode);
    }

    /// <summary>The commands that sign a seeded user in through the sign-in screen.</summary>
    public static string[] SignIn(string email = "alice@example.com", string password = "alice123") =>
        new[] { "type login_email " + email, "type login_password " + password, "tap login_button", "wait home_activity" };

    /// <summary>The app's store, kept in <paramref name="home"/> as on the device.</summary>
    public static prilerel.storage Store(string home)
    {
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", home);
        return new prilerel.storage();
    }
}
