/*
 * Drives the bell page through country and county to municipality ticks, and the settings page to
 * checkpoint categories. The server's subscription sets are read under State.Lock to check what
 * was saved. Without Premium a single municipality or category is refused, and the dialog offers
 * the whole county or the Premium page. With Premium single ticks go through, until the server
 * sees Premium has run out.
 */
using System;
using System.Linq;
using TalsaliaServer;
using Xunit;

/// <summary>Notification areas (country, county, municipalities) and notification categories.</summary>
public class NotificationAreaTests
{
    /// <summary>Back from the pages above to the checkpoint list, pulled to refresh.</summary>
    internal static void BackToTheRefreshedList(TestPhone phone, int pages)
    {
        // Each "back" leaves one page. The pull to refresh then reloads the list, and Settle lets
        // it finish before callers check that something is absent.
        for (int i = 0; i < pages; i++)
            phone.Host.Do("back");
        phone.Do("refresh", "pull to refresh");
        phone.WaitUntil(s => s.Items.Exists(i => i.Text == "list (pull to refresh)"), "the list refreshed");
        phone.Host.Settle();
    }

    static void OpenInnlandet(TestPhone phone)
    {
        phone.Tap("bell.png");
        phone.Tap("nor_icon.png");
        phone.Tap("Innlandet");
        phone.WaitFor("Hamar [innlandet.png]");
    }

    /// <summary>Back from the pages above the tabs, then the settings page's categories row.</summary>
    static void OpenCategories(TestPhone phone, int pagesUp)
    {
        for (int i = 0; i < pagesUp; i++)
            phone.Host.Do("back");
        phone.Tap("settings2.png");
        phone.Tap("Choose checkpoint types");
        phone.WaitFor("Speed check [fartskontroll.png]");
    }

    /// <summary>
    /// Counts rows ending in the ticked image.
    /// </summary>
    static int Ticked(TalsaliaHost.Screen s) => s.Items.Count(i => i.Text.EndsWith("[checkon.png]"));

    /// <summary>
    /// Reads the registered user's set under the server lock and sorts it, so arrays compare the
    /// same whatever the set's order.
    /// </summary>
    static int[] Subscribed(TestPhone phone, Func<User, System.Collections.Generic.HashSet<int>> what)
    {
        lock (phone.Server.State.Lock)
            return what(phone.Server.State.FindUser("41234567")).OrderBy(x => x).ToArray();
    }

    [Fact]
    public void SelectAllAndRemoveAllOfACountyTickTheMunicipalitiesAndTheListFollows()
    {
        using var phone = new TestPhone().RegisterAndLogIn();     // in Oslo: the 20 km alert radius does not reach Hamar
        phone.AddCheckpoint(60.7945, 11.068, "Laser ved Hamar");

        OpenInnlandet(phone);
        phone.Tap("Select all");
        // The county has four municipalities, and Select all ticks every one.
        phone.WaitUntil(s => Ticked(s) == 4, "the county's four municipalities ticked");
        // Three pages up: county, country and the bell page.
        BackToTheRefreshedList(phone, 3);
        phone.WaitFor("Laser ved Hamar");

        OpenInnlandet(phone);
        phone.Tap("Remove all");
        // Also waiting for four unticked rows makes sure the list is shown and not merely empty.
        phone.WaitUntil(s => Ticked(s) == 0 && s.Items.Count(i => i.Text.EndsWith("[checkoff.png]")) == 4, "no municipality ticked");
        BackToTheRefreshedList(phone, 3);
        Assert.DoesNotContain(phone.Screen.Items, i => i.Text.Contains("Laser ved Hamar"));
    }

    [Fact]
    public void WithPremiumOneMunicipalityIsTickedAndUntickedAlone()
    {
        using var first = new TestPhone().RegisterAndLogIn();
        using var phone = first.WithPremium();
        OpenInnlandet(phone);

        phone.Tap("Hamar");
        phone.WaitFor("Hamar [innlandet.png] [checkon.png]");
        Assert.Equal(1, Ticked(phone.Screen));
        // Only Hamar's number is subscribed, not the rest of the county.
        Assert.Equal(new[] { 1020 }, Subscribed(phone, u => u.Municipalities));

        phone.Tap("Hamar");
        phone.WaitFor("Hamar [innlandet.png] [checkoff.png]");
        Assert.Empty(Subscribed(phone, u => u.Municipalities));
    }

