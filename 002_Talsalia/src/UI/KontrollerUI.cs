/*
 * Builds a page that lists the rows of a shared static observable collection. The user can pull
 * the list to refresh it or tap a row to open it. The page also reacts to push-notification
 * strings with a tab badge, a sound and a short colour pulse on the navigation bar. The
 * constructor stores the page in thisUI, creates DoNotRepeatBlinker, binds the list to
 * KontrollerData.KontrollList and starts a load through HentKontrollerData. KontrollerData.AddItem
 * then formats and appends rows to that collection, and the list view shows them.
 * PushNotifikasjonRecvd is static but uses thisUI and DoNotRepeatBlinker, so it relies on the
 * constructor having run first.
 */
using System;
using Xamarin.Forms;
using Talsalia.UIControllers;
using Talsalia.Systemer;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Threading.Tasks;
using Plugin.Badge.Abstractions;
using MarcTron.Plugin;
using MarcTron.Plugin.CustomEventArgs;
using MarcTron.Plugin.Controls;
using Plugin.Settings.Abstractions;
using Plugin.InAppBilling;
using Newtonsoft.Json.Linq;
using Plugin.Geolocator.Abstractions;
using Plugin.Geolocator;
using Plugin.SimpleAudioPlayer;
using Plugin.Media.Abstractions;
using Plugin.Media;
using MediaPlugin = Plugin.Media;
using System.Timers;

namespace Talsalia.UI
{
    public class KontrollerUI : ContentPage
    {
        public event EventHandler SidenErLastet;

        /// <summary>
        /// Raises SidenErLastet with empty arguments. The delegate is copied to a local before the
        /// null check so that a subscriber removed between the check and the call cannot cause a
        /// null invocation.
        /// </summary>
        public void sidenErLastet()
        {
            var handler = SidenErLastet;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Interval is in milliseconds, so this timer ticks every 20 seconds once it is enabled.
        /// </summary>
        public Timer adCd = new Timer() {
            Interval = 20000
        };
        
        /// <summary>
        /// Shared with PushNotifikasjonRecvd: while this timer is enabled, BlinkerIsBusy stays true
        /// and no new pulse starts.
        /// </summary>
        public static Timer DoNotRepeatBlinker;
        public static bool BlinkerIsBusy = false;

        /// <summary>
        /// Fades the navigation bar colour back and forth between c1 and c2 along a triangle wave
        /// of period CycleTime_ms. It makes 1000 passes, each awaiting at least 1 ms, then restores
        /// the standard bar colour and returns 0.
        /// </summary>
        private static async Task<int> SoftBlink(Color c1, Color c2, short CycleTime_ms, bool BkClr)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Half the period is the point where the wave turns, for example 500 ms gives 250.
            short halfCycle = (short)(Math.Round((double)(CycleTime_ms * 0.5)));
            int counter = 0;
            while (true)
            {
                await Task.Delay(1);
                long cSec = (sw.ElapsedMilliseconds % (CycleTime_ms));
                // factor is 1 at the start of each cycle, 0 at the midpoint and 1 again at its
                // end. With a period of 500: elapsed 0 gives c2, 250 gives c1, and 375 gives
                // 125/250 = 0.5, which is halfway between the two colours.
                double factor = ((double)(Math.Abs(cSec - halfCycle)) / ((double)halfCycle));
                // Xamarin.Forms colour channels are doubles in 0..1, so the interpolated values
                // can go straight into FromRgb(double, double, double).
                double r = (c2.R - c1.R) * factor + c1.R;
                double g = (c2.G - c1.G) * factor + c1.G;
                double b = (c2.B - c1.B) * factor + c1.B;
                counter++;
                
                // The cast requires the main page to be a NavigationPage; otherwise tmpNavPage is
                // null and the next line throws.
                var tmpNavPage = Application.Current.MainPage as NavigationPage;
                tmpNavPage.BarBackgroundColor = Color.FromRgb(r, g, b);
                if (counter == 1000)
                {
                    tmpNavPage.BarBackgroundColor = Globals.NavigasjonBarBakgrunnsfarge;
                    break;
                }
            }
            return 0;
        }

