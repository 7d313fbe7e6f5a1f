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
            Xamarin.Forms.Application.Current.PageAppearing += (s, p) => { if (p is RootPage) checks++; };
        });
        phone.Tap("Try again");

        phone.WaitUntil(s => checks == 1 && s.Items.Exists(i => i.Text.Contains("No internet connection")), "the checks run again");
    }
}
