/*
 * A popup that uploads one media file and shows progress until the transfer ends. The caller
 * passes the file, its own completion handler, a URL suffix and a registration number. OnAppearing
 * starts the upload with encrypted headers and attaches the caller's handler ahead of the popup's
 * own. Tapping outside and the back button are both disabled, so the completion handler, or a
 * WebException at start, is what closes it.
 */
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using System;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.UI.Sivilbiler
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FramskrittsbarSivil : PopupPage
    {

        private MediaFile theFile;
        private UploadFileCompletedEventHandler cb;
        string _upload_url;

        string _regnr;
      
        /// <summary>
        /// Pops every open popup, not only this one.
        /// </summary>
        private async void CloseAllPopup() { await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true); }

        public FramskrittsbarSivil(MediaFile filen, UploadFileCompletedEventHandler callback, string upload_url, string regnr)
        {
            InitializeComponent();

            CloseWhenBackgroundIsClicked = false;

            FrameContainer.BackgroundColor = Globals.BakgrunnsFarge;

            framskrittProsentLabel.TextColor = Globals.TekstFarge;
            lasteroppLabel.TextColor = Globals.TekstFarge;


            _regnr = regnr;
            cb = callback;
            theFile = filen;

            _upload_url = upload_url;
        }

        protected override async void OnAppearing()
        {
            // Globals.uploadUrl and the suffix are joined as plain text, so any separator between
            // them must already be part of one of the two strings.
            Uri myUri = new Uri(Globals.uploadUrl + _upload_url);

            PKDebugger.ConsoleOutput("UPLOAD URL ER: " + myUri.ToString());
            
            try
            {
                WebClient webClient = new WebClient();

                // User id, password, position and registration number go as custom headers, each
                // passed through Krypto.AES_encrypt.
                webClient.Headers.Add("Auth", Krypto.AES_encrypt(Convert.ToString(Talsalia.Globals.brukerid)));
                webClient.Headers.Add("Pass", Krypto.AES_encrypt(Talsalia.Globals.Passord));
                webClient.Headers.Add("Poslat", Krypto.AES_encrypt(Talsalia.Globals.latitude));
                webClient.Headers.Add("Poslon", Krypto.AES_encrypt(Talsalia.Globals.longitude));
                webClient.Headers.Add("Regnr", Krypto.AES_encrypt(_regnr));

                webClient.UploadProgressChanged += Client_UploadProgressChanged;
                // The caller's handler is added first, so it runs before
                // Client_UploadFileCompleted shows the alert and closes the popup.
                webClient.UploadFileCompleted += cb;
                webClient.UploadFileCompleted += Client_UploadFileCompleted;

                webClient.UploadFileAsync(myUri, theFile.Path);
            } catch (WebException)
            {
                // Only errors raised while starting the upload are caught here; errors during the
                // transfer reach the completion handler.
                await DisplayAlert("OK", i18n.Tekst("COULD_NOT_UPLOAD_IMAGE"), "Ok");
                CloseAllPopup();
            }

            base.OnAppearing();
        }

        private void Client_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            // Any progress event sets the bar to 0.3; the percentage the event reports is not
            // used.
            progressBar.Progress = 0.3;
        }

        private async void Client_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            PKDebugger.ConsoleOutput("(***) FILEN AV SIVIL BLE LASTET OPP!!");
            // A transfer that failed after it started arrives here with e.Error set.
            progressBar.Progress = e.Error == null ? 1 : 0;

            await DisplayAlert("OK", i18n.Tekst(e.Error == null ? "THANKS_FOR_SUBMITTING_CAR" : "COULD_NOT_UPLOAD_IMAGE"), "Ok");
            CloseAllPopup();
        }

        protected override bool OnBackButtonPressed()
        {
            // Prevent hardware back button.
            return true;
        }
    }
}