        public static KontrollerUI thisUI;
        public static ListView KontrollListaUI;
        public static HentKontrollerData retKontrollListe = new HentKontrollerData();
        /// <summary>
        /// Ignored entirely while the app is in the background. Only the two exact strings below
        /// have any effect; any other value does nothing.
        /// </summary>
        public static async void PushNotifikasjonRecvd(String sound_msg)
        {
            if (!Globals.ErIBakgrunn)
            {
                if (sound_msg == "kontroll_varsling")
                {
                    // Marks the page's tab with a "1" and reloads the list using the same flags as
                    // pull-to-refresh.
                    TabBadge.SetBadgeText(thisUI, "1");
                    retKontrollListe.HentKontroller(true, false, false, false);
                    // The alert sound is suppressed while map mode is running, but the badge and
                    // the pulse still happen.
                    if (!Globals.kart_modus_running)
                    {
                        var VarselLyd = CrossSimpleAudioPlayer.Current;
                        VarselLyd.Load("kontroll_varsling.caf");
                        VarselLyd.Play();
                    }
                    // BlinkerIsBusy is set before the timer starts, and the timer's Elapsed
                    // handler clears it after 3 s. Notifications arriving within that window
                    // therefore do not start overlapping pulses.
                    if (!BlinkerIsBusy)
                    {
                        if (Globals.FlashBarOnNotification)
                        {
                            BlinkerIsBusy = true;
                            DoNotRepeatBlinker.Enabled = true;
                            // Not awaited, so this handler returns at once while the pulse keeps
                            // running on its own.
                            SoftBlink(Color.Red, Color.Blue, 500, true);
                        }
                    }
                }
                if (sound_msg == "melding_fra_admin")
                {
                    var VarselLyd = CrossSimpleAudioPlayer.Current;
                    VarselLyd.Load("melding_fra_admin.caf");
                    VarselLyd.Play();
                }
            }
        }

        public KontrollerUI()
        {
            // A new timer replaces the static one on each construction. It must exist before any
            // notification arrives, because PushNotifikasjonRecvd enables it.
            DoNotRepeatBlinker = new Timer();
            DoNotRepeatBlinker.Elapsed += DoNotRepeatBlinker_Elapsed;
            DoNotRepeatBlinker.Interval = 3000;
            // Static reference used by the static handlers to set this page's tab badge.
            thisUI = this;
            BackgroundColor = Globals.BakgrunnsFarge;
            BackgroundImageSource = Globals.BACKGROUND_IMG_W_TXT;

            var locator = CrossGeolocator.Current;
            locator.PositionChanged += KontrollerData.Locator_PositionChanged;
            KontrollerData.KontrollList.CollectionChanged += KontrollList_CollectionChanged;

            KontrollListaUI = null;
            KontrollListaUI = new ListView()
            {
                IsPullToRefreshEnabled = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                BackgroundColor = Color.Transparent,
            };


            KontrollListaUI.Refreshing += KontrollLista_Refreshing;

            Title = i18n.Tekst("CHECKPOINTS");
            KontrollListaUI.HasUnevenRows = true;
            KontrollListaUI.ItemTemplate = new DataTemplate(typeof(KontrollListe_ViewCell));
            // The list is bound directly to the shared collection, so rows added by AddItem or
            // removed by ClearAllU appear without reassigning ItemsSource.
            KontrollListaUI.ItemsSource = KontrollerData.KontrollList;
            KontrollListaUI.ItemSelected += async (sender, e) =>
            {
                // Resetting SelectedItem below raises ItemSelected again with null, and this
                // return ignores that second event.
                if (e.SelectedItem == null)
                    return;

                Globals.ScreenHeight = this.Height;
                KontrollerEnum selected = (KontrollerEnum)e.SelectedItem;
                int selectedID = selected.KontrollID;
                ((ListView)sender).SelectedItem = null;
                // IDs 0 and 1 are special: 1 opens LandVelgerUI and 0 does nothing. Any other ID
                // clears the badge and opens the detail page for that ID. The selection is cleared
                // first, so the same row can be tapped again.
                if (selected.KontrollID != 0 && selected.KontrollID != 1)
                {
                    TabBadge.SetBadgeText(thisUI, "");
                    await Navigation.PushAsync(new VisKontrollUI(selectedID));
                }
                else if (selected.KontrollID == 1)
                {
                    await Navigation.PushAsync(new LandVelgerUI());
                }
                
            };

            if (Device.RuntimePlatform == Device.iOS)
            {
                IconImageSource = ImageSource.FromFile("text_list2.png");
            }

            Button tipsOssBtn = new Button()
            {
                Text = i18n.Tekst("REPORT_NEW_CHECKPOINT"),
                TextColor = Globals.ButtonTextColor,
                BackgroundColor = Globals.ButtonBackgroundColor,
                BorderRadius = Globals.ButtonBorderRadius,
                BorderWidth = Globals.ButtonBorderWidth,
                BorderColor = Globals.ButtonBorderColor,
                
            };
            StackLayout mainSL = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 3,
                Opacity = .9
            };
            StackLayout bottomSL = new StackLayout
            {
                Padding = new Thickness(10, 10),
                Opacity = .9
            };
            tipsOssBtn.Clicked += TipsOssBtn_Clicked;
            bottomSL.Children.Add(tipsOssBtn);

