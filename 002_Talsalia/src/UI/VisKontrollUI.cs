/*
 * Shows one reported checkpoint: a panel with place, date and status labels sits above a map, a
 * speed-limit image is pinned to the bottom-right corner, and a distance label and direction arrow
 * track the user. The constructor builds the whole layout, subscribes to compass readings, stores
 * the checkpoint id in Globals.KontrollID and passes the page itself to HentKontrollInfoClass.
 * oppdaterUIKart places the checkpoint pin. The confirm and report buttons each ask the user first
 * and then send a request through ServerKommunikasjon. retKontrollStatus handles the reply to both
 * requests. The compass handler is detached when the page disappears and attached again when it
 * reappears.
 */
using System;
using Talsalia.Systemer;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Talsalia.UI
{
    public class VisKontrollUI : ContentPage
    {
        /// <summary>
        /// Checkpoint longitude and latitude, used for the distance label and the arrow bearing;
        /// they start at 0 and no code in this class assigns them, so they are public for other
        /// code to set.
        /// </summary>
        public double _kart_leng;
        public double _kart_bred;
        public ImageSource _fartsgrense;
        /// <summary>
        /// Checkpoint id from the constructor, sent with the confirm and ended requests and passed
        /// to the comments page.
        /// </summary>
        private int _kontroll_id;

        /// <summary>
        /// Pins the checkpoint at (bredde, lengde) as latitude and longitude, picks the icon from
        /// category ktid and names the pin with kid. The map is then centred on the pin with a 500
        /// m radius, and the arrow and distance are refreshed.
        /// </summary>
        public void oppdaterUIKart(double bredde, double lengde, int ktid, int kid)
        {
            DriveModePINS p = new DriveModePINS();
            p.Position = new Position(bredde, lengde);
            p.Label = i18n.Tekst("CHECKPOINT_POSITION");
            p.Type = PinType.Generic;
            // The map is created with the user marker off; it is switched on once a checkpoint pin
            // is placed.
            mapUI.IsShowingUser = true;

            PKDebugger.ConsoleOutput("(***) Vi har kontroll kategori ID: " + ktid);

            // Unlisted categories fall to the last branch, so ktid 9 or 0 gets ukjent.png, the
            // same icon as category 8.
            if (ktid == 1)
            {
                p.image = "fartskontroll.png";
            }
            else if (ktid == 2)
            {
                p.image = "beltemobil.png";
            }
            else if (ktid == 3)
            {
                p.image = "teknisk.png";
            }
            else if (ktid == 4)
            {
                p.image = "trafikkmelding.png";
            }
            else if (ktid == 5)
            {
                p.image = "observasjon.png";
            }
            else if (ktid == 6)
            {
                p.image = "tollgrense.png";
            }
            else if (ktid == 7)
            {
                p.image = "vektkontroll.png";
            }
            else if (ktid == 8)
            {
                p.image = "ukjent.png";
            }
            else if (ktid == 10)
            {
                p.image = "sivilpoliti.png";
            }
            else if (ktid == 11)
            {
                p.image = "mopedkontroll.png";
            }
            else if (ktid == 12)
            {
                p.image = "politibat.png";
            }
            else
            {
                p.image = "ukjent.png";
            }
            // The pin name carries the checkpoint id as text, so kid 42 gives "42".
            p.Name = kid.ToString();
            mapUI.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(bredde, lengde), Distance.FromMeters(500)));
            // Pins accumulate: each call adds a new pin and clears none, so calling twice shows
            // two pins.
            mapUI.Pins.Add(p);

            UpdatePosIcon();
        }

        /// <summary>
        /// The labels and images below are public and start empty or as "Loading..."; this class
        /// itself changes only the distance label and the heading arrow.
        /// </summary>
        public Label kommuneFylkeLabel = new Label
        {
            Text = "",
            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            FontAttributes = FontAttributes.Bold,
            VerticalOptions = LayoutOptions.Center,
            TextColor = Globals.TekstFarge,
        };

        public Image kommuneImage = new Image()
        {
            HeightRequest = 55,
            WidthRequest = 40,
            Aspect = Aspect.AspectFit
        };

        public Label FylkeLabel = new Label
        {
            Text = "",
            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            FontAttributes = FontAttributes.Bold,
            TextColor = Globals.TekstFarge,
            VerticalOptions = LayoutOptions.Center,
        };

        public Label distanceFromYou = new Label
        {
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            Text = "Loading...",
            TextColor = Color.Green,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.EndAndExpand
        };

        /// <summary>
        /// Stays hidden until UpdatePosIcon runs with heading support reported in
        /// Globals._is_heading_supported.
        /// </summary>
        public Image headingArrow = new Image
        {
            Source = "heading.png",
            HorizontalOptions = LayoutOptions.EndAndExpand,
            IsVisible = false
        };

        /// <summary>
        /// The 70x70 speed-limit sign, placed by the constructor near the bottom-right corner of
        /// the page.
        /// </summary>
        public Image fartsGrense = new Image
        {
            HeightRequest = 70,
            WidthRequest = 70,
            Source = Globals.SettBilde(Globals.RessursSti() + "fartsgrenser/first.png"),
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalOptions = LayoutOptions.EndAndExpand
        };

        public Label sistBekreftetLabel = new Label
        {
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            Text = "Loading...",
            TextColor = Color.Green,
            VerticalOptions = LayoutOptions.Center,
        };

        /// <summary>
        /// Tapping this image confirms the checkpoint; the red image below reports it as ended.
        /// </summary>
        public Image bekreftKontrollKnapp = new Image
        {
            Source = "gronn.png",
            HeightRequest = 32,
            WidthRequest = 32
        };

        public Image rapporterKontrollKnapp = new Image
        {
            Source = Globals.SettBilde(Globals.RessursSti() + "rod.png"),
            HeightRequest = 32,
            WidthRequest = 32,
            HorizontalOptions = LayoutOptions.Center,
        };

        public Label datoType = new Label
        {
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            Text = "",
            FontAttributes = FontAttributes.Bold,
            TextColor = Globals.TekstFarge,
            HorizontalOptions = LayoutOptions.Center
        };

        /// <summary>
        /// Created with the user marker hidden; it fills the star row of the page grid.
        /// </summary>
        public DriveModeMAP mapUI = new DriveModeMAP()
        {
            IsShowingUser = false,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
        };

        public Label kontrollMelding = new Label
        {
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            HorizontalOptions = LayoutOptions.Center,
            Text = "",
            TextColor = Globals.TekstFarge
        };

        /// <summary>
        /// Builds the page for checkpoint kontroll_id. The map is centred first, the compass
        /// handler is hooked up, and then the view tree is assembled bottom-up and set as Content.
        /// After that the checkpoint data load is started and the distance label gets its first
        /// value.
        /// </summary>
        public VisKontrollUI(int kontroll_id)
        {
            // The starting view uses fixed coordinates with a 10 km radius until oppdaterUIKart
            // moves it. The invariant culture makes the '.' parse as a decimal point on any device
            // locale.
            mapUI.MoveToRegion(MapSpan.FromCenterAndRadius(
            new Position(
                    double.Parse(
                        "59.449547",
                        System.Globalization.CultureInfo.InvariantCulture
                    ),
                    double.Parse(
                        "7.806196",
                        System.Globalization.CultureInfo.InvariantCulture)
                    ),
            Distance.FromKilometers(10)
            ));


            // Listen to compass sensor

            try
            {
                // If subscribing throws, the error is only logged and the page still opens; the
                // arrow is then updated only by the constructor's calls and oppdaterUIKart.
                Compass.ReadingChanged += Compass_ReadingChanged;
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Feature not supported on device
                PKDebugger.ConsoleOutput("[GPS_HEADING] (EEE) FeatureNotSupported: " + fnsEx.Message);
            }
            catch (FeatureNotEnabledException fneEx)
            {
                // Feature is not enabled on device
                PKDebugger.ConsoleOutput("[GPS_HEADING] (EEE) FeatureNotEnabled: " + fneEx.Message);
            }
            catch (Exception e)
            {
                // Other error has occurred.
                PKDebugger.ConsoleOutput("[GPS_HEADING] (EEE) Exception: " + e.Message);
            }

            _kontroll_id = kontroll_id;

            BackgroundImageSource = Globals.BACKGROUND_IMG;
            NavigationPage.SetBackButtonTitle(this, i18n.Tekst("BACK"));

            // The lambda reads _kontroll_id when the item is tapped, so it uses the id stored
            // above.
            ToolbarItems.Add(new ToolbarItem("", (FileImageSource)Globals.SettBilde(Globals.RessursSti() + "message.png"), async () => {
                await Navigation.PushAsync(new KommentarerUI(_kontroll_id));
            }));

            Grid kommuneBilde = new Grid
            {
                Padding = new Thickness(0, 5),
                HorizontalOptions = LayoutOptions.Center,
                RowDefinitions = {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },

                    },
                ColumnDefinitions = {
                        new ColumnDefinition { Width = GridLength.Auto},
                        new ColumnDefinition { Width = GridLength.Auto}
                    }
            };
            // The place image goes in column 0 and the place label in column 1, so the image shows
            // left of the text.
            kommuneBilde.Children.Add(kommuneFylkeLabel, 1, 0);
            kommuneBilde.Children.Add(kommuneImage, 0, 0);

            // -- DRIVE MODE MAP --

            StackLayout kart_wrapper2 = new StackLayout
            {
                Children = {
                        mapUI,
                    },
                VerticalOptions = LayoutOptions.FillAndExpand,
            };


            StackLayout drivemode_message_box = new StackLayout
            {
                Children = {
                        kontrollMelding
                    }
            };

            Frame frame_message_box = new Frame
            {
                Content = drivemode_message_box,
                BackgroundColor = Globals.BakgrunnsFarge,
                CornerRadius = 5,
                BorderColor = Globals.BorderFrameFarge,
                HasShadow = false,
            };

            StackLayout drivemode_innermost_wrapper = new StackLayout
            {
                BackgroundColor = Globals.BakgrunnsFarge,
                Opacity = 0.7
            };

            Grid distanceArrowGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions = {
                        new RowDefinition { Height = GridLength.Auto },
                    },
                ColumnDefinitions = {
                        new ColumnDefinition { Width = GridLength.Auto },
                    }
            };
            distanceArrowGrid.Children.Add(sistBekreftetLabel, 0, 0);
            distanceArrowGrid.Children.Add(bekreftKontrollKnapp, 1, 0);
            distanceArrowGrid.Children.Add(rapporterKontrollKnapp, 2, 0);

            #region Confirm / report kontrol

            // Two separate recognizers, one per button: one confirms the checkpoint and the other
            // reports that it has ended.
            var tap_recognizerKontroll = new TapGestureRecognizer();
            tap_recognizerKontroll.Tapped += (s, e) => {
                bekreftKontrollFunc();
            };

            var tap_recognizerKontroll2 = new TapGestureRecognizer();
            tap_recognizerKontroll2.Tapped += (s, e) => {
                rapporterKontrollFunc();
            };


            bekreftKontrollKnapp.GestureRecognizers.Add(tap_recognizerKontroll);
            rapporterKontrollKnapp.GestureRecognizers.Add(tap_recognizerKontroll2);
            StackLayout stl_middle3 = new StackLayout
            {
                Children = { distanceArrowGrid },
                Orientation = StackOrientation.Horizontal,
            };


            #endregion

            Grid topPartUI = new Grid
            {
                ColumnDefinitions = {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            topPartUI.Children.Add(headingArrow, 0, 0);
            topPartUI.Children.Add(distanceFromYou, 1, 0);

            // The panel stacks, top to bottom: arrow and distance, place, date/type, the
            // confirm/report row and the message box.
            drivemode_innermost_wrapper.Children.Add(topPartUI);
            drivemode_innermost_wrapper.Children.Add(kommuneBilde);
            drivemode_innermost_wrapper.Children.Add(datoType);
            drivemode_innermost_wrapper.Children.Add(stl_middle3);

            drivemode_innermost_wrapper.Children.Add(frame_message_box);


            Frame drivemode_frame = new Frame
            {
                CornerRadius = 10,
                Content = drivemode_innermost_wrapper,
                Opacity = 0.9,
                HasShadow = false,
                BackgroundColor = Globals.BakgrunnsFarge,
                BorderColor = Globals.BorderFrameFarge
            };


            ContentView drivemode_frame_padding = new ContentView
            {
                Content = drivemode_frame,
                Padding = new Thickness(10, 10)
            };

            // The Auto row sizes to the panel and the Star row gives all remaining height to the
            // map.
            Grid drivemode_grid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions = {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Star }
                    },
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            drivemode_grid.Children.Add(drivemode_frame_padding, 0, 0);
            drivemode_grid.Children.Add(kart_wrapper2, 0, 1);
            // -- END DRIVE MODE KART --
            RelativeLayout speedSignWrapper = new RelativeLayout();
            var checkUI = new StackLayout();
            checkUI.Children.Add(fartsGrense);

            // The page grid fills the whole RelativeLayout; checkUI is added after it, so it is
            // drawn on top of it.
            speedSignWrapper.Children.Add(drivemode_grid,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width),
                heightConstraint: Constraint.RelativeToParent(parent => parent.Height));


            // The offsets put the 70 px sign 75 px from the right edge and 95 px from the bottom,
            // leaving a small margin inside the corner.
            speedSignWrapper.Children.Add(checkUI,
                xConstraint: Constraint.RelativeToParent((parent) => { return parent.Width - 75; }),
                yConstraint: Constraint.RelativeToParent((parent) => { return parent.Height - 95; }),
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width),
                heightConstraint: Constraint.RelativeToParent(parent => parent.Height * 0.1)
                );

            Content = speedSignWrapper;
            // First arrow and distance refresh; at this point the checkpoint coordinates may still
            // be 0.
            UpdatePosIcon();

            // The id is published globally before the loader runs, so other code can read the
            // current checkpoint through Globals.
            Globals.KontrollID = kontroll_id;
            var h = new HentKontrollInfoClass(this);
            h.HentKontrollInfo(false);
            Title = i18n.Tekst("APP_TITLE");
            // Distance bands: under 11 is red, 11 to 30 is orange and 31 or more is green, so 25
            // gives orange. UpdatePosIcon uses the same thresholds, so change both together.
            int avstand = GPS_Systemet.AvstandFraKontroll(this._kart_bred, this._kart_leng, 'K');
            if (avstand < 11)
            {
                distanceFromYou.TextColor = Color.Red;
            }
            else if (avstand >= 11 && avstand < 31)
            {
                distanceFromYou.TextColor = Color.Orange;
            }
            else
            {
                distanceFromYou.TextColor = Color.Green;
            }

            distanceFromYou.Text = "Avstand: " + avstand + " km";

        }

        /// <summary>
        /// Detaching here stops compass readings from updating this page while it is covered or
        /// closed.
        /// </summary>
        protected override void OnDisappearing()
        {
            Compass.ReadingChanged -= Compass_ReadingChanged;

            base.OnDisappearing();
        }

        /// <summary>
        /// Attaches the handler again when the page comes back, e.g. from the comments page; the
        /// removal first keeps the constructor's handler from being attached twice.
        /// </summary>
        protected override void OnAppearing()
        {
            Compass.ReadingChanged -= Compass_ReadingChanged;
            Compass.ReadingChanged += Compass_ReadingChanged;

            base.OnAppearing();
        }


        /// <summary>
        /// Every compass reading redoes the full distance and bearing calculation.
        /// </summary>
        private void Compass_ReadingChanged(object sender, CompassChangedEventArgs e) => UpdatePosIcon();

        /// <summary>
        /// Does nothing unless heading is supported; otherwise the arrow stays hidden and the
        /// distance text is left as it is. The arrow rotation combines the mirrored bearing between
        /// checkpoint and user with the mirrored north heading. Example: bearing 90 gives 270, and
        /// HeadingNorth 30 gives 330, so the rotation is 330 - 270 = 60 degrees.
        /// </summary>
        private void UpdatePosIcon()
        {
            if (Globals._is_heading_supported)
            {
                headingArrow.IsVisible = true;
                int avstand = GPS_Systemet.AvstandFraKontroll(_kart_bred, _kart_leng, 'K');
                if (avstand < 11)
                {
                    distanceFromYou.TextColor = Color.Red;
                }
                else if (avstand >= 11 && avstand < 31)
                {
                    distanceFromYou.TextColor = Color.Orange;
                }
                else
                {
                    distanceFromYou.TextColor = Color.Green;
                }

                distanceFromYou.Text = "Avstand: " + avstand + " km";

                var imgA = new PosHandlerPosition(_kart_bred, _kart_leng);
                var imgB = new PosHandlerPosition(GPS_Systemet.latitude, GPS_Systemet.longitude);
                var dirway = new PositionHandler();
                // The bearing is computed from the checkpoint (imgA) to the user's current GPS
                // position (imgB), in that order.
                double dirbearing = dirway.CalculateBearing(imgA, imgB);
                // The modulo keeps a bearing of 0 at 0 instead of 360.
                double _dirbearing = (360 - dirbearing) % 360;
                double realheading = 360 - Globals.HeadingNorth;
                var rotateFinal = realheading - _dirbearing;

                headingArrow.Rotation = rotateFinal;
            }
        }

        /// <summary>
        /// Shows the localized cannot-connect alert; the text comes from i18n, not from msg.
        /// </summary>
        public void serverError(string msg)
        {
            Acr.UserDialogs.UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_CONNECT_TO_SERVER"));
        }

        #region Rapporter kontroll funksjon

        /// <summary>
        /// The red button leads to the checkpoint-ended flow.
        /// </summary>
        private async void rapporterKontrollFunc()
        {
            kontrollAvsluttetFunc();
        }
        #endregion

        #region Bekreft kontoll funksjon
        /// <summary>
        /// Refreshes the device coordinates before asking, so the request uses a current position,
        /// and hides any loading indicator before the dialog. Only "YES" sends the confirmation;
        /// "OOOPS" does nothing.
        /// </summary>
        private async void bekreftKontrollFunc()
        {

            await GPS_Systemet.oppdaterKordinater(true);
            LasteIndikator.SkjulIndikator();

            var answer = await DisplayAlert(i18n.Tekst("WAIT"), i18n.Tekst("ARE_YOU_SURE_YOU_HAVE_SPOTTED_THIS_CHECKPOINT"), i18n.Tekst("YES"), i18n.Tekst("OOOPS"));

            if (answer)
            {
                var serverKommunikasjon = new ServerKommunikasjon();
                // The reply arrives later in retKontrollStatus; this method does not wait for it.
                serverKommunikasjon.BekreftKontroll(new System.Net.DownloadStringCompletedEventHandler(retKontrollStatus), _kontroll_id);
            }
        }
        #endregion

        #region Kontroll avsluttet funksjon
        /// <summary>
        /// Asks whether the checkpoint has ended. On "YES" it sends the ended request with the same
        /// callback as the confirmation.
        /// </summary>
        private async void kontrollAvsluttetFunc()
        {
            var answer = await DisplayAlert(i18n.Tekst("WAIT"), i18n.Tekst("ARE_YOU_SURE_THE_CHECKPOINT_HAS_ENDED"), i18n.Tekst("YES"), i18n.Tekst("OOOPS"));
            if (answer)
            {
                var serverKommunikasjon = new ServerKommunikasjon();
                serverKommunikasjon.KontrollAvsluttet(new System.Net.DownloadStringCompletedEventHandler(retKontrollStatus), _kontroll_id);
            }
        }
        #endregion

        #region Return kontroll status funksjon
        /// <summary>
        /// Handles the reply to both requests. It decrypts the body and chooses a message from the
        /// first '|' field; a status it does not recognize shows nothing.
        /// </summary>
        private void retKontrollStatus(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            // Hidden first, so the indicator also goes away when the reply fails.
            LasteIndikator.SkjulIndikator();
            try
            {
                // Reading e.Result throws when the download failed. That failure, a decrypt
                // failure or a missing field all end in the catch below and show the
                // cannot-connect alert.
                string result = Krypto.AES_decrypt(e.Result);

                if (result.Split('|')[0] == "BEKREFTET")
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert(i18n.Tekst("THANK_YOU_FOR_YOUR_CONFIRMATION"), null, null);
                }
                else if (result.Split('|')[0] == "ALLEREDE_RAPPORTERT")
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert(i18n.Tekst("YOU_HAVE_ALREADY_REPORTED_THIS_CHECKPOINT"));
                }
                else if (result.Split('|')[0] == "USPESIFISERT_FEIL")
                {
                    // The second field is a translation key, so a reply of the form
                    // "USPESIFISERT_FEIL|KEY" shows ERROR followed by the text for KEY.
                    Acr.UserDialogs.UserDialogs.Instance.Alert(i18n.Tekst("ERROR") + ": " + i18n.Tekst(result.Split('|')[1]), null, null);
                }
            }
            catch (Exception)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_CONNECT_TO_SERVER"), null, null);
            }
        }
        #endregion
    }
}