    [Fact]
    public void WithoutPremiumOneMunicipalityOrCategoryIsRefusedAndTheCountyOrThePremiumPageOffered()
    {
        using var phone = new TestPhone().RegisterAndLogIn();
        OpenInnlandet(phone);

        phone.Tap("Hamar");
        phone.Answer("cannot select single municipalities", "1");     // Select all
        phone.WaitUntil(s => Ticked(s) == 4, "the whole county ticked");

        phone.Tap("Gjøvik");
        phone.Answer("cannot remove single municipalities", "2");     // Buy Premium
        phone.WaitFor("Buy Premium");
        phone.Host.Do("back");
        phone.Tap("Gjøvik");
        phone.Answer("cannot remove single municipalities", "1");     // Remove all
        phone.WaitUntil(s => Ticked(s) == 0 && s.Items.Any(i => i.Text.Contains("Gjøvik")), "the whole county unticked");
        Assert.Empty(Subscribed(phone, u => u.Municipalities));

        // After three pages back the categories page is opened from settings. Choosing "1" there
        // leaves all 11 categories subscribed.
        OpenCategories(phone, 3);
        phone.Tap("Speed check");
        phone.Answer("You need Premium to choose checkpoint categories", "2");
        phone.WaitFor("Buy Premium");
        phone.Host.Do("back");
        phone.Tap("Speed check");
        phone.Answer("You need Premium to choose checkpoint categories", "1");
        Assert.Equal(11, Subscribed(phone, u => u.Categories).Length);
    }

    [Fact]
    public void WhenPremiumHasRunOutTheServerRefusesAndTheTicksStay()
    {
        using var first = new TestPhone().RegisterAndLogIn();
        using var phone = first.WithPremium();
        OpenInnlandet(phone);
        phone.Tap("Select all");
        phone.WaitUntil(s => Ticked(s) == 4, "the whole county ticked");
        // Premium runs out on the server only. The app still sends single changes, and the server
        // answers NOT_PREMIUM.
        lock (phone.Server.State.Lock)
            phone.Server.State.FindUser("41234567").PremiumUntil = 0;

        phone.Tap("Hamar");                                               // a: NOT_PREMIUM|1020
        phone.WaitForReport("alert: You need Premium to remove single municipalities.");
        phone.Tap("Remove all");
        phone.WaitUntil(s => Ticked(s) == 0 && s.Items.Any(i => i.Text.Contains("Hamar")), "the whole county unticked");
        phone.Tap("Hamar");                                               // p: NOT_PREMIUM|1020, silent
        // Settle lets the silent refusal arrive before the ticks are counted.
        phone.Host.Settle();
        Assert.Equal(0, Ticked(phone.Screen));
        Assert.Empty(Subscribed(phone, u => u.Municipalities));

        OpenCategories(phone, 3);
        phone.Tap("Speed check");                                         // avmeld_tki: NOT_PREMIUM|1
        phone.WaitForReport("alert: You need Premium to turn off checkpoint categories.");
        // The refused turn-off leaves all 11 categories ticked.
        Assert.Equal(11, Ticked(phone.Screen));
    }

    [Fact]
    public void WithPremiumACategoryIsTurnedOffAndOnAgain()
    {
        using var first = new TestPhone().RegisterAndLogIn();
        using var phone = first.WithPremium();
        OpenCategories(phone, 0);
        phone.WaitUntil(s => Ticked(s) == 11, "all categories ticked");

        phone.Tap("Speed check");
        phone.WaitFor("Speed check [fartskontroll.png] [checkoff.png]");
        Assert.DoesNotContain(1, Subscribed(phone, u => u.Categories));

        phone.Tap("Speed check");
        phone.WaitFor("Speed check [fartskontroll.png] [checkon.png]");
        Assert.Contains(1, Subscribed(phone, u => u.Categories));
    }
}
