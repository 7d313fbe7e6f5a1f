/*
 * Runs drive (map) mode. initKartModus hands over the page, startKartModus checks GPS and
 * background permission, and initDriveMode starts position updates, optional compass readings and
 * two repeating timers. Each position update refreshes the speed readout and the speed-limit
 * warning. It also tracks the nearest checkpoint ahead within range and draws its distance,
 * colouring, alert sound and direction needle on the page. The 5-second timer asks the server for
 * the place name and speed limit, and the 10-second timer fetches nearby checkpoints as map pins.
 * All state is static and shared between these callbacks, and stopKartModus removes the
 * subscriptions and resets the checkpoint state.
 */
using System;
using System.Threading;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;
using Talsalia.UI;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Plugin.SimpleAudioPlayer;
using Acr.UserDialogs;
using Plugin.InAppBilling;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Plugin.Badge.Abstractions;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System.Globalization;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;


namespace Talsalia.Systemer.KartModus
{
    public static class DriveModeSystem
    {
        /// <summary>
        /// Page that every handler writes into; set only by initKartModus and needed before any
        /// start or stop.
        /// </summary>
        private static DriveModeUI _drivemodeUI;
        private static System.Timers.Timer hent_gps_kontroller_traad = new System.Timers.Timer();  // 10 seconds
        private static System.Timers.Timer hent_location_traad = new System.Timers.Timer();  // every 5 seconds
        public static bool demo_ran = false;
        private static System.Timers.Timer kart_modus_demo = new System.Timers.Timer();
        /// <summary>
        /// Holds the fine tables that are downloaded on each start and queried by sjekkLovbrudd.
        /// </summary>
        private static Fartsboter fartsboter = new Fartsboter();
        private static IGeolocator gpsSystem = CrossGeolocator.Current;
        private static double speed;                                   //kartmodus / farten
        private static double pos_lat;                                   //Lat
        private static double pos_lon;                                   //kartmodus / Lon
        private static double altitude;                                  //kartmodus / Høyde
        private static int hastighet;                                    //kartmodus / Farten i int
        /// <summary>
        /// Latest speed limit from retLocation. The starting value 999 fails the &lt; 500 test in
        /// sjekkLovbrudd, so no fine is shown before the first reply arrives; a limit of 0 hides
        /// the overspeed frame.
        /// </summary>
        private static int fartsgrense = 999;
        /// <summary>
        /// Nearest checkpoint ahead, chosen in GpsSys_PositionChanged. The field keeps its value
        /// after _closest_pin_set goes false, and the compass handler tests this field rather than
        /// the flag.
        /// </summary>
        private static DriveModePINS _closest_pin = null;
        private static bool _closest_pin_set = false;
        private static bool _is_close_to_cp = false;
        /// <summary>
        /// Makes the zone sound and flash play once per approach; it is cleared whenever the
        /// tracked checkpoint is dropped and on stop.
        /// </summary>
        private static bool _is_close_to_cp_notified = false;
        private static System.Timers.Timer testTimer = new System.Timers.Timer();

        // Stop kartmodus
        public static void stopKartModus()
        {
            // Reverses initDriveMode: listening and both timers stop, and each handler that a
            // start added with += is removed here. Starts and stops must therefore alternate, or
            // each tick would run its handler twice.
            DeviceDisplay.KeepScreenOn = false;
            gpsSystem.StopListeningAsync();
            Globals.kart_modus_running = false;
            hent_gps_kontroller_traad.Enabled = false;
            hent_location_traad.Enabled = false;
            _drivemodeUI.enableDriveMode.IsVisible = true;

            // Nullstille stuff
            gpsSystem.PositionChanged -= GpsSys_PositionChanged;
            hent_gps_kontroller_traad.Elapsed -= hent_gps_kontroller;
            hent_location_traad.Elapsed -= hent_location;
            _drivemodeUI.locationLabel.Text = i18n.Tekst("STOPPED");
            _drivemodeUI.speedLabel.Text = "0 " + i18n.Tekst("KPH");
            _drivemodeUI.speedFrame.IsVisible = false;
            _drivemodeUI.overSpeedFrame.IsVisible = false;
            _drivemodeUI.checkpointAheadFrame.IsVisible = false;
            Compass.ReadingChanged -= Compass_ReadingChanged;
            // Resets the checkpoint tracking, so the next run picks its nearest checkpoint afresh.
            _closest_pin = null;
            _closest_pin_set = false;
            _is_close_to_cp_notified = false;
            _drivemodeUI.stopShowingUser();
            DriveModeUI.pinLista.Clear();
        }

