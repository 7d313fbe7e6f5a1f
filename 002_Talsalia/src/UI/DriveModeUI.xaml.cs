/*
 * Hosts a map page that mirrors the shared static pinLista onto map pins and drives map mode
 * through action-sheet menus. NyKontrollDetected adds an entry only when its kid is new, and
 * RenskGamleKontroller drops entries whose kid is missing from a received record line. Both edits
 * raise CollectionChanged, and PinLista_CollectionChanged applies them to the map on the main
 * thread and hooks or unhooks pin clicks, which open VisKontrollUI. The constructor must run
 * before any static helper, because it stores this page's map in the static _kartet that clearpins
 * and the collection handler use. SoftBlink separately animates the navigation bar colour.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Talsalia.Systemer.KartModus;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Talsalia.UI
{
    /// <summary>
    /// KartModus_HOVED_TAB
    /// </summary>
    ///
    public partial class DriveModeUI : ContentPage
    {
        //ALLE KONTROLLER SOM LEGGES TIL I KARTET LAGRES HER! LISTA OVER PIN MED TILHØRENDE INFORMASJON! (brukes for opprettelse og sjekk om pin allerede eksisterer)
        public static ObservableCollection<PinKontrollerData> pinLista = new ObservableCollection<PinKontrollerData>();
        /// <summary>
        /// Static reference to the map of the constructed page; null until the constructor assigns
        /// it, so static helpers that use it would throw before then.
        /// </summary>
        private static Map _kartet = null;
        /// <summary>
        /// Set up in the constructor as a 3000 ms timer; its Elapsed handler turns itself off, so
        /// each enable yields at most one tick.
        /// </summary>
        public System.Timers.Timer DoNotRepeatBlinker;
        public bool BlinkerIsBusy;

        /// <summary>
        /// Fades the navigation bar between c1 and c2 for 1000 loop passes, then restores the
        /// global bar colour and returns 0. CycleTime_ms must be at least 2, so that halfCycle is
        /// non-zero. The application's MainPage must be a NavigationPage, or the cast yields null.
        /// </summary>
        public async Task<int> SoftBlink(Color c1, Color c2, short CycleTime_ms, bool BkClr)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            short halfCycle = (short)Math.Round((CycleTime_ms * 0.5));

            int counter = 0;
   
            while (true)
            {
                // Each pass waits at least 1 ms, so 1000 passes take at least about one second,
                // often longer.
                await Task.Delay(1);

                long ms = sw.ElapsedMilliseconds;

                long bski = ms % CycleTime_ms;

                // Triangle wave from 1 down to 0 and back within each cycle. With CycleTime_ms
                // 1000, halfCycle is 500: at 0 ms the ratio is 1 (pure c2), at 500 ms it is 0
                // (pure c1), and at 250 ms it is 0.5, the midpoint colour.
                double timeRat = (Math.Abs(bski - halfCycle) / (double)halfCycle);

                // Linear blend per channel; Xamarin.Forms colour channels are doubles in 0..1,
                // which Color.FromRgb(double, double, double) accepts.
                double r = (c2.R - c1.R) * timeRat + c1.R;
                double g = (c2.G - c1.G) * timeRat + c1.G;
                double b = (c2.B - c1.B) * timeRat + c1.B;
                counter++;

                var _navigationBar = Application.Current.MainPage as NavigationPage;

                _navigationBar.BarBackgroundColor = Color.FromRgb(r,g,b);

                // The pass count, not elapsed time, ends the animation; the final assignment
                // undoes the last blended colour.
                if (counter == 1000)
                {
                    _navigationBar.BarBackgroundColor = Globals.NavigasjonBarBakgrunnsfarge;
                    break;
                }

                if (BkClr == false)
                {
                    continue;
                }
            }

            return 0;
        }

        /// <summary>
        /// Does nothing while map mode is already running. With working GPS, premium users start
        /// map mode at once with demo false. Others get a sheet offering a demo start
        /// (startKartModus(true, true)) or the premium purchase page. Without GPS, only an alert is
        /// shown.
        /// </summary>
        public static async void showDriveModeMenu(DriveModeUI _DriveModeUI)
        {
            if (!Globals.kart_modus_running)
            {
                if (GPS_Systemet.SjekkGPSOverall())
                {
                    //Acr notifcation ved episoder der brukeren ikke har premium
                    Action enableMapMode = () =>
                    {
                        // start drivemodus aktivt demo
                        DriveModeSystem.startKartModus(true, true);
                    };

                    Action disableMapMode = () =>
                    {
                        DriveModeSystem.stopKartModus();
                    };

                    Action GoToBuyPremiumScreen = () =>
                    {
                        // The navigation push uses the page passed in, because this method is
                        // static and has no page of its own.
                        _DriveModeUI.Navigation.PushAsync(new KjopPremiumUI());
                    };

                    //DRIVEMODE DEMO ACR

                    ActionSheetConfig config = new ActionSheetConfig();

                    if (Globals.premium)
                    {
                        DriveModeSystem.startKartModus(false, true);
                    }
                    else
                    {
                        // KARTMODUS DEMO DIALOG
                        config.Title = i18n.Tekst("MAP_MODE_DEMO_YES_OR_NO");
                        config.Add(i18n.Tekst("YES_WITHOUT_BACKGROUND"), enableMapMode);
                        config.Add(i18n.Tekst("WHAT_IS_PREMIUM"), GoToBuyPremiumScreen);
                        config.SetCancel(i18n.Tekst("CANCEL"));
                        // The sheet is shown without awaiting; the chosen action runs later from
                        // the dialog callback.
                        UserDialogs.Instance.ActionSheet(config);
                    }
                }
                else
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_ACTIVATE_MAP_MODE_MISSING_GPS"));
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread, not the UI thread; it only resets the flag and stops the timer.
        /// </summary>
        private void DoNotRepeatBlinker_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            BlinkerIsBusy = false;
            DoNotRepeatBlinker.Enabled = false;
        }

        /// <summary>
        /// InitializeComponent must come before any access to the XAML-named controls used below.
        /// </summary>
        public DriveModeUI()
        {
            DoNotRepeatBlinker = new System.Timers.Timer();
            DoNotRepeatBlinker.Elapsed += new System.Timers.ElapsedEventHandler(DoNotRepeatBlinker_Elapsed);
            DoNotRepeatBlinker.Interval = 3000;
            if (Device.RuntimePlatform == "iOS")
            {
                IconImageSource = "map_pin.png";
            }

            Title = i18n.Tekst("GPS");

            // The named controls (mainFrame, speedFrame, kartet and so on) exist only after this
            // call.
            InitializeComponent();
            BackgroundImageSource = Globals.BACKGROUND_IMG;

            // Hands this page to DriveModeSystem before the pin handler is attached and before
            // _kartet is set.
            DriveModeSystem.initKartModus(this);
            // The handler sits on the static list, so every constructed page subscribes again to
            // the same collection.
            pinLista.CollectionChanged += PinLista_CollectionChanged;

            // Initial visibility follows the global settings; OnAppearing reapplies them each time
            // the page is shown.
            if (Globals.VisKomFylke == false)
            {
                mainFrame.IsVisible = false;
            }

            if (Globals.VisSpeedometer == false)
            {
                speedFrame.IsVisible = false;
            }

            if (Globals.VisFartsgrense == false)
            {
                speedlimitImg.IsVisible = false;
            }

            // Starts hidden; nothing in this class shows it again.
            checkpointAheadFrame.IsVisible = false;

            //Pynting av UI
            mainFrame.BackgroundColor = Globals.BakgrunnsFarge;
            locationLabel.TextColor = Globals.TekstFarge;

            speedFrame.BackgroundColor = Globals.BakgrunnsFarge;
            speedFrame.BorderColor = Globals.BorderFrameFarge;

            mainFrame.BorderColor = Globals.BorderFrameFarge;
            overSpeedFrame.BorderColor = Globals.BorderFrameFarge;
            overSpeedFrame.BackgroundColor = Globals.BakgrunnsFarge;

            checkpointAheadFrame.BackgroundColor = Globals.BakgrunnsFarge;
            checkpointAheadFrame.BorderColor = Globals.BorderFrameFarge;

            cpAheadLabel.TextColor = Globals.TekstFarge;

            overSpeedFrame.IsVisible = false;
            speedLabel.TextColor = Globals.TekstFarge;
            locationDesc.TextColor = Globals.TekstFarge;

            cpAheadLabel.Text = i18n.Tekst("CHECKPOINT_IN");
            locationLabel.Text = i18n.Tekst("DRIVEMODE_DISABLED");

            // Publishes this page's map to the static field used by clearpins, bevegKart and the
            // collection handler.
            _kartet = kartet;
            nykontrollButton.Clicked += NykontrollButton_Clicked;
            menuButton.Clicked += MenuButton_Clicked;
            enableDriveMode.Clicked += EnableDriveMode_Clicked;
        }

        private void PanMap_PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            PKDebugger.ConsoleOutput("MAP PINCHED YES");
        }

        private void EnableDriveMode_Clicked(object sender, EventArgs e)
        {
            // The null sender and args are fine, because MenuButton_Clicked never reads them.
            MenuButton_Clicked(null, null);
        }

        protected override void OnAppearing()
        {
            // The speedometer only reappears while map mode runs; otherwise it keeps whatever
            // visibility it already had.
            if (Globals.kart_modus_running)
            {
                speedFrame.IsVisible = Globals.VisSpeedometer;
            }


            mainFrame.IsVisible = Globals.VisKomFylke;
            speedlimitImg.IsVisible = Globals.VisFartsgrense;

            // When map mode is off, nothing else moves the map, so it is centred on the last
            // stored GPS position with a 1 km radius.
            if (Globals.kart_modus_running == false)
            {
                Position position = new Position(GPS_Systemet.latitude, GPS_Systemet.longitude);

                kartet.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromKilometers(1)));
            }

            base.OnAppearing();
        }

        // dette kalles fra knapp "demo-kjoring" bg-loop skal ikke kjøres den har tilgang til kart modus tab
        private static void startKartModusUtenBG(bool demo)
        {
            DriveModeSystem.startKartModus(demo, true);
        }

        /// <summary>
        /// Clears map pins only while map mode runs, and leaves pinLista as it is.
        /// </summary>
        public static void clearpins()
        {
            if (Globals.kart_modus_running)
            {
                _kartet.Pins.Clear();
            }
        }

        public void bevegKart(Position ses)
        {
            if (Globals.KartFolgEtter)
            {
                // Reusing the current VisibleRegion radius keeps the user's zoom while recentring
                // on the new position.
                _kartet.MoveToRegion(MapSpan.FromCenterAndRadius(ses, _kartet.VisibleRegion.Radius));
            }
        }

        public void stopShowingUser()
        {
            _kartet.IsShowingUser = false;
        }

        public void startShowingUser()
        {
            _kartet.IsShowingUser = true;
        }

        public void IngenKontroller()
        {
            // Clear raises a Reset event, and the handler then empties the map's pins.
            pinLista.Clear();
        }

        /// <summary>
        /// Iterates over a copy because entries are removed from pinLista during the loop. A kid
        /// counts as present if a record in linje ('#'-separated) has it as its first '|' field.
        /// </summary>
        public void RenskGamleKontroller(String linje)
        {
            // Example: with linje "12|a|b#15|c", entries with kid 12 or 15 stay, while an entry
            // with kid 7 is removed from both the map and the list.
            foreach (PinKontrollerData _pin in pinLista.ToList())
            {
                if (!linje.Split('#').Any(r => r.Split('|')[0] == _pin.kid.ToString()))//hvis våre lagrede ikker ikke eksisterer på kontrollder mottatt
                {
                    PKDebugger.ConsoleOutput("(!!!) DENNE KONTORLLEN FINNES IKKE LENGER, SKAL FJERNES FRA MAP OG LISTE!");
                    kartet.Pins.Remove(_pin.kontrollPin);//Fjerner pinnen fra kartet.
                    // Removing from the list also raises a Remove event, whose handler removes the
                    // same pin again on the main thread and unhooks its click.
                    pinLista.Remove(_pin);//Fjerner kontrolldataen fra vår lister.
                }
            }
        }

        /// <summary>
        /// Matches only on kid. If the kid is already listed, the new ktrl is dropped and the
        /// existing pin object stays on the map.
        /// </summary>
        public void NyKontrollDetected(DriveModePINS ktrl, int kid)
        {
            PinKontrollerData _pin = new PinKontrollerData();

            _pin.kid = kid;
            _pin.kontrollPin = ktrl;


            bool _funnet = false;
            foreach (PinKontrollerData _pinL in pinLista)//Lista som viser våre aktive PINS som ligger i kartet.
            {
                if (_pinL.kid == _pin.kid)
                {
                    PKDebugger.ConsoleOutput("!!! Denne kontrollen eksisterer");
                    _funnet = true;
                }
            }

            if (_funnet == false)
            {
                PKDebugger.ConsoleOutput("*** Pinnen eksisterer ikke, legg til");

                pinLista.Add(_pin);//Denne kaller en ovverride av collectionChanged "eventhandler".
            }
        }

        /// <summary>
        /// The first menu entry toggles with Globals.kart_modus_running, so the sheet offers either
        /// start or stop, followed by Settings and Cancel.
        /// </summary>
        private void MenuButton_Clicked(object sender, EventArgs e)
        {
            //Stopp Kartmodus
            Action stopMapMode = () =>
            {
                DriveModeSystem.stopKartModus();
            };

            Action startSettings = () =>
            {
                Navigation.PushAsync(new KartModusInstillinger());
            };

            Action startMapMode = () =>
            {
                // Goes through showDriveModeMenu, so the GPS check and premium check apply here
                // too.
                showDriveModeMenu(this);
            };

            //Meny.
            ActionSheetConfig menu = new ActionSheetConfig();

            menu.Title = i18n.Tekst("MENU");

            if (!Globals.kart_modus_running)
            {
                menu.Add(i18n.Tekst("ACTIVATE_MAP_MODE"), startMapMode);
            }
            else
            {
                menu.Add(i18n.Tekst("STOP_MAP_MODE"), stopMapMode);
            }

            menu.Add(i18n.Tekst("SETTINGS"), startSettings);
            menu.SetCancel(i18n.Tekst("CANCEL"));
            UserDialogs.Instance.ActionSheet(menu);
        }

        private async void NykontrollButton_Clicked(object sender, EventArgs e)
        {
            //Oppdater kordinater
            if (Globals.kart_modus_running == false)
            {
                // Coordinates are refreshed here only when map mode is off; the form opens after
                // the refresh finishes.
                await GPS_Systemet.oppdaterKordinatermLoading();
            }

            await Navigation.PushAsync(new TipsKontrollUI_KontrollSkjema());
        }

        /// <summary>
        /// Any failure while centring is reported through SendErrorHjem with the exception message;
        /// the method returns true whether or not it failed.
        /// </summary>
        private async Task<bool> oppdaterKartInit()
        {
            try
            {
                Position position = new Position(GPS_Systemet.latitude, GPS_Systemet.longitude);

                kartet.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromKilometers(1)));

                PKDebugger.ConsoleOutput("GPS lat lon: " + GPS_Systemet.longitude);
            }
            catch (Exception e)
            {
                ServerKommunikasjon _mailservice = new ServerKommunikasjon();
                _mailservice.SendErrorHjem("(EEE) KartModusUITab.cs / constructor / oppdaterKartInit: " + e.Message);
            }
            return true;
        }

        /// <summary>
        /// TANKE:Ut fra _e som viser events vi fanger opp her, gjør vi en endring for å legge til PINS til map på main thread og koble click handlere.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PinLista_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Map pins are a UI collection, so each change is marshalled to the main thread. iOS
            // wires onWindowClick and other platforms wire Clicked, matching the unhook code
            // below.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Each lambda captures its own _pin, because a C# foreach variable is fresh in
                // every iteration.
                foreach (PinKontrollerData _pin in e.NewItems)
                {
                    PKDebugger.ConsoleOutput("Dette er den nye tillagte kontroll: " + _pin.kid);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _kartet.Pins.Add(_pin.kontrollPin);

                        if (Device.RuntimePlatform == "iOS")
                        {
                            _pin.kontrollPin.onWindowClick += Kontroll_pinne_Clicked;
                        }
                        else
                        {
                            _pin.kontrollPin.Clicked += Kontroll_pinne_Clicked;
                        }
                    });
                }
            }

            //Handle remove
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // OldItems holds the removed entries, so each pin is taken off the map and its
                // click handler detached.
                foreach (PinKontrollerData _Kontrolldata in e.OldItems)
                {
                    PKDebugger.ConsoleOutput("Dette er kontrollen som skal fjernes: " + _Kontrolldata.kid);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _kartet.Pins.Remove(_Kontrolldata.kontrollPin);

                        if (Device.RuntimePlatform == "iOS")
                        {
                            _Kontrolldata.kontrollPin.onWindowClick -= Kontroll_pinne_Clicked;
                        }
                        else
                        {
                            _Kontrolldata.kontrollPin.Clicked -= Kontroll_pinne_Clicked;
                        }
                    });
                }
            }

            // Reset carries no OldItems, and by the time the main-thread callback runs the list
            // reflects its current contents. Pins.Clear then empties the map of all pins,
            // including any not tracked in pinLista.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                PKDebugger.ConsoleOutput("Listen vår ble tømt!!!");

                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (PinKontrollerData _pin in pinLista)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (Device.RuntimePlatform == "iOS")
                            {
                                _pin.kontrollPin.onWindowClick -= Kontroll_pinne_Clicked;
                            }
                            else
                            {
                                _pin.kontrollPin.Clicked -= Kontroll_pinne_Clicked;
                            }
                        });
                    }
                    _kartet.Pins.Clear();
                });
            }
        }

        /// <summary>
        /// Når en kontroll-pin er klikket, åpnes kontrollen i VisKontrollUI.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Kontroll_pinne_Clicked(object sender, EventArgs e)
        {
            PKDebugger.ConsoleOutput("KLIKKET PÅ EN KONTROLL!!");
            // The sender is assumed to be the DriveModePINS that raised Clicked or onWindowClick;
            // any other type throws on the cast.
            DriveModePINS pinClicked = (DriveModePINS)sender;

            foreach (PinKontrollerData _data in pinLista)
            {
                // Looks up the list entry whose pin kid matches and opens the detail page with
                // that entry's kid. Because NyKontrollDetected keeps list kids unique, this
                // usually matches once.
                if (_data.kontrollPin.kid == pinClicked.kid)
                {
                    await Navigation.PushAsync(new VisKontrollUI(_data.kid));
                }
            }
        }

        //Liste class inneholder:
        //1. pinKontroll
        //2. kid
        public class PinKontrollerData : INotifyPropertyChanged
        {
            /// <summary>
            /// Declared to satisfy INotifyPropertyChanged; neither property raises it, so bindings
            /// do not see changes.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Pairs the pin shown on the map with the kid used for duplicate checks and for
            /// opening the detail page.
            /// </summary>
            public DriveModePINS kontrollPin { get; set; }//TypeKartPin
            public int kid { get; set; }
        }
    }
}
