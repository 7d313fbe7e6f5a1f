/*
 * Shows a two-factor step: an SMS code is requested as soon as the page is built, the user types
 * it in, and the server's answer decides whether the user is logged in. The constructor calls
 * SendAktKode and lays out a logo, a prompt, the entry and two buttons inside a scroll view. One
 * button sends the code through ServerKommunikasjon.AuthAccount and the other requests another
 * SMS. On AUTH_OK, aktiveringFerdig starts a Login with the phone number and password in Globals
 * and the country code from the constructor. TabControllerUI is pushed only when that Login raises
 * HvisLoginGodkjent.
 */
using System;
using System.Net;
using Acr.UserDialogs;
using Talsalia.UI;
using Xamarin.Forms;

namespace Talsalia
{
    public class AuthUI : ContentPage
    {
        string bid;
        string landskode;
        Entry aktiveringskode;

        /// <summary>
        /// Used by both the constructor and the resend button, so each new page and each resend tap
        /// asks for one more SMS.
        /// </summary>
        private void SendAktKode()
        {
            ServerKommunikasjon server_comm = new ServerKommunikasjon();
            server_comm.SendAutenseringSMS();
        }

        public AuthUI(string bruker_id, string country_code)
        {
            aktiveringskode = new Entry() { Placeholder = i18n.Tekst("AUTH_CODE_FROM_SMS"), Keyboard = Keyboard.Numeric, BackgroundColor = Globals.EntryBakgrunnsFarge, TextColor = Globals.TekstFarge };
            BackgroundColor = Globals.BakgrunnsFarge;
            // This runs while the page is still being built, so creating an AuthUI already sends a
            // message even if the page is never shown.
            SendAktKode();

            var scrollView = new ScrollView();
            Title = i18n.Tekst("TWO_FACTOR_AUTH");
            bid = bruker_id;
            landskode = country_code;
            // The logo is read from the resource path followed by TransLogo and drawn at 80
            // percent of its size.
            Image logo = new Image
            {
                Scale = 0.8,
                Source = Globals.SettBilde(Globals.RessursSti() + Globals.TransLogo)
            };

            Label melding_tekst = new Label
            {
                Text = i18n.Tekst("ENTER_THE_AUTH_CODE_YOU_RECEIVED_ON_SMS") + ":",
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Globals.TekstFarge
            };
            Button submit_text = new Button { Text = i18n.Tekst("AUTH_") };
            Button resend_text = new Button { Text = i18n.Tekst("SEND_CODE_AGAIN") };

            submit_text.Clicked += Aktiver_Clicked;

            Grid tlfWrap = new Grid
            {
                Padding = new Thickness(0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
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
            mainStackLayout.Children.Add(logo);
            mainStackLayout.Children.Add(melding_tekst);
            mainStackLayout.Children.Add(tlfWrap);
            mainStackLayout.Children.Add(submit_text);
            mainStackLayout.Children.Add(resend_text);
            scrollView.Content = mainStackLayout;
            Content = scrollView;
            resend_text.Clicked += Send_Ny_Kode_Clicked;
        }

        private void Send_Ny_Kode_Clicked(object sender, EventArgs e)
        {
            SendAktKode();
        }

        private void Aktiver_Clicked(object sender, EventArgs e)
        {
            // Only null Text is rejected here; an entry that was cleared after typing holds an
            // empty string and is sent on.
            if (aktiveringskode.Text == null)
            {
                UserDialogs.Instance.Alert(i18n.Tekst("ENTER_A_VALID_AUTH_CODE"));
            }
            else
            {
                ServerKommunikasjon server_comm = new ServerKommunikasjon();
                // The reply arrives later through aktiveringFerdig, with the loading indicator
                // hidden there.
                server_comm.AuthAccount(bid, aktiveringskode.Text, aktiveringFerdig);

                PKDebugger.ConsoleOutput("Vi aktivererbruker: " + bid);
            }
        }

        private async void aktiveringFerdig(object sender, DownloadStringCompletedEventArgs e)
        {
            // The indicator is hidden first, so it disappears on every outcome, including the
            // catch below.
            LasteIndikator.SkjulIndikator();

            try
            {
                // A failed or cancelled download makes e.Result throw, and this ends in the
                // connection alert.
                string aktivert = Krypto.AES_decrypt(e.Result);

                // Three replies are handled. Any other decrypted text is ignored and shows no
                // message.
                if (aktivert == "AUTH_OK")
                {
                    Login login_obj = new Login();
                    Globals.BrukerLoginVerifisert = true;
                    // landskode must parse as a short, for example "47" becomes 47. If it does
                    // not, the exception is reported as a connection problem.
                    login_obj.GoLogin(Globals.TelNummer, Globals.Passord, Convert.ToInt16(landskode));
                    login_obj.HvisLoginGodkjent += LoginUser_HvisLoginGodkjent;

                }
                else if (aktivert == "FEIL_KODE")
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("WRONG_AUTH_CODE"));
                }
                else if(aktivert == "UKJENT_FEIL")
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("UNKNOWN_ERROR"));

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

                // The tab view is pushed on top, with this page left beneath it.
                await Navigation.PushAsync(new TabControllerUI());
            }
            catch (Exception err)
            {
                UserDialogs.Instance.Alert("Error ved visning av tab: " + err.Message);
            }

        }
    }
}
