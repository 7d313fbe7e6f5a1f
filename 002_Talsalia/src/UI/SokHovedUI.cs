/*
 * Lets the user type a registration plate, checks its format, and asks the server about it through
 * ServerKommunikasjon, with sivilbilerSokFerdig as the callback. The decrypted reply is read in
 * one of three ways. UKJENT_REGNR offers to take or pick a photo and hands it to an upload popup
 * under the searched plate. FEIL_FORMAT shows an alert. Any other text is parsed as one
 * '|'-separated record, which fills SivilbilerVisFylkeData before SivilbilerVisFylkeListeUI opens
 * to show it. sokt_regnr links the two steps, because the upload uses the plate that was sent, not
 * the current field text.
 */
using System;
using Xamarin.Forms;
using Talsalia.Sivilbiler;
using System.Net;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.Net.Http;
using System.Text.RegularExpressions;
using Rg.Plugins.Popup.Pages;
using Talsalia.UI.Sivilbiler;
using Acr.UserDialogs;

namespace Talsalia.UI
{
    public class SokHovedUI : ContentPage
    {
        private FramskrittsbarSivil framSkrittbarUI; 
        /// <summary>The plate last sent to the server; a photo for an unknown plate is uploaded under it.</summary>
        private string sokt_regnr;
       /// <summary>
       /// MaxLength 7 matches the search format of two letters plus five digits, so a full plate
       /// fits and nothing more can be typed.
       /// </summary>
       public Entry regnrsok = new Entry
        {
            Placeholder = "Eks: BN65398",
            FontSize = 25,
            BackgroundColor = Globals.EntryBakgrunnsFarge,
            TextColor = Globals.TekstFarge,
            MaxLength=7
        };


        public SokHovedUI()
        {
            this.Title = i18n.Tekst("SEARCH");

            this.BackgroundImageSource = Globals.BACKGROUND_IMG;

            Image imgHead = new Image { Source = i18n.Tekst("TEXT_LOGO_PATH") };


            Label heading = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = i18n.Tekst("POLICE_CAR_SEARCH"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Globals.TekstFarge
            };

            Image imgSokLogo = new Image { Source = "car_search_logo.png" };

            Button sokeknapp = new Button
            {
                Text = i18n.Tekst("SEARCH"),
                BackgroundColor = Globals.ButtonBackgroundColor,
                TextColor = Globals.ButtonTextColor,
                BorderRadius = Globals.ButtonBorderRadius,
                BorderWidth = Globals.ButtonBorderWidth,
                BorderColor = Globals.ButtonBorderColor
            };


            Image imgSkiltRegnr = new Image { Source = Globals.SettBilde(Globals.RessursSti() + "skilt.png") };


            StackLayout midLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start
            };




            midLayout.Children.Add(imgHead);
            midLayout.Children.Add(imgSokLogo);

            Grid skiltLayout = new Grid
            {
                Padding = new Thickness(0, 0)
            };
            skiltLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            skiltLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            skiltLayout.Children.Add(imgSkiltRegnr, 0, 0);
            skiltLayout.Children.Add(regnrsok, 1, 0);

            StackLayout stackSkilt = new StackLayout
            {
            };

            midLayout.Children.Add(skiltLayout);
            midLayout.Children.Add(sokeknapp);

            StackLayout bottomLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand
            };

            StackLayout innerbottomLayout = new StackLayout
            {
                Padding = new Thickness(20, 30)
            };

            regnrsok.TextChanged += Regnrsok_TextChanged;
            regnrsok.Completed += Regnrsok_Completed;


            Frame bakgrunnskasse = new Frame
            {
                BorderColor = Globals.BorderFrameFarge,
                CornerRadius = 10,
                Opacity = 0.9,
                HasShadow = false,
                BackgroundColor = Globals.BakgrunnsFarge
            };

            innerbottomLayout.Children.Add(midLayout);

