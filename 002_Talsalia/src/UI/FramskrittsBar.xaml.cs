/*
 * Shows a popup that cannot be dismissed by the user, uploads a picked media file and mirrors the
 * upload's progress. The constructor stores the file, the caller's completion handler and a URL
 * suffix. OnAppearing joins the suffix to a global base address, starts a WebClient upload and
 * wires its events. Progress events update the label and bar. Completion runs the caller's handler
 * and then closes every popup.
 */
using System;
using System.IO;
using System.Net;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using static Talsalia.Globals;
using Plugin.Media.Abstractions;

namespace Talsalia.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FramskrittsBar : Rg.Plugins.Popup.Pages.PopupPage
    {
        MediaFile theFile;
        System.Net.UploadFileCompletedEventHandler cb;
        string _upload_url;

        private async void CloseAllPopup()
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
        }

        public FramskrittsBar(MediaFile filen, System.Net.UploadFileCompletedEventHandler callback, string upload_url)
        {
            // Together with the back-button override, this leaves upload completion or a caught
            // web error as the ways this page closes itself.
            CloseWhenBackgroundIsClicked = false;

            InitializeComponent();

            cb = callback;
            theFile = filen;
            _upload_url = upload_url;

            FrameContainer.BackgroundColor = Talsalia.Globals.BakgrunnsFarge;
            framskrittProsentLabel.TextColor = TekstFarge;
            lasteroppLabel.TextColor = TekstFarge;
            
		}

        protected override void OnAppearing()
        {
            Uri g = new Uri(Globals.uploadUrl + _upload_url);
            PKDebugger.ConsoleOutput("UPLOAD URL ER: " + g.ToString());

            // Only errors thrown while the upload is being started land here; failures later in
            // the transfer arrive through the completion event arguments instead.
            try
            {
                WebClient wc = new WebClient();

                // http request header //
                wc.Headers.Add("Auth", Krypto.AES_encrypt(Convert.ToString(Talsalia.Globals.brukerid)));
                wc.Headers.Add("Pass", Krypto.AES_encrypt(Talsalia.Globals.Passord));
                wc.Headers.Add("Poslat", Krypto.AES_encrypt(Talsalia.Globals.latitude));
                wc.Headers.Add("Poslon", Krypto.AES_encrypt(Talsalia.Globals.longitude));
                wc.UploadProgressChanged += Client_UploadProgressChanged;
                // Handlers run in the order they were added, so the caller's callback sees the
                // result before the popups are closed.
                wc.UploadFileCompleted += cb;
                wc.UploadFileCompleted += Client_UploadFileCompleted;
                wc.UploadFileAsync(g, theFile.Path);
            }
            catch (WebException e)
            {
                UserDialogs.Instance.Alert("Kunne ikke laste opp bilde: " + e.Message);
                CloseAllPopup();
            }


            base.OnAppearing();
        }

        void Client_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            PKDebugger.ConsoleOutput("[UPLOAD] (***) Opplastingen går videre, prosent: " + e.ProgressPercentage.ToString());
            framskrittProsentLabel.Text = e.ProgressPercentage.ToString() + "%";
            // Progress expects a value from 0 to 1, and dividing by 100.0 keeps the fraction: 45
            // becomes 0.45 rather than the 0 that integer division would give.
            this.progressBar.Progress = e.ProgressPercentage / 100.0;
            Console.WriteLine("{0}    downloaded {1} of {2} bytes. {3} % complete...",
                (string)e.UserState,
                e.BytesSent,
                e.TotalBytesToSend,
                e.ProgressPercentage);
        }

        void Client_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            CloseAllPopup();
        }


        protected override bool OnBackButtonPressed()
        {
          
            // Returning true consumes the back press, so the popup stays open during the upload.
            return true;
        }
    }
}
