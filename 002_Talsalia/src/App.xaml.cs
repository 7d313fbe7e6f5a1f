/*
 * Sets up the app's look and first page when it starts. If automatic night mode is on, it works
 * out NattModus from sunrise and sunset at the stored coordinates. It then fills the shared
 * Globals with a night or day palette and background image names. Last, it wraps the first page in
 * a NavigationPage coloured from those Globals, so the palette must be set before the page is
 * built.
 */
using Plugin.InAppBilling;
using Plugin.SimpleAudioPlayer;
using Talsalia.Systemer.SolSystem;
using Talsalia.UI;
using System;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Talsalia
{
    public partial class App : Application
    {
        public NavigationPage mainNav; // til bruk i andre klasser
        /// <summary>
        /// Set by the chosen theme in OnStart and used as the NavigationPage background: gray at
        /// night, the same blue as the bar by day.
        /// </summary>
        private Color tabBarBackground;
        public App()
        {
            InitializeComponent();
        }
        protected override async void OnStart()
        {
            try { 
            if (Globals.NattModus_Auto) { // Her må vi sjekke om vi skal ha auto NattModus
                try
                {
                    // Invariant culture makes a stored value like "59.91" parse the same on
                    // devices whose locale uses a comma; if parsing throws, the catch below leaves
                    // NattModus as it was.
                    double Latitude = Convert.ToDouble(Globals.latitude, CultureInfo.InvariantCulture);
                    double Longitude = Convert.ToDouble(Globals.longitude, CultureInfo.InvariantCulture);
                        // The result of the sun calculation becomes the night-mode flag directly,
                        // and the theme choice below reads it.
                        Globals.NattModus = SunTimes.Instance.CalculateSunRiseSetTimes(Latitude, Longitude); //Her sjekker vi om vi har nattmodus eller ikke p/bakgrunn av solnedgang og soloppgang
                }
                catch (Exception) { } // Fins vi noen Globaler Verdier finnes disse ikke og objektet kastes. Dette gjør at appen starter opp og merkelig nok.
            }
            } catch (Exception _ex) { }
            // Both branches assign the value, so switching the setting off also takes effect on
            // the next start.
            if (Globals.SkjermAlltidPaa) { // Hold skjermen på alltid om dette er slått på. (Android)
                DeviceDisplay.KeepScreenOn = true;
            } else
            {
                DeviceDisplay.KeepScreenOn = false;
            }
            // Both branches set the same eleven Globals plus tabBarBackground, so any new theme
            // value needs a setting in each branch.
            if (Globals.NattModus) { // Her sjekker vi for Nattmodus
                Globals.BorderFrameFarge = Color.Orange;
                Globals.BakgrunnsFarge = Color.FromRgb(28, 28, 28);
                Globals.TekstFarge = Color.White;
                 Globals.EntryBakgrunnsFarge = Color.FromRgb(82, 82, 82);
                Globals.KontrollListeTekstFarge = Color.White;
                Globals.BACKGROUND_IMG = "bg_night.png";
                Globals.BACKGROUND_IMG_W_TXT = "bg_night_text.png";
                Globals.TekstFarge_2 = Color.White;
                Globals.NavigasjonBarBakgrunnsfarge = Color.FromRgb(82, 82, 82);
                Globals.NavigasjonBarTekstFarge = Color.White;
                Globals.LinkTekstFarge = Color.LightBlue;
                tabBarBackground = Color.Gray;

            }
            else
            {
                Globals.LinkTekstFarge = Color.Blue;
                Globals.BorderFrameFarge = Color.Black;
                Globals.BakgrunnsFarge = Color.White;
                Globals.TekstFarge = Color.Black;
              
                Globals.EntryBakgrunnsFarge = Color.White;
                Globals.KontrollListeTekstFarge = Color.White;
                Globals.BACKGROUND_IMG = "bg_day.png";
                Globals.BACKGROUND_IMG_W_TXT = "bg_day_text.png";
                Globals.TekstFarge_2 = Color.Black;
                Globals.NavigasjonBarBakgrunnsfarge = Color.FromRgb(58, 154, 218);
                Globals.NavigasjonBarTekstFarge = Color.White;
              
                tabBarBackground = Color.FromRgb(58, 154, 218);

            }
            // Until Globals.Language names a .txt file, the app opens on VelgSpraak; once it does,
            // RootPage opens instead.
            if (Globals.Language.Contains(".txt") == false) {
                    MainPage = new NavigationPage(new VelgSpraak()) {
                        BarTextColor = Globals.NavigasjonBarTekstFarge,
                        BarBackgroundColor = Globals.NavigasjonBarBakgrunnsfarge,
                        BackgroundColor = tabBarBackground

                    };
            } else
            {
              
                MainPage = new NavigationPage(new RootPage()) {
                    BarTextColor = Globals.NavigasjonBarTekstFarge,
                    BarBackgroundColor = Globals.NavigasjonBarBakgrunnsfarge,
                    BackgroundColor = tabBarBackground

                };
            }
            
        }
        /// <summary>
        /// Only writes a line to the console through PKDebugger.
        /// </summary>
        private void Current_OnInterstitialLoaded(object sender, EventArgs e)
        {
            PKDebugger.ConsoleOutput("(***) ADS IS LOADED ON APP.XAML.CS");
        }


        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
