/*
 * Tests the checkpoint list, the checkpoint page and the new-checkpoint report against the test
 * server. Seed places each checkpoint due north of the phone by adding km × KmNorth to its
 * latitude. Open refreshes the list, optionally changes server state, taps the row and hands back
 * the opened VisKontrollUI; CommentTests reuses both helpers. Direct changes to server objects
 * here are made under State.Lock, and pages and controls are read through Platform.Run.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Talsalia;
using Talsalia.UI;
using TalsaliaHost;
using TalsaliaServer;
using Xamarin.Forms;
using Xunit;

public class CheckpointTests
{
    const double Lat = 59.9139, Lon = 10.7522;   // where RegisterAndLogIn puts the phone
    const double KmNorth = 1 / 111.2;            // degrees of latitude in a kilometre

    /// <summary>A checkpoint in the server's state, its last sighting the given minutes ago.</summary>
    internal static Checkpoint Seed(TestPhone phone, string message, double km = 1, int minutesAgo = 0, int limit = 0, string photo = "")
        => phone.AddCheckpoint(Lat + km * KmNorth, Lon, message, 3, minutesAgo, limit, photo);

    /// <summary>
    /// Pulls the list, taps the row with the message and returns the checkpoint's page once its
    /// reply is in; what happens on the server between the list and the tap is given as meanwhile.
    /// </summary>
    internal static VisKontrollUI Open(TestPhone phone, string message, Action meanwhile = null)
    {
        // The refreshed control must be seen before the tap, so that the row for a just-seeded
        // checkpoint is there.
        phone.Do("refresh", "list (pull to refresh)");
        phone.WaitUntil(s => s.Items.Exists(i => i.Text == "list (pull to refresh)"), "the list refreshed");
        // Runs after the refresh, so the row still shows the old state while the page's own reply
        // reflects the change.
        lock (phone.Server.State.Lock) meanwhile?.Invoke();
        phone.Tap(message);
        phone.WaitFor("pin: Checkpoint position");
        return phone.Host.Platform.Run(() => (VisKontrollUI)Screen.TopPage());
    }

    /// <summary>
    /// The flash test compares this colour with Globals.NavigasjonBarBakgrunnsfarge.
    /// </summary>
    internal static Color BarColour(TestPhone phone) => phone.Host.Platform.Run(() => ((NavigationPage)Application.Current.MainPage).BarBackgroundColor);

    [Fact]
    public void CheckpointListShowsRowsRefreshesOpensTheCountryPickerAndReloadsOnAPush()
    {
        using var phone = new TestPhone().RegisterAndLogIn();
        phone.Host.Platform.Run(() => CultureInfo.CurrentCulture = new CultureInfo("nb-NO"));   // a phone that writes decimal commas
        phone.Tap("Choose alert areas");
        phone.WaitFor("Norway");
        phone.Host.Do("back");

        var k = Seed(phone, "Laser ved Shell", km: 2, minutesAgo: 10);
        // Added under the lock; the next refresh shows it as 1 Comments.
        lock (phone.Server.State.Lock) k.Comments.Add(new Comment(99, "Står der", DateTime.UtcNow, 1));
        phone.Do("refresh", "list (pull to refresh)");
        // The row expects 2.0 with a point even under a comma-writing culture.
        phone.WaitFor("row: Technical check - Oslo | Laser ved Shell | 2.0 km away | ");
        phone.WaitFor("| 1 Comments | Last seen: ");

        Seed(phone, "Fartskontroll E18", km: 5);
        // A push reloads the list without a pull, marks the tab with (1) and plays the sound; with
        // flashing still off, the bar keeps its normal colour.
        phone.Host.Do("push kontroll_varsling");
        phone.WaitFor("Fartskontroll E18");
        phone.WaitFor("tab: Checkpoints (1)");
        phone.WaitForReport("sound: kontroll_varsling.caf");
        Assert.Equal(Globals.NavigasjonBarBakgrunnsfarge, BarColour(phone));

        phone.Tap("settings2.png");
        // With Flash on alert turned on, the next push has to change the bar colour and then
        // restore it, waited for in that order.
        phone.Do("toggle", "Flash on alert");
        phone.Host.Do("back");
        phone.Host.Do("push kontroll_varsling");
        phone.WaitUntil(_ => BarColour(phone) != Globals.NavigasjonBarBakgrunnsfarge, "the bar flashing");
        phone.WaitUntil(_ => BarColour(phone) == Globals.NavigasjonBarBakgrunnsfarge, "the flash over");
    }

    [Fact]
    public void CheckpointPageShowsItsInfoAndPhotoAndTakesAConfirmationAndAnEndedReport()
    {
        using var phone = new TestPhone().RegisterAndLogIn();
        var k = Seed(phone, "Laser ved Shell", limit: 80, photo: "7_1_laser.jpg");

        var page = Open(phone, "Laser ved Shell");
        phone.WaitFor("Oslo");
        phone.WaitFor(" - Technical check");
        phone.WaitFor("Last spotted: ");
        // Formatted invariantly to five decimals: 1 km north is 59.9139 + 1/111.2 ≈ 59.92289.
        phone.WaitFor(FormattableString.Invariant($"pin: Checkpoint position at {k.Lat:0.#####} {Lon}"));
        Assert.Equal("atti.png", phone.Host.Platform.Run(() => ((FileImageSource)page.fartsGrense.Source).File));

        phone.Tap("image_present.png");
        phone.WaitFor("Bilde fra kontroll");
        var photo = phone.Host.Platform.Run(() => ((UriImageSource)Screen.TopPage().FindByName<Image>("displayImage").Source).Uri);
        // The same kontroller/ folder under which the report test finds its upload.
        Assert.EndsWith("/kontroller/7_1_laser.jpg", photo.ToString());
        phone.Host.Do("back");

        phone.Tap("gronn.png");
        phone.Answer("Are you sure", "Yes");
        phone.WaitForReport("alert: Thank you for confirming!");
        phone.Tap("rod.png");
        phone.Answer("Are you sure", "Yes");
        // The ended report gives no alert to wait on, so the server's list is polled under the
        // lock.
        phone.WaitUntil(_ => { lock (phone.Server.State.Lock) return k.Ended.Count == 1; }, "the ended report stored");
        var user = phone.Server.State.FindUser("41234567");
        Assert.Contains(user.Id, k.Confirmed);
        Assert.Contains(user.Id, k.Ended);
    }

    [Fact]
    public void ReportANewCheckpointWithAPhotoThatAnotherUserThenSees()
    {
        // The N format gives a GUID without hyphens, which names a unique temp file; its bytes are
        // compared with the server's copy after the report.
        string file = Path.Combine(Path.GetTempPath(), "kontroll-" + Guid.NewGuid().ToString("N") + ".jpg");
        File.WriteAllBytes(file, new byte[] { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 });
        // The password, like the message typed below, contains & and +, which have meaning in URL
        // and form encoding, so both must reach the server unchanged.
        using var reporter = new TestPhone().RegisterAndLogIn(password: "hemm&lig+1");
        bool progressShown = false;
        // Set if any popup pushed during the report is a FramskrittsBar.
        Rg.Plugins.Popup.Services.PopupNavigation.Instance.Pushed += (s, popup) => progressShown |= popup is FramskrittsBar;

        reporter.Tap("Report new checkpoint");
        reporter.WaitFor("False or prank reports can get you banned.");
        reporter.Tap("Yes, I understand");
        reporter.Tap("[Choose]");
        reporter.Tap("Technical check");
        reporter.Type("E.g. laser", "Laser + radar & fotoboks");
        reporter.WaitFor("map at");
        Assert.Null(reporter.Host.Do("mapclick 59.9215 10.758"));
        Assert.Null(reporter.Host.Do("photo " + file));
        reporter.Tap("camera.png");
        reporter.Answer("Take or choose a photo", "Take photo");
        reporter.WaitForReport("camera: " + file);
        reporter.Tap("camera.png");                     // a second shot, cancelled: the first photo stays
        reporter.Answer("Take or choose a photo", "Take photo");
        reporter.WaitForReport("camera: no photo");
        reporter.Tap("Report checkpoint");
        reporter.WaitFor("Thank you!");
        reporter.Tap("facebook_share_button.png");
        reporter.WaitForReport("share: ");
        reporter.Tap("[OK]");

        Assert.True(progressShown);
        var k = reporter.Server.State.Checkpoints.Values.Single();
        // Type 3 is the type Seed uses, whose rows read Technical check; the coordinates are
        // rounded to four decimals to match the map click.
        Assert.Equal((3, "Laser + radar & fotoboks", 59.9215, 10.758), (k.TypeId, k.Message, Math.Round(k.Lat, 4), Math.Round(k.Lon, 4)));
        Assert.Equal(File.ReadAllBytes(file), reporter.Server.State.Files["kontroller/" + k.Photo]);

        reporter.Host.Do("back");
        reporter.Tap("Report new checkpoint");
        // Opened a second time, the report goes straight to the type question without the warning.
        reporter.WaitFor("What kind of checkpoint is it?");

        using var other = new TestPhone(server: reporter.Server).RegisterAndLogIn("42222222", "Per Hansen");
        other.WaitFor("Technical check - Oslo | Laser + radar & fotoboks");
    }

    [Fact]
    public void CheckpointPageShowsWhatTheReplyFieldsSay()
    {
        using var phone = new TestPhone().RegisterAndLogIn();
        // Each case gives the expected visibility of the confirm button and last-seen label, the
        // label colour, the limit sign, and whether the photo toolbar item appears.
        var cases = new (Checkpoint k, Action meanwhile, bool confirmable, Color lastSeen, string sign, bool zoom)[]
        {
            (Seed(phone, "Seen now", limit: 80, photo: "1_1_a.jpg"), null, true, Color.Green, "atti.png", true),
            (Seed(phone, "Seen an hour ago", minutesAgo: 60, limit: 45), null, true, Color.FromHex("#FFA500"), "first.png", false),
            (Seed(phone, "Seen two hours ago", minutesAgo: 120, limit: 30), null, true, Color.Red, "tretti.png", false),
            (Seed(phone, "Reported ended", limit: 110), null, true, Color.Red, "hundreogti.png", false),
            (Seed(phone, "Expired"), null, false, default, "first.png", false),
        };
        // Assigned once the array exists, because these lambdas refer to it; Open runs them after
        // the refresh, so only the page sees the ended report or the four-hour-old sighting.
        cases[3].meanwhile = () => cases[3].k.Ended.Add(99);
        cases[4].meanwhile = () => cases[4].k.LastSighting = DateTime.UtcNow.AddHours(-4);
        foreach (var c in cases)
        {
            var page = Open(phone, c.k.Message, c.meanwhile);
            phone.Host.Platform.Run(() =>
            {
                Assert.True(c.confirmable == page.bekreftKontrollKnapp.IsVisible && c.confirmable == page.sistBekreftetLabel.IsVisible, c.k.Message);
                // The colour is checked only when the label shows, which is why the expired case
                // carries a default colour.
                Assert.True(!c.confirmable || c.lastSeen == page.sistBekreftetLabel.TextColor, c.k.Message);
                Assert.Equal(c.sign, ((FileImageSource)page.fartsGrense.Source).File);
                Assert.Equal(c.zoom, page.ToolbarItems.Any(t => t.IconImageSource.ToString().Contains("image_present")));
            });
            phone.Host.Do("back");
        }
    }

    [Fact]
    public void DistanceIsRedUnder11KmOrangeUnder31KmThenGreenInTheListAndOnThePage()
    {
        using var phone = new TestPhone().RegisterAndLogIn(lat: 59.9129);   // where the cosine of a zero distance rounds above 1
        // Set before seeding: a radius of 100 covers the farthest checkpoint, at 50 km.
        lock (phone.Server.State.Lock) phone.Server.State.FindUser("41234567").GpsRadius = 100;
        // The distances 5, 20 and 50 km fall in the three bands, and each is checked on the list
        // row and on the page.
        foreach (var (km, colour) in new[] { (5.0, Color.Red), (20.0, Color.Orange), (50.0, Color.Green) })
        {
            // The same text names, taps and finds the checkpoint, so how the double prints does
            // not matter.
            Seed(phone, km + " km north", km: km);
            var page = Open(phone, km + " km north");
            Assert.Equal(colour, phone.Host.Platform.Run(() => KontrollerData.KontrollList.Single(r => r.Melding == km + " km north").AvstandFarge));
            Assert.Equal(colour, phone.Host.Platform.Run(() => page.distanceFromYou.TextColor));
            phone.Host.Do("back");
        }

        phone.AddCheckpoint(59.9129, Lon, "Right here");
        var here = Open(phone, "Right here");
        // A checkpoint at the phone's own position must read a plain 0 km.
        Assert.Equal("Avstand: 0 km", phone.Host.Platform.Run(() => here.distanceFromYou.Text));
    }

    [Fact]
    public void ServerRefusalsOfAConfirmationAndAReportAreShown()
    {
        using var phone = new TestPhone().RegisterAndLogIn();
        var k = Seed(phone, "Laser ved Shell");
        Open(phone, "Laser ved Shell");
        // Aged after the page opened, so by the time the confirmation arrives the server no longer
        // finds the checkpoint.
        lock (phone.Server.State.Lock) k.LastSighting = DateTime.UtcNow.AddHours(-4);
        phone.Tap("gronn.png");
        phone.Answer("Are you sure", "Yes");
        phone.WaitForReport("alert: Error: Checkpoint not found.");
        phone.Host.Do("back");

        phone.Tap("Report new checkpoint");
        phone.Tap("Yes, I understand");
        phone.WaitFor("map at");
        // With the map clicked at 0 0, the report is refused with the server's GPS message and
        // only the seeded checkpoint stays stored.
        Assert.Null(phone.Host.Do("mapclick 0 0"));
        phone.Tap("Report checkpoint");
        phone.WaitForReport("alert: The checkpoint could not be registered: GPS is not available.");
        Assert.Single(phone.Server.State.Checkpoints);
    }
}
