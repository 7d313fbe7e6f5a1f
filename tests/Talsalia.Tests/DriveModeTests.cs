/*
 * Drives a simulated phone through map mode and checks what appears on its screen and in its
 * report log. Each test starts map mode through the menu, the free-trial offer and the
 * background-location question, then feeds GPS fixes through the host's "gps" command. Map-mode
 * state lives in statics: Globals.kart_modus_running and a private static demo timer in
 * DriveModeSystem. Dispose therefore resets both after each test. A second TestPhone built on the
 * same server and settings directory stands for a restart of the app. The last theory calls the
 * fine lookup directly, filling it from the server state's country-0 fine table.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using StandIns;
using Talsalia;
using Talsalia.Systemer.KartModus;
using TalsaliaHost;
using TalsaliaServer;
using Xunit;

public class DriveModeTests : IDisposable
{
    /// <summary>
    /// Drive mode and its timers are the app's statics: a test leaves it stopped, and the demo's ten
    /// minutes are not left to run out in a later test.
    /// </summary>
    public void Dispose()
    {
        // Stops map mode through Platform.Current.Run only if it is still running. It then reads
        // the private static kart_modus_demo timer by reflection and disables it. If that field is
        // renamed, GetField returns null and Dispose throws.
        if (Globals.kart_modus_running)
            Platform.Current.Run(DriveModeSystem.stopKartModus);
        ((System.Timers.Timer)typeof(DriveModeSystem).GetField("kart_modus_demo", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Enabled = false;
    }

    /// <summary>
    /// Taps start, picks map mode from the menu and accepts the free trial. It then answers the
    /// background-location question with the given button. The default "Start anyway" starts the
    /// demo, while "Open settings" leaves map mode stopped.
    /// </summary>
    static void StartDemo(TestPhone phone, string background = "Start anyway")
    {
        phone.Tap("Start Kjøre-Modus");
        phone.Answer("Menu", "Start map mode");
        phone.Answer("try it free", "Yes, try it free");
        phone.Answer("Without background location access", background);
    }

    /// <summary>
    /// Waits for the stopped text so callers can assert on Globals.kart_modus_running straight
    /// after.
    /// </summary>
    static void Stop(TestPhone phone)
    {
        phone.Tap("kmeny.png");
        phone.Answer("Stop map mode", "Stop map mode");
        phone.WaitFor("Map mode stopped");
    }

    /// <summary>
    /// The fix is "latitude longitude speed". The third number comes back on screen as km/h, e.g.
    /// "59.9128 10.7392 45" shows "45 km/h". The assertion requires the host to return null for the
    /// command.
    /// </summary>
    static void Drive(TestPhone phone, string position) => Assert.Null(phone.Host.Do("gps " + position));

    [Fact]
    public void StartIsRefusedWithoutGpsOffersTheDemoAsksForBackgroundLocationAndStops()
    {
        using var phone = new TestPhone().RegisterAndLogIn();
        phone.Tap("tab: GPS");
        // Phone.GpsEnabled is static, so it is set back to true before the next start.
        Phone.GpsEnabled = false;
        phone.Tap("Start Kjøre-Modus");
        phone.Answer("Menu", "Start map mode");
        phone.WaitForReport("alert: Map mode cannot start without GPS");

        Phone.GpsEnabled = true;
        // "Open settings" at the background-location question opens system settings and does not
        // start map mode.
        StartDemo(phone, "Open settings");
        phone.WaitForReport("system settings opened");
        Assert.False(Globals.kart_modus_running);

        StartDemo(phone);
        phone.WaitFor("Starting up...");
        // Keep-screen-on is reported True while map mode runs and False once it is stopped.
        phone.WaitForReport("screen always on: True");
        Stop(phone);
        phone.WaitForReport("screen always on: False");
        Assert.False(Globals.kart_modus_running);
    }

    [Fact]
    public void TheDemoRunsOnceEvenOverARestartAndASecondTryGoesToThePremiumPage()
    {
        using var phone = new TestPhone().RegisterAndLogIn();
        phone.Tap("tab: GPS");
        StartDemo(phone);
        phone.WaitFor("Starting up...");
        Stop(phone);

        // Same server and settings directory, so this acts as a restart. The used demo is
        // remembered, and a second start ends on the Buy Premium page.
        using var again = new TestPhone(server: phone.Server, settingsDir: phone.SettingsDir);
        again.Tap("tab: GPS");
        StartDemo(again);
        again.WaitForReport("You have already tried map mode for free");
        again.WaitFor("Buy Premium");
        Assert.False(Globals.kart_modus_running);
    }

    [Fact]
    public void APremiumUserStartsWithoutTheDemoAndIsAlertedAgainAfterStoppingInTheCheckpointZone()
    {
        using var phone = new TestPhone().RegisterAndLogIn(lat: 59.895, lon: 10.75);
        phone.Server.State.AddCoupon("GRATIS", CouponKind.PREMIUM, 30, 1);
        phone.AddCheckpoint(59.90, 10.75, "Laser");
        phone.Tap("tab: GPS");
        phone.Tap("Start Kjøre-Modus");
        phone.Answer("Menu", "Start map mode");
        // "What is Premium?" leads to the code page, where the GRATIS coupon added above is
        // redeemed.
        phone.Answer("try it free", "What is Premium?");
        phone.Tap("I have a code");
        phone.Type("Enter code", "GRATIS");
        phone.Tap("Redeem");
        phone.WaitForReport("Code redeemed");

        // The restarted phone runs as Premium, so the loop never answers the free-trial offer.
        using var premium = new TestPhone(server: phone.Server, settingsDir: phone.SettingsDir);
        premium.Tap("tab: GPS");
        // Each round drives toward the checkpoint at 59.90. The second fix is inside the zone,
        // e.g. 59.899 is about 0.001° or 111 m south. Map mode is stopped between rounds, so two
        // alert sounds show the alert is given again after restarting.
        foreach (var (near, nearer) in new[] { ("59.896", "59.899"), ("59.8975", "59.8985") })
        {
            premium.Tap("Start Kjøre-Modus");
            premium.Answer("Menu", "Start map mode");
            premium.Answer("Without background location access", "Start anyway");
            Drive(premium, near + " 10.75 60");
            premium.WaitFor("pin:");
            Drive(premium, nearer + " 10.75 60");
            premium.WaitFor("You are in the checkpoint zone");
            Stop(premium);
        }
        Assert.Equal(2, premium.Reports().Count(l => l.Contains("sound: gps_kontroll.caf")));
    }

    [Fact]
    public void DrivingPastAReportedCheckpointShowsPinPlaceSpeedLimitFineAndTheCheckpointAhead()
    {
        using var phone = new TestPhone().RegisterAndLogIn(lat: 59.9127, lon: 10.7390);
        phone.Tap("tab: GPS");
        StartDemo(phone);
        // The first fix brings the place name and the speed-limit image. The second fix brings the
        // shown speed and the fine for that speed.
        Drive(phone, "59.9127 10.7390 45");
        phone.WaitFor("Karl Johans gate, Oslo");
        phone.WaitFor("image: tretti.png");
        Drive(phone, "59.9128 10.7392 45");
        phone.WaitFor("45 km/h");
        phone.WaitFor("You risk 4250 in fines");

        // A checkpoint is reported by typing a description and clicking its spot on the map. The
        // pin text carries municipality, county, description and the clicked coordinates.
        phone.Tap("nykontroll.png");
        phone.Type("E.g. laser", "Laser ved Slottet");
        Assert.Null(phone.Host.Do("mapclick 59.9160 10.7440"));
        phone.Tap("Report checkpoint");
        phone.Tap("OK");
        phone.WaitFor("pin: Oslo - Oslo - Laser ved Slottet at 59.916 10.744");

        // 59.9150 10.7426 is 0.001° latitude (about 111 m) and 0.0014° longitude (about 78 m at
        // this latitude) from the pin, which gives the 136 m shown. The map also centres on the
        // fix.
        Drive(phone, "59.9150 10.7426 50");
        phone.WaitFor("You are in the checkpoint zone: 136m");
        phone.WaitFor("map at 59.915 10.7426");
        phone.WaitForReport("sound: gps_kontroll.caf");

        // Tapping the pin opens a map of the checkpoint's position, and "back" returns to map
        // mode.
        phone.Tap("pin: Oslo - Oslo - Laser ved Slottet");
        phone.WaitFor("pin: Checkpoint position at 59.916 10.744");
        Assert.Null(phone.Host.Do("back"));

        // A jump of about 30 km north shows the new road name and clears all pins. At 150 km/h the
        // fine text turns into the licence warning.
        Drive(phone, "60.1900 11.1000 150");
        phone.WaitFor("E6 ved Gardermoen");
        phone.WaitUntil(s => !s.Items.Any(i => i.Text.StartsWith("pin:")), "the pins cleared");
        Drive(phone, "60.1910 11.1010 150");
        phone.WaitFor("You risk losing your driving licence!");
        Stop(phone);
        Assert.DoesNotContain(phone.Screen.Items, i => i.Text.Contains("ADVARSEL"));
    }

    [Fact]
    public void MapModeSettingsAreKeptOverARestartAndTheAlertRadiusIsSavedOnTheServer()
    {
        using var phone = new TestPhone().RegisterAndLogIn();
        phone.Tap("tab: GPS");
        phone.Tap("kmeny.png");
        phone.Answer("Menu", "Settings");
        // Flips seven map-mode switches. Six end off and "Use old map pins" ends on, as the checks
        // after the restart show.
        foreach (var name in new[] { "Show checkpoint ahead", "Show speedometer", "Show fine rates", "Show speed limit", "Show municipality", "Use old map pins", "Map follows" })
            phone.Do("toggle", name);
        // Sliders are found by value and range. Once the first reads 10, the same "20 (0..100)"
        // label matches the other slider, which is set to 35. That one is the alert radius the
        // server stores as GpsRadius.
        phone.Do("set", "slider: 20 (0..100)", "10");
        phone.Do("set", "slider: 20 (0..100)", "35");
        phone.Do("set", "slider: 5 (0..20)", "2");
        Assert.Null(phone.Host.Do("back"));
        var user = phone.Server.State.FindUser("41234567");
        phone.WaitUntil(_ => user.GpsRadius == 35, "the alert radius saved on the server");

        // After the restart the values are read on the settings page opened from the toolbar, not
        // on the map-mode menu.
        using var again = new TestPhone(server: phone.Server, settingsDir: phone.SettingsDir);
        again.Tap("toolbar [settings2.png]");
        again.Tap("Map mode settings");
        var screen = again.WaitFor("Map follows my position: off");
        foreach (var line in new[] { "Show checkpoint ahead: off", "Show speedometer: off", "Show fine rates: off", "Show speed limit: off",
            "Show municipality and county: off", "Use old map pins: on", "10 km", "35 km", "2 km" })
            Assert.Contains(screen.Items, i => i.Text == line);
    }

    [Fact]
    public void TheCheckpointAheadIsShownOnlyWithinTheSetDistanceWhileHeadingTowardsIt()
    {
        using var phone = new TestPhone().RegisterAndLogIn(lat: 59.80, lon: 10.75);
        var laser = phone.AddCheckpoint(59.90, 10.75, "Laser");
        lock (phone.Server.State.Lock) phone.Server.State.NextCheckpointId = laser.Id * 10;   // the next id holds the first one's digits
        phone.AddCheckpoint(59.96, 10.75, "Radar");
        phone.Tap("settings2.png");
        // Turning on flash on alert lets the test watch the bar colour inside the zone.
        phone.Do("toggle", "Flash on alert");
        phone.Host.Do("back");
        phone.Tap("tab: GPS");
        StartDemo(phone);
        Drive(phone, "59.830 10.75 80");
        phone.WaitFor("pin:");

        Drive(phone, "59.831 10.75 80");        // heading north, 7.7 km to go: beyond the 5 km set
        Assert.DoesNotContain(phone.Screen.Items, i => i.Text.Contains("Checkpoint in"));
        Drive(phone, "59.830 10.75 80");        // heading south
        Drive(phone, "59.880 10.75 80");        // turned north: ahead at once
        // 59.880 to the checkpoint at 59.90 is 0.02° of latitude, about 2.2 km, which is within
        // the 5 km set. 59.897 leaves 0.003°, about 334 m.
        phone.WaitFor("Checkpoint in: 2.2km");
        Drive(phone, "59.897 10.75 80");
        phone.WaitFor("Checkpoint in: 334m");
        Drive(phone, "59.899 10.75 80");
        phone.WaitFor("You are in the checkpoint zone: 111m");
        // In the zone the bar fades between red and blue with green at zero. Both red and blue are
        // strictly between 0.1 and 0.9, so it is caught mid-fade.
        phone.WaitUntil(_ => CheckpointTests.BarColour(phone) is var c && c.G == 0 && c.R > 0.1 && c.R < 0.9 && c.B > 0.1 && c.B < 0.9, "the bar fading from red to blue");
        Drive(phone, "59.8995 10.75 80");
        phone.WaitFor("You are in the checkpoint zone: 56m");
        // Two fixes inside the zone give a single alert sound.
        Assert.Single(phone.Reports(), l => l.Contains("sound: gps_kontroll.caf"));

        Drive(phone, "59.903 10.75 80");        // passed, still heading north: behind
        phone.WaitUntil(s => !s.Items.Any(i => i.Text.Contains("checkpoint zone")), "the checkpoint-ahead box gone");
        // From 59.920 the next checkpoint, at 59.96, is 0.04° or about 4.4 km ahead.
        Drive(phone, "59.920 10.75 80");        // the next one ahead, 4.4 km on
        phone.WaitFor("Checkpoint in: 4.4km");

        // The checkpoint is removed on the server only. The pin goes on a later refresh, so the
        // wait runs up to 30 s, and the other checkpoint's pin stays.
        lock (phone.Server.State.Lock) phone.Server.State.Checkpoints.Remove(laser.Id);
        phone.WaitUntil(s => !s.Items.Any(i => i.Text.StartsWith("pin:") && i.Text.Contains("Laser")), "the ended checkpoint's pin gone", 30000);
        Assert.Contains(phone.Screen.Items, i => i.Text.StartsWith("pin:") && i.Text.Contains("Radar"));
    }

    [Theory]
    [InlineData(30, 35, "You risk 850 in fines")]
    [InlineData(30, 50, "You risk 6150 and 2 penalty points in fines")]
    [InlineData(30, 56, "You risk losing your driving licence!")]
    [InlineData(45, 60, "Fine unknown")]
    public void TheFineIsChosenBySpeedAndLimitAndHighSpeedsCostTheLicence(int limit, int kmh, string text)
    {
        // Points the app's settings at a fresh temporary directory before the language is set, so
        // no other test's files are read.
        Environment.SetEnvironmentVariable("TALSALIA_SETTINGS_DIR", Path.Combine(Path.GetTempPath(), "talsalia-" + Guid.NewGuid()));
        Globals.Language = "english.txt";
        var fines = new Fartsboter();
        // Copies country 0's fines from a new server State into the app's list field by field. For
        // example, limit 30 at 35 km/h gives 850, and at 56 km/h licence loss. Limit 45 at 60 km/h
        // finds no row and gives "Fine unknown".
        fines.fartsboter.AddRange(new State().Fines.Where(f => f.Country == 0).Select(f => new FartsboterData
        {
            hastighet_fom = f.From, hastighet_tom = f.To, botesats = f.Amount, land = f.Country, fartsgrense = f.Limit, prikker = f.Points, valuta = f.Currency
        }));

        Assert.Equal(text, fines.SjekkBotesats(limit, kmh));
    }
}
