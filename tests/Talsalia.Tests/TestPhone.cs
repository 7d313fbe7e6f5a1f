using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using StandIns;
using TalsaliaHost;
using TalsaliaServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A phone with the app started on it as the host starts it, its settings in a folder of its own,
/// and the back end's replacement in-process on a free port; driven by a user's taps and typing.
/// </summary>
public sealed class TestPhone : IDisposable
{
    public readonly Server Server;
    public readonly Host Host;
    public readonly string SettingsDir;
    readonly bool ownServer;

    /// <summary>A new phone; pass the server and settings of an earlier one to start the app again on it.</summary>
    public TestPhone(Server server = null, string settingsDir = null, bool noServer = false)
    {
        SettingsDir = settingsDir ?? Path.Combine(Path.GetTempPath(), "talsalia-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("TALSALIA_SETTINGS_DIR", SettingsDir);
        lock (Phone.Dialogs) Phone.Dialogs.Clear();
        lock (Phone.Log) Phone.Log.Clear();
        Phone.NextPhoto = null;
        Phone.Permissions.Remove("Photos");
        Phone.Loading = null;
        Phone.GpsEnabled = true;
        Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync().Wait();
        string url = "http://127.0.0.1:" + Server.FreePort();
        if (server == null && !noServer)
        {
            server = new Server(url);
            server.Start();
            ownServer = true;
        }
        Server = server;
        Host = new Host((server == null ? url : ServerUrl(server)) + "/serverlist.json");
    }

    static string ServerUrl(Server server) => (string)typeof(Server).GetField("baseUrl", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(server);

    public void Dispose()
    {
        if (ownServer)
            Server.Dispose();
    }

    public Screen Screen => Host.Show();

    /// <summary>Waits until the screen shows an element whose text contains the given text.</summary>
    public Screen WaitFor(string text, int timeoutMs = 20000) => WaitUntil(s => Index(s, text) >= 0, "a screen showing \"" + text + "\"", timeoutMs);

    public Screen WaitUntil(Func<Screen, bool> condition, string what, int timeoutMs = 20000)
    {
        var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        Screen screen;
        while (!condition(screen = Host.Show()))
        {
            if (DateTime.UtcNow > until)
                throw new Xunit.Sdk.XunitException("Waited for " + what + "; the screen is:\n" + screen + "\nthe phone reported:\n" + string.Join("\n", Reports()));
            Thread.Sleep(50);
        }
        return screen;
    }

    static int Index(Screen s, string text) => s.Items.FindIndex(i => i.Text.Contains(text));

    /// <summary>Gives a command on the element showing the text, e.g. Do("tap", "Log in").</summary>
    public void Do(string verb, string text, string argument = null)
    {
        WaitFor(text);
        Host.Settle();
        int i = Index(WaitFor(text), text);
        Assert.Null(Host.Do(verb + " " + (i + 1) + (argument == null ? "" : " " + argument)));
    }

    public void Tap(string text) => Do("tap", text);
    public void Type(string field, string value) => Do("type", field, value);

    /// <summary>Answers the dialog that shows (or will show) the given text with a choice or typed text.</summary>
    public void Answer(string asking, string answer)
    {
        var until = DateTime.UtcNow.AddSeconds(20);
        while (!Phone.Dialogs.ToList().Any(d => (d.Title + " " + d.Message + " " + string.Join(" ", d.Choices)).Contains(asking)))
        {
            if (DateTime.UtcNow > until)
                throw new Xunit.Sdk.XunitException("No dialog asking \"" + asking + "\"; the phone reported:\n" + string.Join("\n", Reports()));
            Thread.Sleep(50);
        }
        Assert.Null(Host.Do(answer));
    }

    public string[] Reports() { lock (Phone.Log) return Phone.Log.ToArray(); }

    /// <summary>Waits until the phone has reported a line containing the text (an alert, a sound, ...).</summary>
    public string WaitForReport(string text, int timeoutMs = 20000)
    {
        var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        string line;
        while ((line = Reports().FirstOrDefault(l => l.Contains(text))) == null)
        {
            if (DateTime.UtcNow > until)
                throw new Xunit.Sdk.XunitException("The phone did not report \"" + text + "\"; it reported:\n" + string.Join("\n", Reports()) + "\nthe screen is:\n" + Screen);
            Thread.Sleep(50);
        }
        return line;
    }

    /// <summary>
    /// First start in English at the given position, then a new account registered and activated
    /// with the code from its SMS; ends on the checkpoint tabs.
    /// </summary>
    public TestPhone RegisterAndLogIn(string phone = "41234567", string name = "Ola Nordmann", string password = "hemmelig", double lat = 59.9139, double lon = 10.7522)
    {
        Assert.Null(Host.Do(FormattableString.Invariant($"gps {lat} {lon}")));
        WaitForReport("collects location data");
        Tap("english.png");
        Tap("New account");
        Type("Your name", name);
        Type("Phone number", phone);
        Type("(Password)", password);
        Type("Repeat password", password);
        Tap("Register");
        WaitFor("Activation code from SMS");
        Type("Activation code from SMS", SmsCode(phone));
        Tap("Activate");
        WaitFor("tab: Checkpoints");
        return this;
    }

    /// <summary>
    /// The user redeems a premium coupon the test put into the server's state, and the app starts
    /// again on the same phone: premium reaches the app only with the next login.
    /// </summary>
    public TestPhone WithPremium()
    {
        Server.State.AddCoupon("PREMIUM30", CouponKind.PREMIUM, 30, 1);
        Tap("settings2.png");
        Tap("Premium subscription");
        Tap("I have a code");
        Type("Enter code", "PREMIUM30");
        Tap("Redeem");
        WaitForReport("Premium is valid until");
        var again = new TestPhone(Server, SettingsDir);
        again.WaitFor("tab: Checkpoints");
        return again;
    }

    /// <summary>A checkpoint another driver reported there, in the server's state; last seen the given minutes ago.</summary>
    internal Checkpoint AddCheckpoint(double lat, double lon, string message, int type = 1, int minutesAgo = 0, int limit = 0, string photo = "")
    {
        var state = Server.State;
        lock (state.Lock)
        {
            var seen = DateTime.UtcNow.AddMinutes(-minutesAgo);
            var k = new Checkpoint
            {
                Id = state.NextCheckpointId++, TypeId = type, Lat = lat, Lon = lon, Message = message, Created = seen, LastSighting = seen,
                Municipality = state.NearestMunicipality(lat, lon, State.MunicipalityMaxKm), SpeedLimit = limit, Photo = photo, EverConfirmed = minutesAgo > 0,
            };
            state.Checkpoints[k.Id] = k;
            return k;
        }
    }

    /// <summary>The code in the last SMS the server sent to this number.</summary>
    public string SmsCode(string phone) => Regex.Match(Server.SmsLog.Last(l => l.Contains(phone + ":")), @"(\d+)$").Groups[1].Value;
}
