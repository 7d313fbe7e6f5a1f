/*
 * Drives the account screens end to end through TestPhone, covering registration and activation,
 * login refusals, two-factor checks on a new device, password reset, saved login, logout, deletion
 * and the login reply landing in Globals. Register begins with StartOn, and LogIn expects the
 * start page to be showing already. A test that needs an existing account makes it with
 * RegisterAndLogIn on a first phone, then starts a second TestPhone on the same Server. If that
 * phone also gets the first one's SettingsDir, it resumes the saved login by itself.
 */
using System.Linq;
using Talsalia;
using Xunit;

public class AccountTests
{
    /// <summary>
    /// Must come first on a freshly started phone: it waits for the location-data notice before
    /// tapping the language flag and then the named entry.
    /// </summary>
    static void StartOn(TestPhone phone, string page)
    {
        phone.WaitForReport("collects location data");
        phone.Tap("english.png");
        phone.Tap(page);
    }

    /// <summary>
    /// Fills every field and submits without waiting, so each caller waits for the outcome it
    /// expects, whether that is the activation page or a refusal.
    /// </summary>
    static void Register(TestPhone phone, string name, string number, string password, string repeat)
    {
        StartOn(phone, "New account");
        phone.Type("Your name", name);
        phone.Type("Phone number", number);
        phone.Type("(Password)", password);
        phone.Type("Repeat password", repeat);
        phone.Tap("Register");
    }

    /// <summary>
    /// The first tap opens the login form from the start page, and the second tap, on the same
    /// label, submits it.
    /// </summary>
    static void LogIn(TestPhone phone, string number, string password)
    {
        phone.Tap("[Log in]");
        phone.Type("Phone number", number);
        phone.Type("(Password)", password);
        phone.Tap("[Log in]");
    }

    static void OpenAbout(TestPhone phone)
    {
        phone.Tap("settings2.png");
        phone.Tap("About the app");
    }

    [Fact]
    public void RegisterGetTheCodeAgainActivateAndReachTheTabs()
    {
        using var phone = new TestPhone();
        Register(phone, "Ola Nordmann", "41234567", "hemmelig", "hemmelig");

        // Registration already sent one SMS, so a count of two shows that the resend went out; the
        // code looked up after the resend is the one that gets accepted.
        phone.Tap("Send code again");
        phone.WaitUntil(s => phone.Server.SmsLog.Count == 2, "a second SMS");
        phone.Type("Activation code from SMS", "0000");
        phone.Tap("[Activate]");
        phone.WaitForReport("Wrong activation code");
        phone.Type("Activation code from SMS", phone.SmsCode("41234567"));
        phone.Tap("[Activate]");

        phone.WaitFor("tab: Checkpoints");
        var user = phone.Server.State.FindUser("41234567");
        Assert.True(user.Activated);
        Assert.Equal("Ola Nordmann", user.Name);
    }

    /// <summary>
    /// Each row breaks exactly one rule and keeps its other fields valid, for example a six-digit
    /// number in the fourth row and a space inside an eight-digit number in the first.
    /// </summary>
    [Theory]
    [InlineData("Ola", "4123 4567", "abcd", "abcd", "cannot contain spaces")]
    [InlineData("Ola", "41234567", "abc", "abc", "at least 4 characters")]
    [InlineData("Ola", "41234567", "abcd", "abce", "do not match")]
    [InlineData("Ola", "412345", "abcd", "abcd", "number is too short")]
    [InlineData("Ol", "41234567", "abcd", "abcd", "name is too short")]
    public void RegistrationFormRefusesWhatItChecks(string name, string number, string password, string repeat, string refusal)
    {
        using var phone = new TestPhone();
        Register(phone, name, number, password, repeat);

        phone.WaitForReport(refusal);
        Assert.Empty(phone.Server.State.Users);
    }

    [Fact]
    public void LogInRefusedForWrongPasswordAndBlockedThenApproved()
    {
        using var first = new TestPhone().RegisterAndLogIn("41234567");
        // Shares the server but starts with fresh settings, so the account exists while this phone
        // counts as a new device.
        using var phone = new TestPhone(first.Server);
        StartOn(phone, "[Log in]");
        phone.Type("Phone number", "41234567");
        phone.Type("(Password)", "feil");
        // With the server stopped, the tap gets the connection alert; after Start the state is
        // still there, so the retry reaches the password check.
        phone.Server.Dispose();
        phone.Tap("[Log in]");
        phone.WaitForReport("alert: Cannot connect to the server: ");
        phone.Server.Start();
        phone.Tap("[Log in]");
        phone.WaitForReport("alert: Wrong password");

        // The correct password is typed while the account is blocked, so the alert must carry the
        // block message itself rather than a password refusal.
        phone.Server.State.FindUser("41234567").BlockedMessage = "Blocked for misuse";
        phone.Type("(Password)", "hemmelig");
        phone.Tap("[Log in]");
        phone.WaitForReport("alert: Blocked for misuse");

        phone.Server.State.FindUser("41234567").BlockedMessage = null;
        phone.Tap("[Log in]");
        // Once the block is cleared, the new device goes on to verification instead of straight
        // into the tabs.
        phone.WaitFor("Verification code from SMS");
    }