            mainSL.Children.Add(KontrollListaUI);
            mainSL.Children.Add(bottomSL);
            MTAdView myNewAd = new MTAdView();

            // Both the full-screen ad and the banner are shown only for non-premium users.
            CrossMTAdmob.Current.IsEnabled = true;
            if (!Globals.premium)
            {
                FullAd.ShowFullAd();

                myNewAd.WidthRequest = Width;
                myNewAd.HeightRequest = 60;
                myNewAd.AdsFailedToLoad += AdBannerTest_AdsFailedToLoad;
                // Android uses its own banner ID; every other platform uses the iOS ID.
                if (Device.RuntimePlatform == Device.Android)
                {
                    myNewAd.AdsId = Globals.BannerAdsID_Android;
                }
                else
                {
                    myNewAd.AdsId = Globals.BannerAdsID_iOS;
                }
                mainSL.Children.Add(myNewAd);
            }
		
			Content = mainSL;
            HentKontrollerData oppdaterKontroller = new HentKontrollerData();
            // The initial load passes its fourth flag as true, unlike the refresh and notification
            // reloads, which pass the first flag.
            oppdaterKontroller.HentKontroller(false, false, false, true);
        }

        /// <summary>
        /// Ends the 3-second lockout that prevents repeated pulses, and stops the timer so it fires
        /// only once per pulse.
        /// </summary>
        private void DoNotRepeatBlinker_Elapsed(object sender, ElapsedEventArgs e)
        {
            BlinkerIsBusy = false;
            DoNotRepeatBlinker.Enabled = false;
        }

