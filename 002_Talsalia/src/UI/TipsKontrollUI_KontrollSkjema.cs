/*
 * Shows a form for reporting a checkpoint: the user picks a category through a popup, may attach a
 * photo from the camera or library, writes a message, and pans the map so the fixed centre
 * crosshair sits on the checkpoint. When the user registers, a photo is first uploaded through a
 * FramskrittsBar popup, and its completion handler then sends the report; without a photo the
 * report is sent at once. Both paths call ServerKommunikasjon.RegistrerKontroll with the map
 * centre, the device GPS position, valgt_kontroll_type and bildefilnavn. retKontrollRegistrert
 * then decrypts the reply and either opens the thanks page or shows an error.
 */
using System;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Acr.UserDialogs;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Plugin.Media;
using Plugin.Geolocator;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Talsalia;

namespace Talsalia.UI
{
    public class TipsKontrollUI_KontrollSkjema : ContentPage
    {
        /// <summary>
        /// Photo chosen last; it stays null until a camera or library pick succeeds, and at
        /// register time it decides whether the upload popup runs first.
        /// </summary>
        private MediaFile KontrollBildeFile = null;
        /// <summary>
        /// File-name part of the photo's local path, so a path ending in IMG_0001.jpg gives
        /// IMG_0001.jpg; it is sent with the report and stays empty when no photo was chosen.
        /// </summary>
        private string bildefilnavn = "";
        /// <summary>
        /// Read-only, so its text changes only through code, never by typing; it starts with the
        /// translated Fartskontroll text.
        /// </summary>
        public Entry kontroll_type_picker = new Entry { BackgroundColor = Globals.EntryBakgrunnsFarge, TextColor = Globals.TekstFarge, IsReadOnly = true, IsEnabled = true, HorizontalOptions = LayoutOptions.FillAndExpand, Text = i18n.Tekst("Fartskontroll") };
        /// <summary>
        /// The map's visible centre, marked by the crosshair, is the checkpoint position sent to
        /// the server.
        /// </summary>
        Map kartet = new Map() { IsShowingUser = true, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
        /// <summary>
        /// Kept equal to the map centre by Kartet_PropertyChanged.
        /// </summary>
        Position currentKontrollPos;
        Pin currentPin = new Pin();
        public Entry kontroll_melding = new Entry { Placeholder = i18n.Tekst("CHECKPOINT_EXAMPLE"), BackgroundColor = Globals.EntryBakgrunnsFarge, TextColor = Globals.TekstFarge };
        public Label beskrivKontroll = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), Text = i18n.Tekst("CHECKPOINT_DESC"), TextColor = Globals.TekstFarge };
        /// <summary>
        /// Small confirmation icon beside the category prompt; it is shown after a photo is picked
        /// and hidden again each time the page appears.
        /// </summary>
        private Image photo_ok_img = new Image { Source = "photo_ok_small.png", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, IsVisible = false };
        public Label selectMapPos = new Label { Text = i18n.Tekst("SET_CP_POSITION") + ": ", FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), FontAttributes = FontAttributes.Italic, TextColor = Globals.TekstFarge, HorizontalOptions = LayoutOptions.Center };
        public Label beskrivTypeKontroll = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), Text = i18n.Tekst("WHAT_KIND_OF_CHECKPOINT"), TextColor = Globals.TekstFarge, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
        public Image SiriIcon = new Image();
        /// <summary>
        /// Category number sent with the report; the value 0 blocks registration in
        /// RegKontrollBtn_Clicked.
        /// </summary>
        public int valgt_kontroll_type = 1;
        /// <summary>
        /// Upload popup for the current photo, built anew on each register press that has a photo.
        /// </summary>
        FramskrittsBar framSkrittbarUI;

        /// <summary>
        /// Offers camera or library through an action sheet, requests the matching permission and
        /// stores the picked file. The sheet returns the text of the pressed button, so the
        /// comparisons work only because the same translated keys build the buttons; Cancel or
        /// dismissing the sheet matches neither branch, and nothing changes.
        /// </summary>
        private async Task VelgKontrollBilde()
        {
            string action = await this.DisplayActionSheet(i18n.Tekst("TAKE_OR_SELECT_PHOTO"), i18n.Tekst("CANCEL"), null, i18n.Tekst("CHOOSE_FROM_LIBRARY"), i18n.Tekst("TAKE_PHOTO"));
            if (action == i18n.Tekst("TAKE_PHOTO"))
            {
                try
                {
                    var cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();
                    if (cameraStatus == PermissionStatus.Granted)
                    {
                        // The indicator covers saving the captured image and is hidden on every
                        // exit from this branch, including the catch.
                        LasteIndikator.VisIndikator(i18n.Tekst("SAVING_IMAGE"));
                        // If the user cancels the camera, the result is null and the previous photo,
                        // if any, stays; with none, reading Path throws and the catch below only
                        // hides the loading indicator.
                        KontrollBildeFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions()) ?? KontrollBildeFile;
                        // Only the name is kept here; the full file object stays in
                        // KontrollBildeFile for the upload.
                        bildefilnavn = System.IO.Path.GetFileName(KontrollBildeFile.Path);
                        PKDebugger.ConsoleOutput("[BILDEFILNAVN_CAM] " + bildefilnavn);
                        photo_ok_img.IsVisible = true;
                        LasteIndikator.SkjulIndikator();
                    }
                    else
                    {
                        UserDialogs.Instance.Alert(i18n.Tekst("NO_CAMERA_ACCESS"));
                        LasteIndikator.SkjulIndikator();
                    }
                }
                catch (Exception)
                {
                    LasteIndikator.SkjulIndikator();
                }
                return;
            }

            if (action == i18n.Tekst("CHOOSE_FROM_LIBRARY"))
            {
                try
                {
                    var photoStatus = await Permissions.RequestAsync<Permissions.Photos>();
                    // Unlike the camera branch, no loading indicator is shown here; the
                    // SkjulIndikator calls just hide any that is showing.
                    if (photoStatus == PermissionStatus.Granted)
                    {
                        // Cancelling the library picker keeps the previous photo in the same way, or
                        // ends in the catch when there is none.
                        KontrollBildeFile = await CrossMedia.Current.PickPhotoAsync() ?? KontrollBildeFile;
                        bildefilnavn = System.IO.Path.GetFileName(KontrollBildeFile.Path);
                        PKDebugger.ConsoleOutput("[BILDEFILNAVN_LIB] " + bildefilnavn);
                        photo_ok_img.IsVisible = true;
                        LasteIndikator.SkjulIndikator();
                    }
                    else
                    {
                        UserDialogs.Instance.Alert(i18n.Tekst("NO_LIBRARY_ACCESS"));
                        LasteIndikator.SkjulIndikator();
                    }
                }
                catch (Exception)
                {
                    LasteIndikator.SkjulIndikator();
                }
                return;
            }
        }

        /// <summary>
        /// Builds the layout top to bottom: a framed form in the first grid row, then the register
        /// button above the map with its centred crosshair. Event handlers are attached after the
        /// controls exist, and the map starts on a 200 m radius around the last GPS reading.
        /// </summary>
        public TipsKontrollUI_KontrollSkjema()
        {
            BackgroundImageSource = Globals.BACKGROUND_IMG;
            Title = i18n.Tekst("CHECKPOINT_INFO");
            ToolbarItem openCam = new ToolbarItem("", Globals.SettBilde("camera.png"), async () =>
            {
                await VelgKontrollBilde();
            });

            this.ToolbarItems.Add(openCam);

            Button RegKontrollBtn = new Button
            {
                Text = i18n.Tekst("REGISTER_CHECKPOINT"),
                TextColor = Globals.ButtonTextColor,
                BackgroundColor = Globals.ButtonBackgroundColor,
                CornerRadius = Globals.ButtonBorderRadius,
                BorderWidth = Globals.ButtonBorderWidth,
                BorderColor = Globals.ButtonBorderColor
            };

            Button VelgKategoriBtn = new Button
            {
                Text = i18n.Tekst("CHOOSE"),
                TextColor = Globals.ButtonTextColor,
                BackgroundColor = Globals.ButtonBackgroundColor,
                CornerRadius = 8,
                BorderWidth = 1,
                BorderColor = Globals.ButtonBorderColor
            };

            if (Device.RuntimePlatform == Device.iOS)
            {
                VelgKategoriBtn.Padding = new Thickness(10, 0);
            }

            VelgKategoriBtn.Clicked += VelgKategoriBtn_Clicked;

            // The star column lets the category text take all the width left after the auto-sized
            // Choose button.
            Grid kontroll_type_selector = new Grid
            {
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            kontroll_type_selector.Children.Add(kontroll_type_picker, 0, 0);
            kontroll_type_selector.Children.Add(VelgKategoriBtn, 1, 0);

            // Same two-column pattern: the prompt text stretches, and the photo icon takes only
            // its own width on the right.
            Grid beskriv_kontroll = new Grid
            {
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            beskriv_kontroll.Children.Add(beskrivTypeKontroll, 0, 0);
            beskriv_kontroll.Children.Add(photo_ok_img, 1, 0);

            StackLayout form = new StackLayout
            {
                Padding = new Thickness(25, 15),
                Spacing = 10
            };

            form.Children.Add(beskriv_kontroll);
            form.Children.Add(kontroll_type_selector);
            form.Children.Add(beskrivKontroll);
            form.Children.Add(kontroll_melding);

            Frame skjemadata = (new Frame
            {
                Padding = new Thickness(1, 1),
                CornerRadius = 10,
                Opacity = Globals.BackroundOpacity,
                HasShadow = false,
                BackgroundColor = Globals.BakgrunnsFarge,
                Content = form
            });

            // The first row is sized to the form's content and the star row gives the button and
            // map the rest; the third auto row holds no child and so takes no height.
            Grid grid = new Grid
            {
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Star },
                new RowDefinition { Height = GridLength.Auto }
                }
            };

            Image crossHair = new Image()
            {
                Source = "crosshair.png",
                WidthRequest = 64,
                HeightRequest = 64
            };

            StackLayout knapp = new StackLayout() { Padding = new Thickness(20, 0) };
            knapp.Children.Add(RegKontrollBtn);

            StackLayout mapContainer = new StackLayout() { Spacing = 0 };
            mapContainer.Children.Add(kartet);
            mapContainer.VerticalOptions = LayoutOptions.FillAndExpand;
            mapContainer.HorizontalOptions = LayoutOptions.FillAndExpand;

            // Flags All read (0, 0, 1, 1) as full width and height, so the map fills the layout,
            // while the crosshair, placed proportionally at 0.5, 0.5 with auto size, stays centred
            // over it and always marks VisibleRegion.Center, the submitted position.
            AbsoluteLayout mapAbs = new AbsoluteLayout
            {
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    {
                        mapContainer,
                        new Rectangle(0f, 0f, 1f, 1f),
                        AbsoluteLayoutFlags.All
                    },

                    {
                        crossHair,
                        new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize),
                        AbsoluteLayoutFlags.PositionProportional
                     }
                }
            };

            StackLayout mapContainer2 = new StackLayout
            {
                Children =
                    {
                        knapp,
                        mapAbs
                    }
            };

            ContentView skjemadatacontainer = new ContentView
            {
                Padding = new Thickness(20, 20),
                Content = skjemadata
            };

            grid.Children.Add(skjemadatacontainer, 0, 0);
            grid.Children.Add(mapContainer2, 0, 1);

            Content = grid;

            RegKontrollBtn.Clicked += RegKontrollBtn_Clicked;

            //Map
            kartet.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(GPS_Systemet.HentLatitude(), GPS_Systemet.HentLongitude()), Distance.FromMeters(200)));
            // PropertyChanged fires for every map property, so the handler refreshes the stored
            // centre each time.
            kartet.PropertyChanged += Kartet_PropertyChanged;
        }

        /// <summary>
        /// Runs when the photo upload started by FramskrittsBar completes and then sends the report
        /// with the same arguments as the photo-less path, with bildefilnavn naming the uploaded
        /// photo. The event arguments are not read, so registration proceeds however the upload
        /// ended.
        /// </summary>
        private async void uploadKontrollImgDone(object sender, UploadFileCompletedEventArgs e)
        {
            // The indicator shown here is hidden by retKontrollRegistrert when the server answers.
            LasteIndikator.VisIndikator(i18n.Tekst("REGISTERING_CHECKPOINT"));
            ServerKommunikasjon serverReq = new ServerKommunikasjon();
            // The map centre is passed first and the device GPS reading second; the two differ
            // whenever the user has panned the map.
            await serverReq.RegistrerKontroll(retKontrollRegistrert, kontroll_melding.Text, kartet.VisibleRegion.Center.Latitude, kartet.VisibleRegion.Center.Longitude, GPS_Systemet.latitude, GPS_Systemet.longitude, valgt_kontroll_type, "0", bildefilnavn);
        }

        private async void RegKontrollBtn_Clicked(object sender, EventArgs e)
        {
            // Zero means no category is chosen; the field starts at 1, so this alert appears only
            // after it has been set to 0.
            if (valgt_kontroll_type == 0)
            {
                UserDialogs.Instance.Alert(i18n.Tekst("YOU_MUST_SELECT_CHECKPOINT_CATEGORY"), null, null);
                return;
            }

            // With a photo, registration moves to uploadKontrollImgDone; the popup carries the
            // file, that handler and the server upload path.
            if (KontrollBildeFile != null)
            {
                framSkrittbarUI = new FramskrittsBar(KontrollBildeFile, new UploadFileCompletedEventHandler(uploadKontrollImgDone), @"/upload_kontroll.php");
                await PopupNavigation.Instance.PushAsync(framSkrittbarUI);
            }
            else
            {
                // Without a photo, bildefilnavn is still empty and no indicator is shown before
                // the request.
                ServerKommunikasjon serverReq = new ServerKommunikasjon();
                await serverReq.RegistrerKontroll(retKontrollRegistrert, kontroll_melding.Text, kartet.VisibleRegion.Center.Latitude, kartet.VisibleRegion.Center.Longitude, GPS_Systemet.latitude, GPS_Systemet.longitude, valgt_kontroll_type, "0", bildefilnavn);
            }
        }



        /// <summary>
        /// The popup receives this page itself; PushAsync is not awaited, so the handler returns at
        /// once.
        /// </summary>
        private void VelgKategoriBtn_Clicked(object sender, EventArgs e)
        {
            VelgTypeKontrollViews popup = new VelgTypeKontrollViews(this);
            PopupNavigation.Instance.PushAsync(popup);
        }

        /// <summary>
        /// Only the icon is reset; KontrollBildeFile and bildefilnavn keep their values, so a photo
        /// chosen earlier is still sent.
        /// </summary>
        protected override async void OnAppearing()
        {
            // Skjul kamera symbolet når skjemaet vises
            photo_ok_img.IsVisible = false;
            base.OnAppearing();
        }

        private async void Kartet_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Map vismapet = (Map)sender;
            // VisibleRegion is null until the map has a region, so earlier events are skipped.
            if (vismapet.VisibleRegion != null)
            {
                currentKontrollPos = new Position(vismapet.VisibleRegion.Center.Latitude, vismapet.VisibleRegion.Center.Longitude);
            }
        }

        /// <summary>
        /// Returning true marks the hardware back press as handled, so it does not leave this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
        /// <summary>
        /// Handles the server reply: e.Result is decrypted with Krypto.AES_decrypt and read as
        /// either KONTROLL_OK or KONTROLL_ERROR followed by '|' and a key. For example,
        /// KONTROLL_ERROR|SOME_KEY shows the registration error text followed by the translation of
        /// SOME_KEY; any other reply shows nothing.
        /// </summary>
        private async void retKontrollRegistrert(Object sender, DownloadStringCompletedEventArgs e)
        {
            // Hidden first, so the indicator goes away however the reply is handled.
            LasteIndikator.SkjulIndikator();
            try
            {
                // Reading e.Result throws when the request failed, and that exception, like a
                // failed decrypt, ends in the catch with the connection message.
                String response = Krypto.AES_decrypt(e.Result);

                if (response == "KONTROLL_OK")
                {
                    // Send til takkescreen
                    await Navigation.PushModalAsync(new TipsOssTakk());
                    // Once the thanks page is pushed modally, this form is popped from the page
                    // stack beneath it.
                    await Navigation.PopAsync();
                }
                else
                {
                    // A KONTROLL_ERROR reply with no '|' part makes resultat[1] throw, which also
                    // ends in the catch.
                    string[] resultat = response.Split('|');
                    if (resultat[0] == "KONTROLL_ERROR")
                    {
                        UserDialogs.Instance.Alert(i18n.Tekst("CHECKPOINT_REG_ERROR") + ": " + i18n.Tekst(resultat[1]));
                    }
                }
            }
            catch (Exception)
            {
                UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_CONNECT_TO_SERVER"));
            }
        }
    }
}
