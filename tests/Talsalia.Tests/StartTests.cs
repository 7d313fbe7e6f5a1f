/*
 * Drives a first start with no back end running. After the language is chosen, the start checks
 * end on the no-connection page, and each "Try again" runs them again. Once a server is started,
 * the third retry reaches the login page.
 */
using Talsalia.UI;
using TalsaliaHost;
using Xunit;

public class StartTests
{
    [Fact]
    public void FirstStartChoosesLanguageThenTheChecksEndOnTheNoConnectionPageAndRetryRunsThemAgain()
    {
        using var phone = new TestPhone(noServer: true);
        phone.WaitForReport("collects location data");
        phone.Tap("english.png");

        phone.WaitFor("No internet connection");
        int checks = 0;
        phone.Host.Platform.Run(() =>
        {
            Assert.IsType<RootPage>(((Xamarin.Forms.NavigationPage)Xamarin.Forms.Application.Current.MainPage).CurrentPage);
            // Only RootPage appearances after this point are counted, on the platform thread, so
            // the first start's own appearance is left out and three retries give 3.
            Xamarin.Forms.Application.Current.PageAppearing += (s, p) => { if (p is RootPage) checks++; };
        });
        phone.Tap("Try again");
        // The no-connection text is already on screen before the tap, so the wait also needs the
        // count; otherwise it would pass at once.
        phone.WaitUntil(s => checks == 1 && s.Items.Exists(i => i.Text.Contains("No internet connection")), "the checks run again");
        phone.Tap("Try again");
        phone.WaitUntil(s => checks == 2 && s.Items.Exists(i => i.Text.Contains("No internet connection")), "the checks run a third time");

        using var server = new TalsaliaServer.Server(Talsalia.Globals.SRVLIST.Replace("/serverlist.json", ""));
        server.Start();
        phone.Tap("Try again");
        phone.WaitFor("Log in");
        Assert.Equal(3, checks);
    }
}
