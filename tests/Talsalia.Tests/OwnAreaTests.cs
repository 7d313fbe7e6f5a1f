/*
 * Draws own map areas by clicking points on the editor's map and saving under a name, then edits,
 * activates and deletes them. Each step is checked in the server's stored polygons, read under
 * State.Lock. Saving fails with an alert once the server is disposed. With Premium a new area is
 * active at once and its checkpoints join the list. The last test checks that points survive a
 * comma-decimal culture both ways.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms.Maps;
using Xunit;

/// <summary>Own map areas: the list, the editor, activation and deletion.</summary>
public class OwnAreaTests
{
    static void OpenOwnAreas(TestPhone phone)
    {
        phone.Tap("bell.png");
        phone.Tap("custom_map_icon.png");
        phone.WaitFor("Create new area");
    }

    /// <summary>
    /// Waits for the map item before each click so every point lands on the editor's map.
    /// </summary>
    static void Click(TestPhone phone, params string[] points)
    {
        foreach (var p in points)
        {
            phone.WaitFor("map");
            Assert.Null(phone.Host.Do("mapclick " + p));
        }
    }

    static void Draw(TestPhone phone, string name, params string[] points)
    {
        phone.Tap("Create new area");
        Click(phone, points);
        phone.Tap("Save");
        phone.Answer("Name this area", name);
        phone.WaitForReport("alert: The area has been saved.");
        phone.WaitFor(name);
    }

    static (double, double)[][] Maps(TestPhone phone)
    {
        lock (phone.Server.State.Lock)
            return phone.Server.State.Maps.Values.Select(m => m.Points.ToArray()).ToArray();
    }

    [Fact]
    public void DrawSaveChangeAndDeleteAnAreaWhichWithoutPremiumCannotBeActivated()
    {
        using var phone = new TestPhone().RegisterAndLogIn();
        OpenOwnAreas(phone);

        phone.Tap("Create new area");
        // Three points are refused as too small. The fourth point makes the area savable.
        Click(phone, "60 10.5", "60 11", "59.8 11");
        phone.Tap("Save");
        phone.WaitForReport("alert: Error: The area is too small.");
        Click(phone, "59.8 10.5");
        phone.Tap("Save");
        phone.Answer("Name this area", "Abc");                        // too short: nothing is saved
        phone.Host.Settle();
        Assert.Empty(Maps(phone));
        phone.Tap("Save");
        phone.Answer("Name this area", "Oslo sentrum");
        phone.WaitForReport("alert: The area has been saved.");
        phone.WaitFor("Oslo sentrum [custom_map_icon.png] [checkoff.png]");

        phone.Tap("Oslo sentrum");
        // "2" opens the editor with the saved four points. Clear and five new clicks then replace
        // them on the server.
        phone.Answer("Edit area", "2");
        phone.WaitFor("area of 4 points");
        phone.Tap("Clear");
        Click(phone, "60.1 10.6", "60.1 11.1", "59.7 11.1", "59.7 10.6", "59.9 10.4");
        phone.Tap("Save");
        phone.WaitForReport("alert: Oslo sentrum was updated");
        Assert.Equal(5, Maps(phone).Single().Length);

        phone.Host.Do("back");
        phone.Tap("Oslo sentrum");
        // Without Premium activation is refused, and the row stays unticked.
        phone.Answer("Activate", "1");
        phone.WaitForReport("alert: You need Premium to activate custom areas.");
        Assert.Contains(phone.Screen.Items, i => i.Text.EndsWith("Oslo sentrum [custom_map_icon.png] [checkoff.png]"));

        phone.Tap("Oslo sentrum");
        phone.Answer("Delete area", "3");
        phone.WaitUntil(s => !s.Items.Any(i => i.Text.Contains("Oslo sentrum")), "the list without the area");
        Assert.Empty(Maps(phone));

        phone.Tap("Create new area");
        Click(phone, "60 10.5", "60 11", "59.8 11", "59.8 10.5");
        // Disposing the server makes the next save fail with the alert.
        phone.Server.Dispose();
        phone.Tap("Save");
        phone.Answer("Name this area", "Oslo sentrum");
        phone.WaitForReport("alert: Could not save the area.");
    }

    [Fact]
    public void WithPremiumAnActiveAreaBringsItsCheckpointsIntoTheListAndDeactivatingTakesThemOut()
    {
        using var first = new TestPhone().RegisterAndLogIn();
        using var phone = first.WithPremium();
        phone.AddCheckpoint(60.7945, 11.068, "Laser ved Hamar");
        OpenOwnAreas(phone);
        Draw(phone, "Rundt Hamar", "60.9 10.9", "60.9 11.3", "60.7 11.3", "60.7 10.9");
        // With Premium the saved area is ticked at once. Two pages back, the refreshed list holds
        // the checkpoint inside it.
        phone.WaitFor("Rundt Hamar [custom_map_icon.png] [checkon.png]");
        NotificationAreaTests.BackToTheRefreshedList(phone, 2);
        phone.WaitFor("Laser ved Hamar");

        OpenOwnAreas(phone);
        phone.Tap("Rundt Hamar");
        phone.Answer("Deactivate", "1");
        phone.WaitFor("Rundt Hamar [custom_map_icon.png] [checkoff.png]");
        NotificationAreaTests.BackToTheRefreshedList(phone, 2);
        Assert.DoesNotContain(phone.Screen.Items, i => i.Text.Contains("Laser ved Hamar"));

        OpenOwnAreas(phone);
        phone.Tap("Rundt Hamar");
        phone.Answer("Activate", "1");
        phone.WaitFor("Rundt Hamar [custom_map_icon.png] [checkon.png]");
    }

    [Fact]
    public void ThePolygonTextHasPointDecimalsOnACommaPhoneAndReadsBackTheSamePoints()
    {
        using var phone = new TestPhone().RegisterAndLogIn();
        // nb-NO writes decimals with a comma. The saved polygon must still read back as exactly
        // the clicked points.
        phone.Host.Platform.Run(() => CultureInfo.CurrentCulture = new CultureInfo("nb-NO"));
        var drawn = new[] { (59.905, 10.68), (59.912, 10.69), (59.9, 10.705), (59.89, 10.685) };
        OpenOwnAreas(phone);
        // Invariant formatting gives the click commands point decimals whatever the test machine's
        // culture.
        Draw(phone, "Bygdøy", drawn.Select(p => FormattableString.Invariant($"{p.Item1} {p.Item2}")).ToArray());
        Assert.Equal(drawn, Maps(phone).Single());

        phone.Tap("Bygdøy");
        phone.Answer("Edit area", "2");
        // Gets the Xamarin map behind the screen item and reads its polygon on the platform
        // thread. The drawn points must match there too.
        var map = (Map)phone.WaitFor("area of 4 points").Items.First(i => i.Text.StartsWith("map")).Target;
        Assert.Equal(drawn, phone.Host.Platform.Run(() => map.MapElements.OfType<Polygon>().Single().Geopath.Select(p => (p.Latitude, p.Longitude)).ToArray()));

        phone.Tap("Clear");
        Click(phone, "59.91 10.68", "59.92 10.69", "59.9 10.71", "59.89 10.69");
        phone.Server.Dispose();
        phone.Tap("Save");
        phone.WaitForReport("alert: Could not save the area.");
    }
}