        /// <summary>
        /// Runs on each GPS fix. The stored position and speed readout are updated on every fix.
        /// The speed warning, checkpoint search and map move happen only in the foreground; in the
        /// background the checkpoint frame is hidden instead.
        /// </summary>
        private static void GpsSys_PositionChanged(object sender, PositionEventArgs e)
        {
            // Updateres ved location endring
            pos_lat = e.Position.Latitude;
            // The two timers send these last-fix coordinates to the server; before the first fix
            // both hold 0.
            pos_lon = e.Position.Longitude;
			// Position.Speed is in metres per second, and multiplying by 3.6 gives km/h, so 10 m/s
			// shows as 36.
			speed = 3.6 * e.Position.Speed;
			altitude = e.Position.Altitude;
			_drivemodeUI.speedLabel.Text = Convert.ToInt16(speed).ToString() + " " + i18n.Tekst("KPH");
			// Convert.ToInt16 rounds to the nearest whole number, and halves go to the even one:
			// 36.5 becomes 36 and 37.5 becomes 38.
			hastighet = Convert.ToInt16(speed);
			Globals.speed = hastighet;

			if (!Globals.ErIBakgrunn)
            {
                // With a limit of 0 the warning is hidden. Otherwise a speed above the limit goes
                // to sjekkLovbrudd, which may show the frame, and a speed at or below the limit
                // hides it.
                if (fartsgrense == 0)
                {
                    _drivemodeUI.overSpeedFrame.IsVisible = false;
                }
                else
                {
                    if (speed > fartsgrense && speed != fartsgrense)
                    {
                        sjekkLovbrudd();
                    }
                    else
                    {
                        _drivemodeUI.overSpeedFrame.IsVisible = false;
                    }
                }
            }

			// Sjekke kontroller i heading
			GPS_Systemet.latitude = pos_lat;
			// The compass handler and UpdateHeadingNeedle read the user's position from
			// GPS_Systemet, so these stores must come before the checkpoint checks below.
			GPS_Systemet.longitude = pos_lon;
            PKDebugger.ConsoleOutput("[DRIVEMODE] Location now: Lat: " + pos_lat.ToString() + ", Lon: " + pos_lon.ToString());
            // The checkpoint search needs the feature switched on as well as the app in the
            // foreground.
            if (Globals.ErIBakgrunn == false && Globals.CheckpointAheadEnabled == true)
            {
                // Every chosen pin is cast to DriveModePINS. A pin qualifies when its whole-number
                // 'K' distance is within MaxDistanceToCheckpointAhead and it lies in the direction
                // of travel. The first qualifier is taken, and a later one replaces it only if its
                // 'M' distance is smaller. Because the flag survives between fixes, the choice
                // carries over and only a closer pin displaces it.
                foreach (var kontroll in _drivemodeUI.kartet.Pins)
                {

                    if (GPS_Systemet.AvstandFraKontroll(kontroll.Position.Latitude, kontroll.Position.Longitude, 'K') <= Globals.MaxDistanceToCheckpointAhead )
                    {
                        if (GPS_Systemet.AmIHeadingThisDirection(kontroll.Position.Latitude, kontroll.Position.Longitude))
                        {
                            if (_closest_pin_set == false)
                            {
                                _closest_pin = (DriveModePINS)kontroll;
                                _closest_pin_set = true;
                            }
                            else
                            {
                                if (GPS_Systemet.AvstandFraKontroll(kontroll.Position.Latitude, kontroll.Position.Longitude, 'M') < GPS_Systemet.AvstandFraKontroll(_closest_pin.Position.Latitude, _closest_pin.Position.Longitude, 'M'))
                                {
                                    // Dobbeltsjekk denne kontrollen også er i heading
                                    if (GPS_Systemet.AmIHeadingThisDirection(kontroll.Position.Latitude, kontroll.Position.Longitude))
                                        _closest_pin = (DriveModePINS)kontroll;
                                }
                            }
                        }

                    }
                }

                // Sjekke om den closest pin eksisterer i Pins array
                if (_closest_pin_set == true)
                {
                    // The tracked pin is dropped when it leaves the heading, is no longer on the
                    // map, or lies beyond the maximum distance. Each drop also rearms the zone
                    // alert.
                    if (GPS_Systemet.AmIHeadingThisDirection(_closest_pin.Position.Latitude, _closest_pin.Position.Longitude) == false)
                    {
                        PKDebugger.ConsoleOutput("(EEE) Kontrollen er ikke lenger i vår heading, avslutt...");
                        _is_close_to_cp_notified = false;
                        _closest_pin_set = false;
                    }
                    if (_drivemodeUI.kartet.Pins.Contains(_closest_pin) == false)
                    {
                        _is_close_to_cp_notified = false;
                        _closest_pin_set = false;
                    }
                    if (GPS_Systemet.AvstandFraKontroll(_closest_pin.Position.Latitude, _closest_pin.Position.Longitude, 'K') > Globals.MaxDistanceToCheckpointAhead)
                    {
                        _is_close_to_cp_notified = false;
                        _closest_pin_set = false;
                    }
                }

                if (_closest_pin_set == true)
                {
                    // While a pin is still tracked, the frame shows its distance and address and
                    // turns the needle.
                    _drivemodeUI.checkpointAheadFrame.IsVisible = true;
                    int avstandskontroll = GPS_Systemet.AvstandFraKontroll(_closest_pin.Position.Latitude, _closest_pin.Position.Longitude, 'K');
                    // The 'K' distance is a whole number. Below 1, the label switches to the 'M'
                    // distance with an m suffix; otherwise the fractional 'K' distance is shown
                    // with km, such as 2.4km.
                    if (avstandskontroll < 1)
                    {
                        _drivemodeUI.metersLeftLabel.Text = GPS_Systemet.AvstandFraKontroll(_closest_pin.Position.Latitude, _closest_pin.Position.Longitude, 'M').ToString() + "m";
                        _drivemodeUI.locationDesc.Text = _closest_pin.Address;
                        UpdateHeadingNeedle();

						// The zone is the last 200 m before the checkpoint.
						if (GPS_Systemet.AvstandFraKontroll(_closest_pin.Position.Latitude, _closest_pin.Position.Longitude, 'M') < 200)
  							_is_close_to_cp = true;
						else
							_is_close_to_cp = false;

						if (_is_close_to_cp == true)
                        {
							_drivemodeUI.cpAheadLabel.Text = i18n.Tekst("CHECKPOINT_ZONE");
							_drivemodeUI.cpAheadLabel.TextColor = Color.Red;
                            _drivemodeUI.checkpointAheadFrame.BackgroundColor = Color.Yellow;
                            // The flash and sound fire once on entering the zone.
                            // _is_close_to_cp_notified stays true until the pin is dropped or map
                            // mode stops, so staying inside the zone does not repeat them.
                            if (_is_close_to_cp_notified == false)
                            {
                                // The flash starts only when no blink is already running and
                                // flashing is enabled; the busy flag and DoNotRepeatBlinker are
                                // set before SoftBlink. The sound plays in either case.
                                if (_drivemodeUI.BlinkerIsBusy == false && Globals.FlashBarOnNotification == true)
                                {
                                    _drivemodeUI.BlinkerIsBusy = true;
                                    _drivemodeUI.DoNotRepeatBlinker.Enabled = true;
                                    _drivemodeUI.SoftBlink(Color.Red, Color.Blue, 500, true);
                                }
                                ISimpleAudioPlayer player = CrossSimpleAudioPlayer.Current;
                                player.Load("gps_kontroll.caf");
                                player.Play();
                                _is_close_to_cp_notified = true;
                            }
						} else
                        {
							// Outside the zone, the frame returns to the normal theme colours.
							_drivemodeUI.cpAheadLabel.Text = i18n.Tekst("CHECKPOINT_IN");
							_drivemodeUI.checkpointAheadFrame.BackgroundColor = Globals.BakgrunnsFarge;
                            _drivemodeUI.cpAheadLabel.TextColor = Globals.TekstFarge;
						}
                    }
                    else
                    {
                        _drivemodeUI.metersLeftLabel.Text = GPS_Systemet.AvstandFraKontrollDouble(_closest_pin.Position.Latitude, _closest_pin.Position.Longitude, 'K').ToString() + "km";
                        _drivemodeUI.cpAheadLabel.Text = i18n.Tekst("CHECKPOINT_IN");
                        _drivemodeUI.checkpointAheadFrame.BackgroundColor = Globals.BakgrunnsFarge;
                        _drivemodeUI.cpAheadLabel.TextColor = Globals.TekstFarge;
                        _drivemodeUI.locationDesc.Text = _closest_pin.Address;
                        UpdateHeadingNeedle();
                    }
                } else
                {
                    _drivemodeUI.checkpointAheadFrame.IsVisible = false;
                }
                
                // Sett kart til ny location
                _drivemodeUI.bevegKart(new Xamarin.Forms.Maps.Position(e.Position.Latitude, e.Position.Longitude));
            }
            else
            {
                _drivemodeUI.checkpointAheadFrame.IsVisible = false;
            }
        }

