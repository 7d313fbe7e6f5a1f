/*
 * Uploads a photo file from the media picker to one of two server upload scripts, using WebClient
 * with AES-encrypted headers for the user id, position and either a registration number or the
 * password. The upload runs in the background, and its outcome reaches the caller only through the
 * supplied UploadFileCompletedEventHandler. Errors raised while starting it hide the loading
 * indicator and show an alert.
 */
using System;
using Plugin.Media.Abstractions;
using System.Net;
using Acr.UserDialogs;

namespace Talsalia.Kommunikasjon
{
    public static class Uploader
    {
        /// <summary>
        /// Sends encrypted user id, latitude, longitude and registration number headers, but no
        /// password header.
        /// </summary>
        public static async System.Threading.Tasks.Task UploadSivilbilFile(MediaFile filnavn, string regnr, UploadFileCompletedEventHandler callback)
        {
            Uri httpUrl = new Uri(Globals.uploadUrl + "/upload_sivilbil.php");

            PKDebugger.ConsoleOutput("UPLOAD URL ER: " + httpUrl.ToString());
            try
            {
                WebClient wb = new WebClient();

                wb.Headers.Add("Content-Type", "binary/octet-stream");
                wb.Headers.Add("Auth", Krypto.AES_encrypt(Convert.ToString(Globals.brukerid)));
                wb.Headers.Add("Poslat", Krypto.AES_encrypt(Globals.latitude));
                wb.Headers.Add("Poslon", Krypto.AES_encrypt(Globals.longitude));
                wb.Headers.Add("Regnr", Krypto.AES_encrypt(regnr));


                // UploadFileAsync returns before the transfer finishes, so the catch below only
                // sees errors raised while starting. Transfer errors arrive in the callback's
                // event args instead.
                wb.UploadFileAsync(httpUrl, filnavn.Path);
                wb.UploadFileCompleted += callback;
                wb.DownloadProgressChanged += Client_DownloadProgressChanged;

            }
            catch (WebException e)
            {
                LasteIndikator.SkjulIndikator();
                UserDialogs.Instance.Alert("Kunne ikke laste opp bilde: " + e.Message);
            }
        }

        static void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Same flow as UploadSivilbilFile, but it posts to the control script and sends the
        /// encrypted password in place of a registration number.
        /// </summary>
        public static async System.Threading.Tasks.Task UploadKontrollBilde(MediaFile filnavn, UploadFileCompletedEventHandler callback)
        {
            Uri httpUrl = new Uri(Globals.uploadUrl + "/upload_kontroll.php");

            PKDebugger.ConsoleOutput("UPLOAD URL ER: " + httpUrl.ToString());
            try
            {
                WebClient wb = new WebClient();

                wb.Headers.Add("Content-Type", "binary/octet-stream");
                wb.Headers.Add("Auth", Krypto.AES_encrypt(Convert.ToString(Globals.brukerid)));
                wb.Headers.Add("Pass", Krypto.AES_encrypt(Globals.Passord));
                wb.Headers.Add("Poslat", Krypto.AES_encrypt(Globals.latitude));
                wb.Headers.Add("Poslon", Krypto.AES_encrypt(Globals.longitude));

                wb.UploadFileAsync(httpUrl, filnavn.Path);
                wb.UploadFileCompleted += callback;

            }
            catch (WebException e)
            {
                LasteIndikator.SkjulIndikator();
                UserDialogs.Instance.Alert("Kunne ikke laste opp bilde: " + e.Message);
            }
        }
    }
}
