using System;
using System.Linq;
using Plugin.InAppBilling;
using StandIns;
using Talsalia;
using TalsaliaServer;
using Xamarin.Forms;
using Xunit;

public class PremiumAndSettingsTests
{
    static void Redeem(TestPhone phone, string code)
    {
        phone.Type("Enter code", code);
        phone.Tap("[Redeem]");
    }

    static void OpenPremiumPage(TestPhone phone)
    {
        phone.Tap("settings2.png");
        phone.Tap("Premium subscription");
    }

    static void Buy(TestPhone phone)
    {
        // Empties the shared Phone.Log under its lock, so the alert each purchase waits for comes
        // from that purchase.
        lock (Phone.Log) Phone.Log.Clear();
        phone.Tap("Buy Premium");
        phone.Answer("Choose payment method", "2");
    }

    [Fact]
    public void ThePremiumPageRefusesAnUnpaidPurchaseAndACodeFromTheServerGrantsPremiumUntilItsDate()
    {
        using var phone = new TestPhone().RegisterAndLogIn();
        var user = phone.Server.State.FindUser("41234567");
        phone.Server.State.AddCoupon("SOMMER", CouponKind.PREMIUM, 30, 1);
        OpenPremiumPage(phone);
        phone.WaitFor("No ads");
        phone.Tap("[Terms of Use]");
        phone.WaitForReport("open: http://www.app.example/#tou");
        phone.Tap("[Privacy Policy]");
        phone.WaitForReport("open: https://www.app.example/#privacy-sec");

        Buy(phone);
        // With purchases left uncompleted the store refuses, and PremiumUntil stays 0.
        phone.WaitForReport("alert: Kunne ikke kjøpe abonnement: Payment not completed");
        Assert.Equal(0, user.PremiumUntil);

        phone.Tap("I have a code");
        Redeem(phone, "SOMMER");
        string until = phone.WaitForReport("alert: Nice!: Code redeemed. Premium is valid until: ");
        // The code grants 30 days from the server's time, allowing up to 60 s between redeeming
        // and this check.
        Assert.InRange(user.PremiumUntil - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 30 * 86400 - 60, 30 * 86400);
        // FromUnixTimeSeconds(...).DateTime is the UTC clock time, formatted in the current
        // culture, and the alert ends with that text.
        Assert.EndsWith(DateTimeOffset.FromUnixTimeSeconds(user.PremiumUntil).DateTime.ToString(), until);
    }