        /// <summary>
        /// Shows the fine for the current speed against the current limit only when the fine tables
        /// have downloaded, the limit is below 500 and not 0, and fines are switched on. Otherwise
        /// the overspeed frame keeps whatever visibility it had.
        /// </summary>
        private static void sjekkLovbrudd()
        {
            if (Globals.fartsboterDataDownloaded == true && fartsgrense < 500 && fartsgrense != 0 && Globals.VisBotesatser == true)
            {
                _drivemodeUI.botLabel.Text = fartsboter.SjekkBotesats(fartsgrense, hastighet);
                _drivemodeUI.botLabel.TextColor = Globals.TekstFarge;
                PKDebugger.ConsoleOutput("(!!!) Fartsgrense er: " + fartsgrense.ToString());
                _drivemodeUI.overSpeedFrame.IsVisible = true;
            }
        }

        /// <summary>
        /// Must run before startKartModus and stopKartModus, since both use the page stored here;
        /// the argument must be a DriveModeUI or the cast throws.
        /// </summary>
        public static void initKartModus(Object kartobject)
        {
            _drivemodeUI = (DriveModeUI)kartobject;
        }

        public static async void startKartModus(bool demo, bool bg_mode)
        {
            // The checks run in order. A missing page throws, an unavailable GPS only shows an
            // alert, and a denied LocationAlways permission asks the user. Any other permission
            // status starts map mode directly.
            if (_drivemodeUI == null) { throw new System.ArgumentException("(EEE) En kartmodus instans kan ikke startes FØR en Kartmodus UI har blitt initialisert!", "KartModus"); }

            var locationAlwaysStatus = await Permissions.CheckStatusAsync<LocationAlways>();

            if (! GPS_Systemet.SjekkGPSOverall())
            {
                UserDialogs.Instance.Alert(i18n.Tekst("GPS_UNAVAILABLE"));
            } else
            {
                if (locationAlwaysStatus == PermissionStatus.Denied)
                {
                    // Of the three choices, only START_ANYWAY starts map mode and OPEN_SETTINGS
                    // opens the platform settings; cancelling does nothing.
                    var respons = await _drivemodeUI.DisplayActionSheet("Warning", i18n.Tekst("CANCEL"), null, i18n.Tekst("NO_BACKGROUND_ACCESS"), i18n.Tekst("START_ANYWAY"), i18n.Tekst("OPEN_SETTINGS"));
                    if (respons == i18n.Tekst("START_ANYWAY"))
                    {
                        initDriveMode(demo, bg_mode);
                    }
                    if (respons == i18n.Tekst("OPEN_SETTINGS"))
                    {
                        DependencyService.Get<SettingsOpenerSpesifics>().OpenSettings();
                    }
                } else
                {
                    initDriveMode(demo, bg_mode);
                }
               
            }

        }

