using System.Linq;
using Xunit;

public class AccountTests
{
    [Fact]
    public void RegisterActivateWithTheSmsCodeAndReachTheTabs()
    {
        using var phone = new TestPhone().RegisterAndLogIn("41234567", "Ola Nordmann");

        var user = phone.Server.State.FindUser("41234567");
        Assert.True(user.Activated);
        Assert.Equal("Ola Nordmann", user.Name);
        Assert.Equal("41234567", Talsalia.Globals.TelNummer);
    }
}
