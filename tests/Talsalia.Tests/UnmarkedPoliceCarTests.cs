/*
 * Tests the unmarked-police-car screens against the in-process server: a region's list,
 * full-screen photos, plate searches and photo uploads. Helpers put cars and image bytes straight
 * into the server's state under its lock, write a photo file for the host's "photo" command, and
 * open the search page. Each test registers a fresh user first.
 */
using System.IO;
using System.Text.RegularExpressions;
using TalsaliaServer;
using Xunit;

public class UnmarkedPoliceCarTests
{
    /// <summary>
    /// With a photo, Thumb and Full both name plate.jpg and the bytes are stored under
    /// sivilbiler/plate.jpg, the path the full-screen test expects. Without one, both are empty and
    /// the row shows no_image.png.
    /// </summary>
    static void AddCar(TestPhone phone, string plate, bool photo)
    {
        var state = phone.Server.State;
        lock (state.Lock)
        {
            state.Cars[plate] = new Car { Plate = plate, Make = "Volvo V90", Colour = "Blue", Year = "2019", Hp = "235", Region = 3, Thumb = photo ? plate + ".jpg" : "", Full = photo ? plate + ".jpg" : "" };
            state.Files["sivilbiler/" + plate + ".jpg"] = new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 };
        }
    }

    /// <summary>
    /// The same temp file is rewritten on each call; tests pass its path to the host's "photo"
    /// command before an upload is asked for.
    /// </summary>
    static string PhotoFile()
    {
        string path = Path.Combine(Path.GetTempPath(), "talsalia-car.jpg");
        File.WriteAllBytes(path, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
        return path;
    }

    static void OpenSearchPage(TestPhone phone)
    {
        phone.Do("tab", "Unmarked police cars");
        phone.Tap("Search by registration number");
    }

    static void Search(TestPhone phone, string plate)
    {
        phone.Type("Eks: BN65398", plate);
        phone.Tap("[Search]");
    }

    [Fact]
    public void ARegionListsItsCarsAndACarsPhotoOpensFullScreen()
    {
        using var phone = new TestPhone().RegisterAndLogIn();
        AddCar(phone, "AB12345", photo: true);

        phone.Do("tab", "Unmarked police cars");
        phone.Tap("Oslo");
        phone.Tap("row: AB12345 | Farge: Blue, modell: 2019 | Volvo V90 | 235HK [http://");

        phone.WaitUntil(s => s.Title == "AB12345" && s.Items.Exists(i => i.Text.StartsWith("image: http://") && i.Text.EndsWith("/sivilbiler/AB12345.jpg")), "the car's photo full screen");
    }

    [Fact]
    public void EachRegionIsListedOnceWhenTheAppIsStartedAgain()
    {
        using var first = new TestPhone().RegisterAndLogIn();
        // The second phone reuses the first one's server and settings folder, so the app starts
        // again already logged in.
        using var phone = new TestPhone(first.Server, first.SettingsDir);
        phone.Do("tab", "Unmarked police cars");
        // The trailing space matches only rows for the Oslo region itself. Assert.Single fails if
        // the region rows were added a second time on the new start.
        Assert.Single(phone.WaitFor("row: Oslo").Items, i => i.Text.StartsWith("row: Oslo "));
    }

    [Fact]
    public void AnUnknownPlateGetsAPhotoUploadedAndIsThenFoundAndListedInItsRegion()
    {
        using var phone = new TestPhone().RegisterAndLogIn();
        bool progressShown = false;
        // Uses |= so that a later popup of another kind cannot clear a progress popup already
        // seen.
        System.EventHandler<Rg.Plugins.Popup.Pages.PopupPage> pushed = (s, popup) => progressShown |= popup is Talsalia.UI.Sivilbiler.FramskrittsbarSivil;
        Rg.Plugins.Popup.Services.PopupNavigation.Instance.Pushed += pushed;
        OpenSearchPage(phone);
        phone.Host.Do("photo " + PhotoFile());
        Search(phone, "EK12345");

        phone.Answer("not in our database", "1");
        phone.Answer("Take or choose a photo", "1");
        phone.WaitForReport("alert: OK: Thanks! The photo of the car has been submitted.");
        // The handler is removed before asserting, because PopupNavigation.Instance outlives this
        // test.
        Rg.Plugins.Popup.Services.PopupNavigation.Instance.Pushed -= pushed;
        Assert.True(progressShown);

        // Searching the same plate again now finds the car the upload created.
        phone.Tap("[Search]");
        phone.WaitFor("row: EK12345");
        phone.Host.Do("back");
        phone.Host.Do("back");
        phone.Tap("Oslo");
        phone.Tap("row: EK12345");
        // An uploaded photo is stored as digits, an underscore, then the plate, unlike the
        // plate-only name AddCar gives.
        phone.WaitUntil(s => s.Title == "EK12345" && s.Items.Exists(i => Regex.IsMatch(i.Text, "^image: http://.*/sivilbiler/[0-9]+_EK12345.jpg$")), "the uploaded photo full screen");
    }

    [Fact]
    public void OnlyTwoLettersAndFiveDigitsAreSearchedAndAPhotoTakenNeedsOnlyTheCamera()
    {
        using var phone = new TestPhone().RegisterAndLogIn();
        // Photos permission is denied, yet choosing "Take photo" still uploads.
        StandIns.Phone.Permissions["Photos"] = "Denied";
        OpenSearchPage(phone);
        phone.Host.Do("photo " + PhotoFile());
        // "B1234" has one letter and four digits and only raises the format alert; "ab 12345" is
        // searched and ends up stored as AB12345.
        foreach (var (typed, searched) in new[] { ("B1234", false), ("ab 12345", true) })
        {
            // WaitForReport matches any earlier line, so without this an old alert could satisfy
            // the next wait.
            lock (StandIns.Phone.Log) StandIns.Phone.Log.Clear();
            Search(phone, typed);
            if (searched)
                phone.Answer("not in our database", "1");
            else
                phone.WaitForReport("alert: Error: Enter the registration number as two letters and five digits");
        }
        phone.Answer("Take or choose a photo", "Take photo");
        phone.WaitForReport("alert: OK: Thanks! The photo of the car has been submitted.");
        lock (phone.Server.State.Lock)
            Assert.True(phone.Server.State.Cars.ContainsKey("AB12345"));
    }

    [Fact]
    public void ASearchReplyFillsTheRowAndACarWithoutPhotoOffersAnUploadFullScreen()
    {
        using var phone = new TestPhone().RegisterAndLogIn();
        AddCar(phone, "CD54321", photo: false);
        OpenSearchPage(phone);
        Search(phone, "CD54321");

        phone.Tap("row: CD54321 | Farge: Blue, modell: 2019 | Volvo V90 | 235HK [no_image.png]");
        phone.WaitFor("image: no_image.png");
        StandIns.Phone.Permissions["Photos"] = "Denied";
        // The server is stopped for the first attempt, giving the upload-failure alert, and
        // started again for the second.
        foreach (var (serverUp, alert) in new[] { (false, "Could not upload the image."), (true, "Thanks! The photo of the car has been submitted.") })
        {
            if (serverUp) phone.Server.Start(); else phone.Server.Dispose();
            phone.Host.Do("photo " + PhotoFile());
            phone.Tap("[Last opp nytt bilde]");
            phone.Answer("Take or choose a photo", "Take photo");
            phone.WaitForReport("alert: OK: " + alert);
        }
        // Full now names the uploaded file instead of being empty.
        lock (phone.Server.State.Lock)
            Assert.Matches("^[0-9]+_CD54321.jpg$", phone.Server.State.Cars["CD54321"].Full);
    }
}