    [Fact]
    public void NotActivatedAccountLogsInToTheActivationPage()
    {
        using var phone = new TestPhone();
        Register(phone, "Kari", "98765432", "abcd", "abcd");
        phone.WaitFor("Activation code from SMS");
        phone.Host.Do("back");
        phone.Host.Do("back");
        // A registered but never activated account is sent back to activation by login, not
        // refused.
        LogIn(phone, "98765432", "abcd");

        phone.WaitFor("Activation code from SMS");
        phone.Type("Activation code from SMS", phone.SmsCode("98765432"));
        phone.Tap("[Activate]");
        phone.WaitFor("tab: Checkpoints");
    }

    [Fact]
    public void NewDeviceVerifiesWithTheTwoFactorCode()
    {
        using var first = new TestPhone().RegisterAndLogIn("41234567");
        using var phone = new TestPhone(first.Server);
        StartOn(phone, "[Log in]");
        phone.Type("Phone number", "41234567");
        phone.Type("(Password)", "hemmelig");
        phone.Tap("[Log in]");
        phone.WaitFor("Verification code from SMS");
        // Opening the page sends one code by itself; counting only messages with this phrase
        // leaves the registration SMS out of the count.
        phone.WaitUntil(s => phone.Server.SmsLog.Count(l => l.Contains("verification code")) == 1, "the code sent on opening");
        phone.Tap("Send code again");
        phone.WaitUntil(s => phone.Server.SmsLog.Count(l => l.Contains("verification code")) == 2, "the code sent again");
        phone.Type("Verification code from SMS", "0000");
        phone.Tap("[Verify]");
        phone.WaitForReport("Wrong verification code");
        phone.Type("Verification code from SMS", phone.SmsCode("41234567"));
        phone.Tap("[Verify]");

        phone.WaitFor("tab: Checkpoints");
        // One device is trusted through the first phone's login and one through this verification.
        Assert.Equal(2, phone.Server.State.FindUser("41234567").TrustedDevices.Count);
    }

    [Fact]
    public void ForgottenPasswordGetsACodeBySmsAndSetsANewOne()
    {
        using var first = new TestPhone().RegisterAndLogIn("41234567");
        using var phone = new TestPhone(first.Server);
        StartOn(phone, "[Log in]");
        phone.Tap("Forgot password?");
        phone.Type("Phone number", "99999999");
        phone.Tap("Send reset code");
        // An unknown number is refused; the known number moves on to the code and new-password
        // fields.
        phone.WaitForReport("This number is not registered");
        phone.Type("Phone number", "41234567");
        phone.Tap("Send reset code");

        phone.Type("Reset code from SMS", "0000");
        phone.Type("(New password)", "nyttpass");
        phone.Type("Repeat new password", "nyttpass");
        phone.Tap("[Change password]");
        phone.WaitForReport("The reset code is incorrect");
        phone.Type("Reset code from SMS", phone.SmsCode("41234567"));
        phone.Tap("[Change password]");

        phone.WaitFor("tab: Checkpoints");
        Assert.Equal("nyttpass", Globals.Passord);
        Assert.Equal("nyttpass", phone.Server.State.FindUser("41234567").Password);
    }

    [Fact]
    public void SavedLoginStartsByItselfThenLogOutAndDeleteTheAccount()
    {
        using var first = new TestPhone().RegisterAndLogIn("41234567");
        // Reusing the first phone's settings logs this phone in with nothing typed.
        using var phone = new TestPhone(first.Server, first.SettingsDir);
        phone.WaitFor("tab: Checkpoints");

        OpenAbout(phone);
        phone.Tap("[Log out]");
        // Once the logout is confirmed, the stored number and password are both cleared.
        phone.Answer("Do you want to log out", "1");
        phone.WaitFor("[New account]");
        Assert.Equal("", Globals.TelNummer);
        Assert.Equal("", Globals.Passord);

        LogIn(phone, "41234567", "hemmelig");
        OpenAbout(phone);
        phone.Tap("[Delete account]");
        phone.Answer("delete your account", "1");
        phone.WaitForReport("Your account has been deleted");
        // Waits for the start page and for Loading to be null before logging in again.
        phone.WaitUntil(s => s.Items.Exists(i => i.Text == "[New account]") && StandIns.Phone.Loading == null, "the start page");
        Assert.Null(phone.Server.State.FindUser("41234567"));
        Assert.Equal("", Globals.TelNummer);

        LogIn(phone, "41234567", "hemmelig");
        phone.WaitForReport("This number is not registered");
    }

    [Fact]
    public void LoginReplyFieldsReachTheApp()
    {
        using var first = new TestPhone().RegisterAndLogIn("41234567");
        // These fields are changed on the server user before the second phone's automatic login,
        // so its reply carries them into the Globals asserted below.
        var user = first.Server.State.FindUser("41234567");
        user.Nick = "Ola1";
        user.Points = 17;
        user.Sms = true;
        user.Push = false;
        user.GpsRadius = 35;
        // Three days ahead, so Globals.premium has to come out true.
        user.PremiumUntil = TalsaliaServer.State.Unix(System.DateTime.UtcNow.AddDays(3));

        using var phone = new TestPhone(first.Server, first.SettingsDir);
        phone.WaitFor("tab: Checkpoints");

        Assert.True(Globals.premium);
        Assert.Equal(user.Id, Globals.brukerid);
        Assert.Equal("47", Globals.RetningsKode);
        Assert.Equal("Ola1", Globals.Kallenavn);
        Assert.Equal(17, Globals.DinePoeng);
        Assert.True(Globals.sms_varsling);
        Assert.False(Globals.push_varsling);
        Assert.Equal(35, Globals.gps_radius);
        Assert.True(Globals.LosInnKode);
    }
}