        public static async void initDriveMode(bool demo, bool bg_mode)
        {
            // Hvis denne går i demomodus
            if (demo)
            {
                // A demo is allowed once. The first run sets DemoKjort and starts a timer that
                // ends map mode. Any later demo request shows the premium prompt, opens the
                // purchase page and returns without starting.
                if (Globals.DemoKjort == false)
                {
                    PKDebugger.ConsoleOutput("(***) Starter i DEMO modus");
                    kart_modus_demo.Interval = (600000); // 10 min
                    kart_modus_demo.Elapsed += Kart_modus_demo_Elapsed;
                    kart_modus_demo.Enabled = true;
                    Globals.DemoKjort = true;
                }
                else
                {
                    await _drivemodeUI.DisplayAlert("Ingen premium", i18n.Tekst("YOU_HAVE_ALREADY_TRIED_MAP_MODE"), i18n.Tekst("GO_TO_PREMIUM_PAGE"));
                    await _drivemodeUI.Navigation.PushAsync(new KjopPremiumUI());
                    return;
                }
            }
            // The screen stays on for the whole run; stopKartModus and the demo timer turn it off
            // again.
            DeviceDisplay.KeepScreenOn = true;
            _drivemodeUI.locationLabel.Text = i18n.Tekst("WARMING_UP");
            // Gjør knappene og hastighetsmåleren synlige hvis avslått internt
            _drivemodeUI.enableDriveMode.IsVisible = false;
            _drivemodeUI.speedFrame.IsVisible = Globals.VisSpeedometer;

			// Set up compass if available
			if (Globals._is_heading_supported && Globals.CheckpointAheadEnabled)
			{
				Compass.ReadingChanged += Compass_ReadingChanged;
			}

			// Startup GPS
			Globals.kart_modus_running = true;

            // The checkpoint timer switches itself off on each tick, and retGPSKontroller switches
            // it back on. Checkpoint requests therefore never overlap, and the next one starts 10
            // s after a reply is handled.
            hent_gps_kontroller_traad.Elapsed += hent_gps_kontroller;     // setter opp gpskontroller etter timerintervall
            hent_gps_kontroller_traad.Interval = (10000); // sjekker for nye data hvert 10. sekund
            hent_gps_kontroller_traad.Start();

            hent_location_traad.Elapsed += hent_location;              // setter opp location tråd
            hent_location_traad.Interval = (5000); // sjekker for nye data hvert 5. sekund
            hent_location_traad.Start();
            // Fine tables are fetched on every start; sjekkLovbrudd shows nothing until
            // Globals.fartsboterDataDownloaded is set.
            fartsboter.lastnedFartsboter();

            _drivemodeUI.startShowingUser();

            // The position handler is subscribed before listening starts. Listening asks for
            // updates about once a second, with no minimum distance and no heading.
            gpsSystem.PositionChanged += GpsSys_PositionChanged;
            await gpsSystem.StartListeningAsync(TimeSpan.FromSeconds(1), 0, false);
        }

