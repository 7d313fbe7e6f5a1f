/*
 * Shows a popup where the user enters a code, sends it to the server through
 * ServerKommunikasjon.LosInnKupong and reports the outcome in an alert. The reply arrives in
 * kodeLosserverReply as an AES-encrypted string that decrypts to a response word and a parameter
 * separated by '|'.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using System;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.UI
{
     [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RedeemCodeUI : PopupPage
    {
        public RedeemCodeUI()
        {
            InitializeComponent();

            codeInput.BackgroundColor = Globals.EntryBakgrunnsFarge;
            codeInput.TextColor = Globals.TekstFarge;
            FrameContainer.BackgroundColor = Globals.BakgrunnsFarge;

            redeemBtn.Clicked += RedeemBtn_Clicked;

            infoLabel.TextColor = Globals.TekstFarge;
            infoLabel.Text = LangRes.i18n.Tekst("DO_YOU_HAVE_RECV_A_CODE_ENTER_HERE");
            codeInput.Placeholder = LangRes.i18n.Tekst("ENTER_CODE_HERE");
            redeemBtn.Text = LangRes.i18n.Tekst("REDEEM_NOW");
        }

        private void RedeemBtn_Clicked(object sender, EventArgs e)
        {
            ServerKommunikasjon server = new ServerKommunikasjon();
            // The call is not awaited here; the reply comes back through the kodeLosserverReply
            // callback, which receives the downloaded string.
            server.LosInnKupong(codeInput.Text, kodeLosserverReply); 
        }
        private async void kodeLosserverReply(object sender, DownloadStringCompletedEventArgs e)
        {

            // This runs before decryption, so it takes effect even if parsing the reply below
            // throws.
            LasteIndikator.SkjulIndikator();

            // The decrypted text has the form "RESPONSE|PARAM". On ERROR, PARAM is a text key that
            // is translated for the alert; on the two success replies, it is the end of the
            // subscription in Unix seconds.
            string resultat = Krypto.AES_decrypt(e.Result);
            string resp = resultat.Split('|')[0];
            string param = resultat.Split('|')[1];

            if (resultat.Split('|')[0] == "ERROR")
            {
                await DisplayAlert("Error", LangRes.i18n.Tekst(param), "Ok...");
            }
            else if (resp == "PREMIUM_SUB_ADDED")
            {
                // For example, PARAM "3600" becomes one hour after the Unix epoch.
                // FromUnixTimeSeconds gives a zero offset, so the DateTime shown is UTC clock
                // time, not local time.
                int timestamp = Convert.ToInt32(param);
                DateTimeOffset dateTimeOffset = DateTimeOffset.FromUnixTimeSeconds(timestamp);
                DateTime dateTime = dateTimeOffset.DateTime;
                
                await DisplayAlert("Nice!", LangRes.i18n.Tekst("PREMIUM_CODE_REDEEMED_VALID_TO") + ": " + dateTime.ToString(), "Ok");
            }
            else if (resp == "SMS_SUB_ADDED")
            {

                int timestamp = Convert.ToInt32(param);
                DateTimeOffset dateTimeOffset = DateTimeOffset.FromUnixTimeSeconds(timestamp);
                DateTime dateTime = dateTimeOffset.DateTime;
                await DisplayAlert("Nice!", LangRes.i18n.Tekst("SMS_CODE_REDEEMED_VALID_TO") + ": " + dateTime.ToString(), "Ok");
            }
           
        }
    }
}
