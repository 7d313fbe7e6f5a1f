/*
 * Keeps the app's shared state in one static class. Persisted values are properties that read and
 * write Plugin.Settings under a key equal to the property's own name, so renaming a property loses
 * what was stored under the old name. The other values are plain static fields that start empty,
 * zero or false on each launch. Nothing here locks, so reads and writes from different threads are
 * not coordinated. Theme fields are mutable and get overwritten for night mode, while the button
 * look is fixed. HTTPLoginVariabler turns the stored login into a query fragment for requests.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Talsalia.KartEditor;
using Xamarin.Forms;

namespace Talsalia
{
    /// <summary>
    /// The app's shared state. The values that must survive a restart (credentials, language,
    /// settings, the last position) live in Plugin.Settings; the rest is in memory only.
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// CrossSettings.Current is fetched again on every access. Each persisted property passes
        /// nameof itself as the key and gives its default only when nothing has been stored under
        /// that key yet.
        /// </summary>
        static ISettings Lager => CrossSettings.Current;

        // Server endpoints; ServerKommunikasjon.LastNedServerLista fills them from the server list.
        public static string appUrl = "", imageUrl = "", uploadUrl = "";
        /// <summary>Base of every app.php request: the server list's app_server.</summary>
        public static string HTTPUrl => appUrl;
        /// <summary>Address of the server list; a setting, so that a run points it at its own server.</summary>
        public static string SRVLIST { get => Lager.GetValueOrDefault(nameof(SRVLIST), ""); set => Lager.AddOrUpdateValue(nameof(SRVLIST), value); }
        public const string VERSION_NUMBER = "1.0";
        public const int Timeout = 10000;
        public const string BannerAdsID_Android = "talsalia-banner-android", BannerAdsID_iOS = "talsalia-banner-ios";
        public const string InterstitialAdsID_Android = "talsalia-interstitial-android", InterstitialAdsID_iOS = "talsalia-interstitial-ios";

        /// <summary>The login part of every request that needs one: the stored number, password and calling code.</summary>
        public static string HTTPLoginVariabler()
        {
            // Returns a fragment with no leading '&', so the caller joins it to its own fields.
            // The number and calling code go in as stored, and only the password passes through
            // Verdi. For example, number "12345678" and code "47" give "telefon=12345678&passord="
            // followed by Verdi of the password, then "&retning=47". Empty settings still give all
            // three keys with empty values.
            return "telefon=" + TelNummer + "&passord=" + ServerKommunikasjon.Verdi(Passord) + "&retning=" + RetningsKode;
        }

        public static string RessursSti()
        {
            // Always returns an empty string, so a path built as RessursSti() plus a name is just
            // the name.
            return "";
        }

        public static FileImageSource SettBilde(string bilde)
        {
            // Wraps the name in a FileImageSource without checking that the file exists.
            return new FileImageSource { File = bilde };
        }

        // Theme: App.OnStart and NattModusSystemet set the day or night values.
        public const string TransLogo = "translogo2.png";
        /// <summary>
        /// Day values at start. These are plain fields, so a page keeps the colours it read when it
        /// was built; MineKart_ListeUI, for example, reads them once in its constructor.
        /// </summary>
        public static string BACKGROUND_IMG = "bg_day.png", BACKGROUND_IMG_W_TXT = "bg_day_text.png";
        public static Color BakgrunnsFarge = Color.White, TekstFarge = Color.Black, TekstFarge_2 = Color.Black, EntryBakgrunnsFarge = Color.White,
            KontrollListeTekstFarge = Color.White, BorderFrameFarge = Color.Black, NavigasjonBarBakgrunnsfarge = Color.FromRgb(58, 154, 218),
            NavigasjonBarTekstFarge = Color.White, LinkTekstFarge = Color.Blue, TabellTekstTittelFarge = Color.Gray;
        /// <summary>
        /// Readonly, unlike the theme fields above, so night mode does not change the buttons.
        /// </summary>
        public static readonly Color ButtonBackgroundColor = Color.Orange, ButtonTextColor = Color.White, ButtonBorderColor = Color.Orange;
        public const int ButtonBorderRadius = 10;
        public const double ButtonBorderWidth = 1;
        /// <summary>
        /// Used as the Opacity of a page's content layout, as in MineKart_ListeUI, so the list
        /// frame shows slightly see-through over the background image.
        /// </summary>
        public const double BackroundOpacity = 0.9;

        // The user, as the last login reply gave it.
        public static string TelNummer { get => Lager.GetValueOrDefault(nameof(TelNummer), ""); set => Lager.AddOrUpdateValue(nameof(TelNummer), value); }
        /// <summary>
        /// Stored exactly as given. Only the login fragment passes it through Verdi.
        /// </summary>
        public static string Passord { get => Lager.GetValueOrDefault(nameof(Passord), ""); set => Lager.AddOrUpdateValue(nameof(Passord), value); }
        /// <summary>
        /// Holds the calling code as text; Registrer writes landskode.ToString(), so 47 is stored
        /// as "47".
        /// </summary>
        public static string RetningsKode { get => Lager.GetValueOrDefault(nameof(RetningsKode), ""); set => Lager.AddOrUpdateValue(nameof(RetningsKode), value); }
        /// <summary>The chosen language file: norsk.txt, english.txt or svenska.txt.</summary>
        public static string Language { get => Lager.GetValueOrDefault(nameof(Language), ""); set => Lager.AddOrUpdateValue(nameof(Language), value); }
        /// <summary>
        /// Defaults to false. Premium.initPremium sets it to true only while the expiry time from
        /// the login reply is still in the future.
        /// </summary>
        public static bool premium { get => Lager.GetValueOrDefault(nameof(premium), false); set => Lager.AddOrUpdateValue(nameof(premium), value); }
        public static bool LoggetInnLagret { get => Lager.GetValueOrDefault(nameof(LoggetInnLagret), false); set => Lager.AddOrUpdateValue(nameof(LoggetInnLagret), value); }
        public static bool BrukerLoginVerifisert { get => Lager.GetValueOrDefault(nameof(BrukerLoginVerifisert), false); set => Lager.AddOrUpdateValue(nameof(BrukerLoginVerifisert), value); }
        /// <summary>
        /// These are in-memory only and are separate from the persisted TelNummer and Passord.
        /// </summary>
        public static string Kallenavn = "", tel = "", pwd = "";
        /// <summary>Handed in by the platform.</summary>
        public static string FCM_TOKEN = "", DeviceIdentifier = "";
        /// <summary>
        /// All of these are 0 until set, so code reading them before login sees 0.
        /// </summary>
        public static int brukerid, userlevel, premium_price, DinePoeng, gps_radius;
        public static bool ErInnloggetIApp, ErIBakgrunn, connected, app_started_up, enableCalls, enablePointSystem, SapheActivated, VisRegnr, LosInnKode,
            sms_varsling, push_varsling;

        // Settings.
        public static bool NattModus { get => Lager.GetValueOrDefault(nameof(NattModus), false); set => Lager.AddOrUpdateValue(nameof(NattModus), value); }
        public static bool NattModus_Auto { get => Lager.GetValueOrDefault(nameof(NattModus_Auto), false); set => Lager.AddOrUpdateValue(nameof(NattModus_Auto), value); }
        public static bool SkjermAlltidPaa { get => Lager.GetValueOrDefault(nameof(SkjermAlltidPaa), false); set => Lager.AddOrUpdateValue(nameof(SkjermAlltidPaa), value); }
        public static bool FlashBarOnNotification { get => Lager.GetValueOrDefault(nameof(FlashBarOnNotification), false); set => Lager.AddOrUpdateValue(nameof(FlashBarOnNotification), value); }
        public static bool SorterKontrollerAvstand { get => Lager.GetValueOrDefault(nameof(SorterKontrollerAvstand), false); set => Lager.AddOrUpdateValue(nameof(SorterKontrollerAvstand), value); }
        /// <summary>
        /// These default to true only until the user stores a value.
        /// </summary>
        public static bool VisSpeedometer { get => Lager.GetValueOrDefault(nameof(VisSpeedometer), true); set => Lager.AddOrUpdateValue(nameof(VisSpeedometer), value); }
        public static bool VisFartsgrense { get => Lager.GetValueOrDefault(nameof(VisFartsgrense), true); set => Lager.AddOrUpdateValue(nameof(VisFartsgrense), value); }
        public static bool VisBotesatser { get => Lager.GetValueOrDefault(nameof(VisBotesatser), true); set => Lager.AddOrUpdateValue(nameof(VisBotesatser), value); }
        public static bool BrukGamlePins { get => Lager.GetValueOrDefault(nameof(BrukGamlePins), false); set => Lager.AddOrUpdateValue(nameof(BrukGamlePins), value); }
        public static bool VisKomFylke { get => Lager.GetValueOrDefault(nameof(VisKomFylke), true); set => Lager.AddOrUpdateValue(nameof(VisKomFylke), value); }
        public static bool KartFolgEtter { get => Lager.GetValueOrDefault(nameof(KartFolgEtter), true); set => Lager.AddOrUpdateValue(nameof(KartFolgEtter), value); }
        public static bool CheckpointAheadEnabled { get => Lager.GetValueOrDefault(nameof(CheckpointAheadEnabled), true); set => Lager.AddOrUpdateValue(nameof(CheckpointAheadEnabled), value); }
        /// <summary>Map radius in drive mode, km.</summary>
        public static int Visningsradius { get => Lager.GetValueOrDefault(nameof(Visningsradius), 20); set => Lager.AddOrUpdateValue(nameof(Visningsradius), value); }
        public static int MaxDistanceToCheckpointAhead { get => Lager.GetValueOrDefault(nameof(MaxDistanceToCheckpointAhead), 5); set => Lager.AddOrUpdateValue(nameof(MaxDistanceToCheckpointAhead), value); }
        public static bool DemoKjort { get => Lager.GetValueOrDefault(nameof(DemoKjort), false); set => Lager.AddOrUpdateValue(nameof(DemoKjort), value); }
        public static bool AcceptedCheckpointRulez { get => Lager.GetValueOrDefault(nameof(AcceptedCheckpointRulez), false); set => Lager.AddOrUpdateValue(nameof(AcceptedCheckpointRulez), value); }

        // Running state.
        public static bool kart_modus_running, _is_heading_supported, fartsboterDataDownloaded;
        public static double HeadingNorth, ScreenHeight;
        public static int speed, KontrollID;
        /// <summary>The last fix, in the invariant culture; kept for the next start.</summary>
        public static string latitude { get => Lager.GetValueOrDefault(nameof(latitude), ""); set => Lager.AddOrUpdateValue(nameof(latitude), value); }
        /// <summary>
        /// Empty until the first fix is stored, so a reader must handle "" before parsing the
        /// invariant-culture text.
        /// </summary>
        public static string longitude { get => Lager.GetValueOrDefault(nameof(longitude), ""); set => Lager.AddOrUpdateValue(nameof(longitude), value); }

        // The row tapped last in a list.
        public static MineKart_EnumData gKartTappet;
        /// <summary>
        /// These hold the row tapped last, like gKartTappet, and stay null until a tap sets them.
        /// </summary>
        public static KommuneVarslingerEnum gKommuneTappet, gCurrentFylke;
        public static TypeKontrollEnum gTypeKontrollTappet;
    }
}