        private static void Compass_ReadingChanged(object sender, CompassChangedEventArgs e)
        {
			// Turns the needle on each compass reading while a checkpoint is known, using the same
			// formula as UpdateHeadingNeedle.
			if (_closest_pin != null)
			{
				// Bytte ut med ny klasse fordi metoden jeg hadde ble beregnet på noe annet -.-
				PosHandlerPosition pos2 = new PosHandlerPosition(_closest_pin.Position.Latitude, _closest_pin.Position.Longitude);       // Kontrollen
                PosHandlerPosition pos1 = new PosHandlerPosition(GPS_Systemet.latitude, GPS_Systemet.longitude);                                 // Brukeren
				PositionHandler posHandler = new PositionHandler();

				var BearingStevne = posHandler.CalculateBearing(pos2, pos1);      // dir_til_kontroll
				// Worked example: a bearing of 90 gives (360 - 90) % 360 = 270, and a bearing of 0
				// gives 0 rather than 360. With HeadingNorth 30 the azimuth is 330, and the needle
				// turns 330 - 270 = 60.
				var BearingStevne360 = (360 - BearingStevne) % 360;

				var Azimuth = (360 - Globals.HeadingNorth);   // Retning brukeren har
				_drivemodeUI.headingImage.Rotation = Azimuth - BearingStevne360;
			}
		}

		/// <summary>
		/// Same rotation as the compass handler, run on each position update while a pin is
		/// tracked. It needs _closest_pin to be set and the user's position to be stored in
		/// GPS_Systemet already.
		/// </summary>
		private static void UpdateHeadingNeedle()
        {
			PosHandlerPosition pos2 = new PosHandlerPosition(_closest_pin.Position.Latitude, _closest_pin.Position.Longitude);       // Kontrollen
			PosHandlerPosition pos1 = new PosHandlerPosition(GPS_Systemet.latitude, GPS_Systemet.longitude);                                 // Brukeren
			PositionHandler posHandler = new PositionHandler();

			var BearingStevne = posHandler.CalculateBearing(pos2, pos1);      // dir_til_kontroll
			var BearingStevne360 = (360 - BearingStevne) % 360;

			var Azimuth = (360 - Globals.HeadingNorth);   // Retning brukeren har
			_drivemodeUI.headingImage.Rotation = Azimuth - BearingStevne360;
		}