        private void KontrollList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            PKDebugger.ConsoleOutput("Me har endra data ja");
        }

        /// <summary>
        /// Users who have accepted the rules wait for a fresh location before the report form
        /// opens. Everyone else sees the info page instead.
        /// </summary>
        private async void TipsOssBtn_Clicked(object sender, EventArgs e)
        {
            if (Globals.AcceptedCheckpointRulez)
            {
                await GPS_Systemet.oppdaterKordinatermLoading();
                await Navigation.PushAsync(new TipsKontrollUI_KontrollSkjema());
            }
            else
            {
                await Navigation.PushAsync(new TipsKontrollUI_InfoPage());
            }
        }

        private void AdBannerTest_AdsFailedToLoad(object sender, MTEventArgs e)
        {
            PKDebugger.ConsoleOutput("[ADS] (EEE) Could not load banner ad");
        }

        /// <summary>
        /// Asks for a location update each time the page becomes visible.
        /// </summary>
        protected override async void OnAppearing()
        {
            await GPS_Systemet.oppdaterKordinater(false);
        }

        public void kontrollerFerdigCB(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Pull-to-refresh clears the badge and reloads with the same flags a push notification
        /// uses.
        /// </summary>
        private void KontrollLista_Refreshing(object sender, EventArgs e)
        {
            TabBadge.SetBadgeText(thisUI, "");
            retKontrollListe.HentKontroller(true, false, false, false);
        }
    }

    /// <summary>
    /// Holds the display values of one list row, as built by KontrollerData.AddItem.
    /// </summary>
    public class KontrollerEnum
    {
        public ImageSource ImageSource { get; set; }
        public string Name { get; set; }
        public string Avstand { get; set; }
        public Color AvstandFarge { get; set; }
        public Color TidspunktFarge { get; set; }
        public string AntallKommentarer { get; set; }
        public string Melding { get; set; }
        public int KontrollID { get; set; }
        public string Lengdegrad { get; set; }
        public string Breddegrad { get; set; }
        public string Tidspunkt { get; set; }
        public string SistSett { get; set; }
        public Color SistSettFarge { get; set; }
        public Boolean Synlig { get; set; }
    }

    /// <summary>
    /// Owns the single static collection that KontrollerUI binds to. Rows enter it only through
    /// AddItem and leave it only through ClearAllU.
    /// </summary>
    public static class KontrollerData
    {
        public static ObservableCollection<KontrollerEnum> KontrollList = new ObservableCollection<KontrollerEnum>();
        public static void SorterEtterAvstand()
        {
        }
        public static void Locator_PositionChanged(object sender, PositionEventArgs e)
        {
        }
        /// <summary>
        /// Builds one row from raw values, formats its texts and appends it to KontrollList. As a
        /// side effect it also sets Globals.ErInnloggetIApp to true.
        /// </summary>
        public static void AddItem(string img, string Name, string Avstand, string Melding, int kontroller_id, string lengdegrad, string breddegrad,
                                    string tidato, Color tidspunktFarge, Color avstandFarge, int comments, string sist_sett, Color sist_sett_farge,int sist_sett_unix)
        {
            Globals.ErInnloggetIApp = true;
            KontrollerEnum nyKontroll = new KontrollerEnum();
            // A latitude below 1 or a failed GPS check replaces the distance with the
            // GPS-deactivated text. Otherwise "3.2" becomes "3.2 " followed by the localized
            // km-away text.
            if (GPS_Systemet.HentLatitude() < 1 || !GPS_Systemet.SjekkGPSOverall())
            {
                nyKontroll.Avstand = i18n.Tekst("GPS_DEACTIVATED");
            }
            else
            {
                nyKontroll.Avstand = Avstand + " " + i18n.Tekst("KM_AWAY");
            }
            nyKontroll.Melding = Melding;
            nyKontroll.Name = Name;
            nyKontroll.ImageSource = img;
            nyKontroll.KontrollID = kontroller_id;
            nyKontroll.Lengdegrad = lengdegrad;
            nyKontroll.Breddegrad = breddegrad;
            nyKontroll.Tidspunkt = tidato;
            nyKontroll.AvstandFarge = avstandFarge;
            nyKontroll.SistSettFarge = sist_sett_farge;
            nyKontroll.TidspunktFarge = tidspunktFarge;

            // A sist_sett_unix of 0 hides the last-seen line and leaves SistSett null; any other
            // value shows it with its localized prefix.
            if (sist_sett_unix == 0)
            {                
                nyKontroll.Synlig = false;
            }
            else
            {
                nyKontroll.Synlig = true;             
                nyKontroll.SistSett = i18n.Tekst("LAST_SEEN")+": " + sist_sett;
            }
            

            // Rows with ID 0 get no comment-count text. Otherwise, for example, 5 becomes "5 "
            // followed by the localized comments word.
            if (nyKontroll.KontrollID != 0)
            {              
                nyKontroll.AntallKommentarer = comments+" "+i18n.Tekst("COMMENTS");
            }
            // Adding raises CollectionChanged, which both the bound list view and
            // KontrollList_CollectionChanged observe.
            KontrollList.Add(nyKontroll);
        }
        public static void ClearAllU()
        {
            KontrollList.Clear();
        }

        public static int GetKontrollID(int index)
        {
            return 0;
        }
    }

    public class VisKontrollBildeUI : ContentPage
    {
        /// <summary>
        /// Shows only a fixed placeholder label.
        /// </summary>
        public VisKontrollBildeUI(String bilde)
        {
            StackLayout sl = new StackLayout();
            sl.Children.Add(new Label { Text = "Hello ContentPage" });
            Content = sl;
        }
    }
}