    [Fact]
    public void PurchaseRepliesAreToldToTheUser()
    {
        using var phone = new TestPhone().RegisterAndLogIn();
        var user = phone.Server.State.FindUser("41234567");
        OpenPremiumPage(phone);
        // A static flag, reset in finally so later tests start with purchases uncompleted.
        CrossInAppBilling.CompletePurchases = true;
        try
        {
            Buy(phone);
            phone.WaitForReport("alert: The purchase could not be completed: Unknown error");
            Assert.Equal(0, user.PremiumUntil);
            // Once the server confirms, the same purchase grants Premium. A third purchase is
            // answered with "already have".
            phone.Server.State.StoreConfirmsPurchases = true;
            Buy(phone);
            phone.WaitForReport("alert: Thank you for subscribing to Premium!");
            Assert.True(user.PremiumUntil > DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            Buy(phone);
            phone.WaitForReport("alert: You already have Premium.");
        }
        finally
        {
            CrossInAppBilling.CompletePurchases = false;
        }
    }

    [Fact]
    public void RedeemRepliesAreToldToTheUser()
    {
        using var phone = new TestPhone().RegisterAndLogIn();
        var user = phone.Server.State.FindUser("41234567");
        // An SMS coupon sets SmsUntil and leaves PremiumUntil at 0, as the last check shows.
        phone.Server.State.AddCoupon("SMS30", CouponKind.SMS, 30, 1);
        OpenPremiumPage(phone);
        phone.Tap("I have a code");

        Redeem(phone, "FINNES-IKKE");
        phone.WaitForReport("alert: Error: This code does not exist.");
        Redeem(phone, "SMS30");
        string until = phone.WaitForReport("alert: Nice!: Code redeemed. SMS alerts are valid until: ");
        Assert.EndsWith(DateTimeOffset.FromUnixTimeSeconds(user.SmsUntil).DateTime.ToString(), until);
        Redeem(phone, "SMS30");
        phone.WaitForReport("alert: Error: This code has already been used.");
        Assert.Equal(0, user.PremiumUntil);
    }

    [Fact]
    public void AUserWithoutPremiumGetsTheBannerAndTheFullScreenAdAndAPremiumUserNone()
    {
        using var phone = new TestPhone().RegisterAndLogIn();
        phone.WaitForReport("ad: banner talsalia-banner-android");
        phone.WaitForReport("ad: interstitial talsalia-interstitial-android");

        using var premium = phone.WithPremium();
        // Globals.premium is static, so after WithPremium it holds for the new phone, which
        // reports no ads.
        Assert.True(Globals.premium);
        Assert.DoesNotContain(premium.Reports(), r => r.StartsWith("ad:"));
    }

    [Fact]
    public void SettingsAreKeptOnTheServerAndThePhoneAndTheNextStartUsesThem()
    {
        using var phone = new TestPhone().RegisterAndLogIn();
        var user = phone.Server.State.FindUser("41234567");
        phone.Tap("settings2.png");
        phone.WaitFor("Your points: 0");
        foreach (var setting in new[] { "SMS alerts", "Push notifications", "Flash on alert", "Keep screen on", "Night mode" })
            phone.Do("toggle", setting);
        phone.WaitForReport("screen always on: True");
        phone.WaitUntil(s => user.Sms && !user.Push, "SMS and push alerts saved on the server");
        phone.Tap("About the app");
        phone.Tap("[https://www.talsalia.example/privacy]");
        phone.WaitForReport("open: http://trafikkvarsel.example/#privacy-sec");

        // Points are set on the server's user record directly. The restarted phone shows the new
        // value.
        user.Points = 40000;
        using var again = new TestPhone(phone.Server, phone.SettingsDir);
        again.Tap("settings2.png");
        foreach (var setting in new[] { "Your points: 40000", "SMS alerts: on", "Push notifications: off", "Flash on alert: on", "Keep screen on: on", "Night mode: on" })
            again.WaitFor(setting);
        Assert.Equal(Color.FromRgb(28, 28, 28), Globals.BakgrunnsFarge);
        again.Host.Do("back");
        // With flash on alert kept on, a pushed checkpoint alert changes the navigation bar away
        // from its usual colour.
        again.Host.Do("push kontroll_varsling");
        again.WaitUntil(s => again.Host.Platform.Run(() => ((NavigationPage)Application.Current.MainPage).BarBackgroundColor) != Globals.NavigasjonBarBakgrunnsfarge, "the bar flashing");
    }

    [Fact]
    public void AutomaticNightModeNeedsGpsAndPremiumAndThenFollowsTheSunAtTheSavedPosition()
    {
        // On the equator at local midnight.
        double lon = Math.Round((180 - DateTime.UtcNow.TimeOfDay.TotalHours * 15 + 360) % 360 - 180, 4);
        using var phone = new TestPhone().RegisterAndLogIn(lat: 0.5, lon: lon);
        phone.Tap("settings2.png");
        // Automatic night mode first needs GPS on. With GPS on but no Premium, "2" turns down the
        // offer and the switch stays off.
        Phone.GpsEnabled = false;
        phone.Do("toggle", "Automatic night mode");
        phone.WaitForReport("alert: Automatic night mode requires GPS to be turned on.");
        Phone.GpsEnabled = true;
        phone.Do("toggle", "Automatic night mode");
        phone.Answer("You need Premium to use automatic night mode.", "2");
        phone.WaitFor("Automatic night mode: off");
        phone.Host.Do("back");

        using var premium = phone.WithPremium();
        premium.Tap("settings2.png");
        premium.Do("toggle", "Automatic night mode");
        // Right after the toggle the background is still white. At the next start the saved
        // position, now in darkness, turns on night mode and the dark background.
        Assert.Equal(Color.White, Globals.BakgrunnsFarge);

        using var again = new TestPhone(phone.Server, phone.SettingsDir);
        again.WaitFor("tab: Checkpoints");
        Assert.True(Globals.NattModus);
        Assert.Equal(Color.FromRgb(28, 28, 28), Globals.BakgrunnsFarge);
    }
}