        // Demo styring
        private static void Kart_modus_demo_Elapsed(object sender, EventArgs e)
        {
            // Disabling the timer first makes the demo end only once, even though the timer would
            // otherwise repeat.
            kart_modus_demo.Enabled = false;
            // The timer fires on a pool thread, and stopping changes the page.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                DeviceDisplay.KeepScreenOn = false;
                UserDialogs.Instance.Alert(i18n.Tekst("MAP_MODE_DEMO_HAS_ENDED"));
                stopKartModus();
            });
        }

        // skjerminteraksjon
        public static void SkjermPaa(bool av_paa)
        {
            // true flips the keep-screen-on setting, so two calls with true restore it; false
            // always turns it off.
            if (av_paa)
            {
                DeviceDisplay.KeepScreenOn = !DeviceDisplay.KeepScreenOn;
            }
            else
            {
                DeviceDisplay.KeepScreenOn = false;
            }
        }

        private static void hent_location(object sender, EventArgs e)
        {
            // Runs every 5 s. No request is made while the app is in the background.
            if (Globals.ErIBakgrunn == false)
            {
                ServerKommunikasjon nd = new ServerKommunikasjon();
                PKDebugger.ConsoleOutput("(***) henter location sted...");
                nd.HentLocation(new DownloadStringCompletedEventHandler(retLocation), pos_lat, pos_lon);
            }
        }

        // Retur fra hent_location
        private static void retLocation(object sender, DownloadStringCompletedEventArgs e)
        {
            // The reply is dropped if the app went to the background in the meantime. Field 0 is
            // the place name and field 1 the limit. A parse failure is swallowed, which leaves the
            // limit and sign as they were.
            if (Globals.ErIBakgrunn == false)
            {
                try
                {
                    var message = Krypto.AES_decrypt(e.Result);

                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        // Names shorter than 5 characters count as no valid place yet.
                        if (message.Split('|')[0].Length < 5)
                        {
                            _drivemodeUI.locationLabel.Text = i18n.Tekst("WAITING_FOR_VALID_LOCATION");
                        }
                        else
                        {
                            _drivemodeUI.locationLabel.Text = message.Split('|')[0];
                        }
                    });

                    fartsgrense = Convert.ToInt16(message.Split('|')[1]);
                    // Only limits from 30 to 110 in steps of 10 have their own sign; 0 and every
                    // other value, such as 45, get first.png.
                    if (fartsgrense == 0)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { _drivemodeUI.speedlimitImg.Source = "first.png"; });
                    }
                    else if (fartsgrense == 30)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { _drivemodeUI.speedlimitImg.Source = "tretti.png"; });
                    }
                    else if (fartsgrense == 40)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { _drivemodeUI.speedlimitImg.Source = "forti.png"; });
                    }
                    else if (fartsgrense == 50)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { _drivemodeUI.speedlimitImg.Source = "femti.png"; });
                    }
                    else if (fartsgrense == 60)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { _drivemodeUI.speedlimitImg.Source = "seksti.png"; });
                    }
                    else if (fartsgrense == 70)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { _drivemodeUI.speedlimitImg.Source = "sytti.png"; });
                    }
                    else if (fartsgrense == 80)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { _drivemodeUI.speedlimitImg.Source = "atti.png"; });
                    }
                    else if (fartsgrense == 90)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { _drivemodeUI.speedlimitImg.Source = "nitti.png"; });
                    }
                    else if (fartsgrense == 100)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { _drivemodeUI.speedlimitImg.Source = "hundre.png"; });
                    }
                    else if (fartsgrense == 110)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { _drivemodeUI.speedlimitImg.Source = "hundreogti.png"; });
                    }
                    else
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { _drivemodeUI.speedlimitImg.Source = "first.png"; });
                    }


                }
                catch (Exception)
                {
                }
            }
        }

        // Hent GPS kontroller i området
        private async static void hent_gps_kontroller(object sender, EventArgs e)
        {
            hent_gps_kontroller_traad.Enabled = false;
            try
            {
                ServerKommunikasjon nd = new ServerKommunikasjon();
                PKDebugger.ConsoleOutput("(***) henter gps kontroller... ");
                nd.HentGPSKontroller(new DownloadStringCompletedEventHandler(retGPSKontroller), pos_lat, pos_lon);
            }
            catch (Exception)
            {
            }
        }

        // from: hent_gps_kontroller
        private async static void retGPSKontroller(object sender, DownloadStringCompletedEventArgs e)
        {
            // Replies that arrive in the background are ignored, but the timer is switched back on
            // at the end in every case, so polling continues.
            if (Globals.ErIBakgrunn == false)
            {
                try
                {
                    var message = Krypto.AES_decrypt(e.Result);

                    PKDebugger.ConsoleOutput("Kontroller streng mottatt: " + message);
                    // "INGEN" in the first field means there are no checkpoints, and the page is
                    // told so. Otherwise records are split on '#' and fields on '|'.
                    if (message.Split('|')[0] != "INGEN")
                    {
                        foreach (var record in message.Split('#'))
                        {
                            // Fields used: 0 id, 3 city, 4 name, 5 address, 6 and 7 latitude and
                            // longitude, and 11 the type that picks the icon. Coordinates are
                            // parsed with invariant culture, so a dot is the decimal mark. A
                            // record with fewer than 12 fields throws, which skips the remaining
                            // records and RenskGamleKontroller.
                            var onestr = record.Split('|');
                            string s_adresse = onestr[5];
                            string s_by = onestr[3];
                            string s_type = onestr[1];
                            string s_navn = onestr[4];
                            double dbl_lat = Convert.ToDouble(onestr[6], CultureInfo.InvariantCulture);
                            double dbl_lon = Convert.ToDouble(onestr[7], CultureInfo.InvariantCulture);
                            int s_kid = Convert.ToInt32(onestr[0]);
							int i_valg = Convert.ToInt16(onestr[11]);

							DriveModePINS d = new DriveModePINS();
                            d.Address = s_adresse;
                            d.Label = (s_navn + " - " + s_by);
                            d.Position = new Xamarin.Forms.Maps.Position(Convert.ToDouble(dbl_lat), dbl_lon);
                            d.Name = (s_kid.ToString());
                            d.kid = Convert.ToInt32(s_kid);

							// Type numbers 1 to 8 and 10 to 12 have their own icon; 9 and any
							// other number fall back to ukjent.png, the same icon used for 8.
							if (i_valg == 1)
								d.image = "fartskontroll.png";
							else if (i_valg == 2)
								d.image = "beltemobil.png";
							else if (i_valg == 3)
								d.image = "teknisk.png";
							else if (i_valg == 4)
								d.image = "trafikkmelding.png";
							else if (i_valg == 5)
								d.image = "observasjon.png";
							else if (i_valg == 6)
								d.image = "tollgrense.png";
							else if (i_valg == 7)
								d.image = "vektkontroll.png";
							else if (i_valg == 8)
								d.image = "ukjent.png";
							else if (i_valg == 10)
								d.image = "sivilpoliti.png";
							else if (i_valg == 11)
								d.image = "mopedkontroll.png";
							else if (i_valg == 12)
								d.image = "politibat.png";
							else
								d.image = "ukjent.png";

							// Each record goes to the page with its id. After all records are
							// handed over, the whole message goes to RenskGamleKontroller.
							_drivemodeUI.NyKontrollDetected(d, s_kid);
                        }
                        _drivemodeUI.RenskGamleKontroller(message);
                    }
                    else
                    {
                        PKDebugger.ConsoleOutput("(***) Ingenting å klage på, vi har ikke kontroller....");
                        _drivemodeUI.IngenKontroller();
                    }
                }
                catch (Exception ym)
                {
                    // Failures are reported to the server with their message rather than shown to
                    // the user.
                    ServerKommunikasjon nd = new ServerKommunikasjon();
                    nd.SendErrorHjem("(EEE) KartModus.cs / retGPSKontroller: " + ym.Message);
                }
            }
            hent_gps_kontroller_traad.Enabled = true;
        }


    } // Class closing

}
