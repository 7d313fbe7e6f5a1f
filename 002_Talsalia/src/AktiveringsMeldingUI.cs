/*
 * Shows the screen where a newly registered user types the numeric code received by SMS and, once
 * the server accepts it, logs the user in and opens the tab view. The constructor builds the
 * layout and wires two buttons. One sends the code through ServerKommunikasjon.AktiverBrukerkonto
 * with aktiveringFerdig as the completion callback, and the other asks ServerKommunikasjon to send
 * the SMS again. The callback decrypts the reply and, on success, starts a Login with the phone
 * number and password held in Globals and the country code given to the constructor.
 * TabControllerUI is pushed only when that Login raises HvisLoginGodkjent.
 */
using System;
using System.Net;
using Acr.UserDialogs;
using Talsalia.UI;
using Talsalia.UI.Elements;
using Xamarin.Forms;

namespace Talsalia
{
    public class AktiveringsMeldingUI : ContentPage
    {
        /// <summary>
        /// User id from the constructor; it is sent with the code and written to the debug log.
        /// </summary>
        string bid;
        /// <summary>
        /// Country code kept as text and parsed to a short only after a successful activation.
        /// </summary>
        string landskode;
        /// <summary>
        /// Kept as a field so that both OnAppearing and the click handler can reach the same entry.
        /// </summary>
        Entry aktiveringskode;

        public AktiveringsMeldingUI(string bruker_id, string country_code)
        {
            aktiveringskode = new Entry() { Placeholder = i18n.Tekst("ACTIVATION_CODE_FROM_SMS"), Keyboard = Keyboard.Numeric, BackgroundColor = Globals.EntryBakgrunnsFarge, TextColor = Globals.TekstFarge };
            BackgroundImageSource = Globals.BACKGROUND_IMG;

            Title = i18n.Tekst("ACTIVATION");
            bid = bruker_id;
            landskode = country_code;


            Label melding_tekst = new Label
            {
                Text = i18n.Tekst("ENTER_THE_ACTIVATION_CODE_YOU_RECEIVED_ON_SMS") + ":",
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Globals.TekstFarge
            };
            Button knapp = new Button
            {
                Text = i18n.Tekst("ACTIVATE"),
                TextColor = Globals.ButtonTextColor,
                BackgroundColor = Globals.ButtonBackgroundColor,
                BorderRadius = Globals.ButtonBorderRadius,
                BorderWidth = Globals.ButtonBorderWidth,
                BorderColor = Globals.ButtonBorderColor
            };
            Button resend_knapp = new Button
            {
                Text = i18n.Tekst("SEND_CODE_AGAIN"),
                TextColor = Globals.ButtonTextColor,
                BackgroundColor = Globals.ButtonBackgroundColor,
                BorderRadius = Globals.ButtonBorderRadius,
                BorderWidth = Globals.ButtonBorderWidth,
                BorderColor = Globals.ButtonBorderColor
            };

            knapp.Clicked += Aktiver_Clicked;
            // Each tap creates a new ServerKommunikasjon, and the resend call is given no user id
            // or code.
            resend_knapp.Clicked += (s, e) => new ServerKommunikasjon().SendAktiveringsSMS();

            // A single auto-sized cell lets the entry keep its natural width while it is centered.
            Grid tlfWrap = new Grid
            {
                Padding = new Thickness(0, 0),
                HorizontalOptions = LayoutOptions.Center,
                RowDefinitions = {
                    new RowDefinition {Height = GridLength.Auto},
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Auto },
                }
            };
            tlfWrap.Children.Add(aktiveringskode, 0, 0);

            StackLayout mainStackLayout = new StackLayout
            {
                Padding = new Thickness(50, 10),
            };

            StackLayout wrapper = new StackLayout
            {
                Padding = new Thickness(20, 30),
            };

            StackLayout topBilde = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start
            };
            topBilde.Children.Add(Images.FontLogo);
            topBilde.Children.Add(Images.MainLogoImage);

            StackLayout registreringWrap = new StackLayout
            {
                Padding = new Thickness(20, 20),
                VerticalOptions = LayoutOptions.Center
            };
            registreringWrap.Children.Add(melding_tekst);
            registreringWrap.Children.Add(tlfWrap);

            Frame registreringFrame = new Frame { CornerRadius = 10, Opacity = 0.9, HasShadow = false, BackgroundColor = Globals.BakgrunnsFarge };
            registreringFrame.Content = registreringWrap;

            // EndAndExpand takes the spare height, which pushes both buttons to the bottom of the
            // page.
            StackLayout bottomKnapper = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            bottomKnapper.Children.Add(knapp);
            bottomKnapper.Children.Add(resend_knapp);

            wrapper.Children.Add(topBilde);
            wrapper.Children.Add(registreringWrap);
            wrapper.Children.Add(bottomKnapper);

            Content = wrapper;
        }

        protected override void OnAppearing()
        {
            // The entry is focused when the page appears, so the user can start typing the code at
            // once.
            aktiveringskode.Focus();
            base.OnAppearing();
        }

        private void Aktiver_Clicked(object sender, EventArgs e)
        {
            // Only null is caught. An entry that was never typed in has null Text, but one typed
            // in and then cleared holds an empty string, which goes on to the server.
            if (aktiveringskode.Text == null)
            {
                UserDialogs.Instance.Alert(i18n.Tekst("ENTER_A_VALID_ACTIVATION_CODE"));
            }
            else
            {
                ServerKommunikasjon server_comm = new ServerKommunikasjon();
                // The call returns at once, and the reply comes later through aktiveringFerdig.
                server_comm.AktiverBrukerkonto(bid, aktiveringskode.Text, aktiveringFerdig);

                PKDebugger.ConsoleOutput("Vi aktivererbruker: " + bid);
            }
        }

        private async void aktiveringFerdig(object sender, DownloadStringCompletedEventArgs e)
        {
            // Hidden before anything else, so the indicator goes away whatever the reply holds or
            // throws.
            LasteIndikator.SkjulIndikator();

            try
            {
                // e.Result throws when the download failed or was cancelled. That exception, like
                // any from decryption, ends in the connection alert below.
                string aktivert = Krypto.AES_decrypt(e.Result);

                // Matches are exact and case-sensitive. A reply other than these two leaves the
                // page unchanged and shows no message.
                if (aktivert == "ACTIVATED")
                {
                    Globals.BrukerLoginVerifisert = true;
                    Login login_obj = new Login();
                    // For example "47" becomes 47. Text that is not numeric, or that is above
                    // 32767, throws and is reported as the connection alert.
                    login_obj.GoLogin(Globals.TelNummer, Globals.Passord, Convert.ToInt16(landskode));
                    // The tab page is pushed only from this event, so nothing moves on until the
                    // Login approves.
                    login_obj.HvisLoginGodkjent += LoginUser_HvisLoginGodkjent;

                }
                else if (aktivert == "INVALID")
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("WRONG_ACTIVATION_CODE"));
                }
            }
            catch (Exception)
            {
                UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_CONNECT_TO_SERVER"));
            }
        }

        private async void LoginUser_HvisLoginGodkjent(object sender, EventArgs e)
        {
            try
            {

                // The tab view is pushed on top, with this page left beneath it on the stack.
                await Navigation.PushAsync(new TabControllerUI());
            }
            catch (Exception err)
            {
                // This text is a fixed literal rather than an i18n key, and it carries the
                // exception message.
                UserDialogs.Instance.Alert("Error ved visning av tab: " + err.Message);
            }

        }
    }
}
