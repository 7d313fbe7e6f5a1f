/*
 * Checks two helpers that need no phone: text lookup for each language file, with an unknown key
 * returned as is, and SunTimes telling dark from light for a position and a UTC instant.
 */
using System;
using System.IO;
using Talsalia;
using Talsalia.LangRes;
using Talsalia.Systemer.SolSystem;
using Xunit;

public class FoundationTests
{
    [Theory]
    [InlineData("norsk.txt", "Logg inn")]
    [InlineData("svenska.txt", "Logga in")]
    [InlineData("english.txt", "Log in")]
    public void EachLanguageGivesItsTextAndAnUnknownKeyGivesTheKey(string spraak, string login)
    {
        // A fresh settings directory for each case, so the chosen language is not kept from
        // another test.
        Environment.SetEnvironmentVariable("TALSALIA_SETTINGS_DIR", Path.Combine(Path.GetTempPath(), "talsalia-" + Guid.NewGuid()));
        Globals.Language = spraak;

        Assert.Equal(login, i18n.Tekst("LOGIN"));
        Assert.Equal("NO_SUCH_KEY", i18n.Tekst("NO_SUCH_KEY"));
    }

    [Theory]
    [InlineData(59.91, 10.75, "2026-06-21T11:00:00Z", false)]   // Oslo, midsummer noon
    [InlineData(59.91, 10.75, "2026-12-21T17:00:00Z", true)]    // Oslo, midwinter evening
    [InlineData(69.65, 18.96, "2026-06-21T23:00:00Z", false)]   // Tromsø, midnight sun
    [InlineData(69.65, 18.96, "2026-12-21T11:00:00Z", true)]    // Tromsø, polar night at noon
    [InlineData(-33.87, 151.21, "2026-06-21T02:00:00Z", false)] // Sydney, noon local across the date line
    public void SunTimesTellsLightFromDark(double lat, double lon, string utc, bool morkt)
    {
        // DateTime.Parse turns a "Z" time into local time, and ToUniversalTime turns it back. The
        // cases therefore hold in any time zone of the test machine.
        Assert.Equal(morkt, SunTimes.Instance.ErMorkt(lat, lon, DateTime.Parse(utc).ToUniversalTime()));
    }
}