            ScrollView scroller = new ScrollView()
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };


            this.Content = innerbottomLayout;

            sokeknapp.Clicked += async (s, e) =>
            {
                PKDebugger.ConsoleOutput("Text lenght er: " + regnrsok.Text);
                // A field that was never typed in has null Text, and then the tap does nothing.
                if (regnrsok.Text != null)
                {
                    // The text must be exactly two ASCII letters in either case, then five digits.
                    // "BN65398" and "bn65398" pass, while "BN6539" and "BN-65398" fail. Spaces
                    // never reach this check, because TextChanged removes them.
                    bool m = Regex.IsMatch(regnrsok.Text, "^[a-zA-Z]{2}[0-9]{5}$");

                    if (!m)
                    {
                        await DisplayAlert("Error", i18n.Tekst("WRONG_SEARCH_SYNTAX"), "Okay...");
                    }
                    else
                    {
                        ServerKommunikasjon serverKom = new ServerKommunikasjon();

                        // The assignment stores the plate in sokt_regnr and passes the same
                        // string, so the upload step later uses exactly the plate that was
                        // searched.
                        serverKom.SokEtterSivilbil(new DownloadStringCompletedEventHandler(this.sivilbilerSokFerdig), sokt_regnr = regnrsok.Text);
                    }
                }
            };
        }


        private void Regnrsok_Completed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Removes every space as the user types, so "BN 65398" becomes "BN65398". Setting Text
        /// here raises TextChanged once more. That pass finds nothing to remove, so the text stays
        /// the same and the handler stops.
        /// </summary>
        private void Regnrsok_TextChanged(object sender, TextChangedEventArgs e)
        {
            regnrsok.Text = regnrsok.Text?.Replace(" ", "");
        }





        /// <summary>
        /// Passed to FramskrittsbarSivil as the upload completion handler; it only logs.
        /// </summary>
        async void ferdigLastetOppBilde(object sender, UploadFileCompletedEventArgs e)
        {
            PKDebugger.ConsoleOutput("(***) Sivilbilde er ferdig lastet opp...");

            
        }

        async void sivilbilerSokFerdig(object sender, DownloadStringCompletedEventArgs e)
        {

            // Hidden first so that no indicator stays up, whichever branch below runs.
            LasteIndikator.SkjulIndikator();

            try
            {
                // e.Result throws if the download failed or was cancelled; the outer catch then
                // logs the message and tells the user the server could not be reached.
                string resultat = Krypto.AES_decrypt(e.Result);


                // The decrypted reply is matched against fixed markers, and any text that is
                // neither marker is taken as a found record.
                if (resultat == "UKJENT_REGNR")
                {
                    // DisplayAlert with two buttons returns true only for the YES button.
                    bool answer = await DisplayAlert(i18n.Tekst("NOT_FOUND"), i18n.Tekst("UNKNOWN_REGISTRATION_NUMBER"), i18n.Tekst("YES"), i18n.Tekst("NO"));

                    if (answer)
                    {
                        // The action sheet returns the text of the tapped button, so the branches
                        // compare it against the same i18n strings. CANCEL, or a sheet closed
                        // without a choice, matches neither branch and falls through to the
                        // return.
                        string answer2 = await DisplayActionSheet(i18n.Tekst("TAKE_OR_SELECT_PHOTO"), i18n.Tekst("CANCEL"), null, i18n.Tekst("CHOOSE_FROM_LIBRARY"), i18n.Tekst("TAKE_PHOTO"));


                        if (answer2 == i18n.Tekst("TAKE_PHOTO"))
                        {
                            // The camera opens only after the runtime permission is granted; any
                            // other status shows NO_CAMERA_ACCESS.
                            var cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();

                            if (cameraStatus == PermissionStatus.Granted)
                            {

                                try
                                {
                                    LasteIndikator.VisIndikator(i18n.Tekst("SAVING_IMAGE"));

                                    StoreCameraMediaOptions o = new StoreCameraMediaOptions();

                                    var file = await CrossMedia.Current.TakePhotoAsync(o);

                                    LasteIndikator.SkjulIndikator();

                                    // A null file means no photo was produced, so the user is told
                                    // nothing was uploaded and the flow ends.
                                    if (file == null)
                                    {
                                        LasteIndikator.SkjulIndikator();
                                        UserDialogs.Instance.Alert(i18n.Tekst("NO_FILES_WERE_UPLOADED"));
                                        return;
                                    }

                                    PKDebugger.ConsoleOutput("[SIVILSØK] (!!!) Åpner framskrittsbar ! (eller prlver)");

                                    LasteIndikator.SkjulIndikator();

                                   // The plate is the one that was searched, whatever the field
                                   // holds now.
                                   FramskrittsbarSivil sivil = new FramskrittsbarSivil(file, ferdigLastetOppBilde, "/upload_sivilbil.php", sokt_regnr);

                                    await PopupNavigation.Instance.PushAsync(sivil);

                                    LasteIndikator.SkjulIndikator();
                                }
                                catch (Exception excep)
                                {

                                    // A failure while opening the camera or the popup is only
                                    // logged, and the user sees no message.
                                    PKDebugger.ConsoleOutput("[SIVILSOK] (EEE) " + excep.Message);
                                    LasteIndikator.SkjulIndikator();
                                }
                            }
                            else
                            {
                                UserDialogs.Instance.Alert(i18n.Tekst("NO_CAMERA_ACCESS"));
                                LasteIndikator.SkjulIndikator();
                            }


                        }
                        else if (answer2 == i18n.Tekst("CHOOSE_FROM_LIBRARY"))
                        {
                            // Picking from the library needs the Photos permission; without it,
                            // NO_LIBRARY_ACCESS is shown and nothing is picked.
                            var status = await Xamarin.Essentials.Permissions.RequestAsync<Permissions.Photos>();

                            if (status == PermissionStatus.Granted)
                            {


                                try
                                {
                                    LasteIndikator.VisIndikator(i18n.Tekst("SAVING_IMAGE"));

                                    // The indicator stays visible while the picker is open and is
                                    // hidden once a file or null comes back.
                                    var file = await CrossMedia.Current.PickPhotoAsync();

                                    if (file == null)
                                    {
                                        LasteIndikator.SkjulIndikator();
                                        UserDialogs.Instance.Alert(i18n.Tekst("NO_FILES_WERE_UPLOADED"));
                                        return;
                                    }

                                    LasteIndikator.SkjulIndikator();

                                    PKDebugger.ConsoleOutput("[SIVILSØK] (!!!) Åpner framskrittsbar ! (eller prlver)");

                                    FramskrittsbarSivil sivil = new FramskrittsbarSivil(file, ferdigLastetOppBilde, "/upload_sivilbil.php", sokt_regnr);


                                    await PopupNavigation.Instance.PushAsync(sivil);

                                    LasteIndikator.SkjulIndikator();
                                }
                                catch (Exception excep)
                                {
                                    PKDebugger.ConsoleOutput("[SIVILSOK] (EEE) " + excep.Message);
                                    LasteIndikator.SkjulIndikator();
                                }
                            }
                            else
                            {
                                UserDialogs.Instance.Alert(i18n.Tekst("NO_LIBRARY_ACCESS"));
                                LasteIndikator.SkjulIndikator();
                            }
                        }

                        // Ends the handler after the photo flow, whichever option was chosen. If
                        // the user declines the first alert, this block is skipped and the try
                        // ends with nothing more to do.
                        return;
                    }



                }
                else if (resultat == "FEIL_FORMAT")
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("WRONG_REG_SYNTAX"));
                    return;
                }
                else
                {
                    // The shared list is emptied so the result page shows only this record and
                    // nothing from an earlier region or search.
                    SivilbilerVisFylkeData.ClearAllU();

                    // The record needs at least nine fields (indexes 0 to 8); a shorter reply
                    // throws IndexOutOfRangeException, which the outer catch logs and reports.
                    string[] split = resultat.Split('|');

                    // Field 0 becomes the page title and is also passed as regnr and bil_id. Field
                    // 1 is passed as modell, and field 2 as trafikkstasjon, so field 2 shows after
                    // "Farge:".
                    string test = split[0];

                    string responseString = split[1];

                    string regnr = split[2];
                    string modell = split[3];

                    // The bare file name from the reply gets the image server path, so "a.jpg"
                    // becomes Globals.imageUrl + "/sivilbiler/a.jpg", which then passes the
                    // extension check in AddItem.
                    string img = Globals.imageUrl + "/sivilbiler/" + split[4];

                    string hk = split[5];


                    string aarsnr = split[7];

                    // Because the prefix is always added, this value never equals "NONE", so
                    // FullBilde for a search result is always a Uri. An empty field 8 still gives
                    // a URL ending in "/sivilbiler/".
                    string full_image = Globals.imageUrl + "/sivilbiler/" + split[8];

                    SivilbilerVisFylkeData.AddItem(img, responseString, test, test, hk, regnr, aarsnr, full_image);

                    PKDebugger.ConsoleOutput("(***) Gå til søke lista med info!");

                    // Id 0 keeps the page from running a region fetch, so it shows only the record
                    // added above, titled with field 0.
                    SivilbilerVisFylkeListeUI sivilbiler = new SivilbilerVisFylkeListeUI(0, test);

                    await Navigation.PushAsync(sivilbiler);
                }
            }
            catch (Exception ex)
            {
                // Catches every failure in the handler, from the download and decryption to a
                // record that is too short, and reports each one to the user as a connection
                // problem.
                LasteIndikator.SkjulIndikator();
                Console.WriteLine("Problemer med å hente ut sivilbilsøk: " + ex.Message);
                UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_CONNECT_TO_SERVER"));
            }
        }
    }






}
