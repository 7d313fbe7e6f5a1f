/*
 * Performs a login request and turns the server's reply into app state and events. GoLogin shows a
 * loading indicator and sends tel, pwd and retningsnr through ServerKommunikasjon.
 * responseLoginStatus decrypts the '|'-separated reply and then does one of three things: raises
 * TrengerAuthensering or IkkeAktivert, shows an alert, or fills many Globals fields, refreshes the
 * GPS position and raises HvisLoginGodkjent.
 */
using Acr.UserDialogs;
using Talsalia.Systemer.PremiumSystem;
using System;
using System.Net;
using Xamarin.Essentials;

namespace Talsalia
{
    public class Login
    {

        /// <summary>
        /// Raised only after every Globals field from a successful reply has been set, so
        /// subscribers can read them right away.
        /// </summary>
        public event EventHandler HvisLoginGodkjent;

        void pushLoginOK()
        {
            var handler = HvisLoginGodkjent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised with reply field 1 when the account is NOT_ACTIVATED.
        /// </summary>
        public event EventHandler<AktiverBrukerArgs> IkkeAktivert;

        public void ikkeAktivertBruker(string uid)
        {
            var handler = IkkeAktivert;
            if (handler != null)
            {
                handler(null, new AktiverBrukerArgs(uid));
            }
        }

        /// <summary>
        /// Raised with reply field 1 when login succeeded but this session has not been verified
        /// yet.
        /// </summary>
        public event EventHandler<AuthenseringBrukerArgs> TrengerAuthensering;

        public void trengerAuthensering(string uid)
        {
            var handler = TrengerAuthensering;
            if (handler != null)
            {
                handler(null, new AuthenseringBrukerArgs(uid));
            }
        }

        public bool trengerAuth;

        public void GoLogin(string tel, string pwd, int retningsnr)
        {
            LasteIndikator.VisIndikator(i18n.Tekst("LOGGING_IN"));
            ServerKommunikasjon sk = new ServerKommunikasjon();
            sk.Login(tel, pwd, responseLoginStatus, retningsnr);
        }

        /// <summary>
        /// Reply fields are read by position after Split('|'). Field 0 is the status, field 1 is
        /// passed on as Uid and to initPremium, 2 is the user level, 3 is RetningsKode, 4 is the
        /// authentication flag, 5 is brukerid, 6 is the GPS requirement and 7 is the nickname;
        /// fields 8 onward are flags and settings. A full LOGIN_OK reply needs at least 19 fields,
        /// or an index throws.
        /// </summary>
        async void responseLoginStatus(object sender, DownloadStringCompletedEventArgs e)
        {
            LasteIndikator.SkjulIndikator();
            try
            {
                string serv_response = Krypto.AES_decrypt(e.Result);
                // A failed request makes e.Result throw a TargetInvocationException around the
                // WebException; a decryption or parsing failure escapes this async void handler.
                if (serv_response.Split('|')[0] == "APP_ERR")
                {
                    UserDialogs.Instance.Alert("Nettverksfeil: " + serv_response.Split('|')[1] + ". Vennligst kontakt kundeservice på: support@kundeservice.example");
                }
                else if (serv_response.Split('|')[0] == "LOGIN_OK")
                {
                    // Verification is requested only when this session is not yet verified and
                    // field 4 is not SKIP_AUTHENTICATION. In that case the rest of the reply is
                    // not read.
                    if (Globals.BrukerLoginVerifisert == false && serv_response.Split('|')[4] != "SKIP_AUTHENTICATION")
                    {
                        trengerAuthensering(serv_response.Split('|')[1]);
                    }
                    else
                    {

                        // Field 6 = "1" marks an account that requires location. If location is
                        // off, login stops here with no state changed and no event raised.
                        if (serv_response.Split('|')[6] == "1")
                        {
                            if (!GPS_Systemet.ErGPSOppdateringPaa())
                            {
                                UserDialogs.Instance.Alert(i18n.Tekst("ACCOUNT_NEEDS_GPS"));
                                return;
                            }
                        }

                        Talsalia.Systemer.PremiumSystem.Premium.initPremium(serv_response.Split('|')[1]);
                        Globals.brukerid = Convert.ToInt32(serv_response.Split('|')[5]);
                        Globals.LoggetInnLagret = true;
                        Globals.userlevel = Convert.ToInt32(serv_response.Split('|')[2]);
                        Globals.RetningsKode = serv_response.Split('|')[3];
                        Globals.Kallenavn = serv_response.Split('|')[7];
                        Globals.BrukerLoginVerifisert = true;
                        // Only YES changes enableCalls; any other value leaves its previous value.
                        // enablePointSystem below follows the same rule.
                        if (serv_response.Split('|')[12] == "YES")
                        {
                            Globals.enableCalls = true;
                        }
                        if (serv_response.Split('|')[8] == "SAPHE")
                        {
                            Globals.SapheActivated = true;
                        }
                        else
                        {
                            Globals.SapheActivated = false;
                        }

                        if (serv_response.Split('|')[9] == "REGNR")
                        {
                            Globals.VisRegnr = true;
                        }
                        else
                        {
                            Globals.VisRegnr = false;
                        }

                        Globals.premium_price = Convert.ToInt16(serv_response.Split('|')[10]);

                        if (serv_response.Split('|')[11] == "YES")
                        {
                            Globals.enablePointSystem = true;
                        }

                        // Awaits a fresh position fix before finishing, so Globals.latitude and
                        // Globals.longitude are current when HvisLoginGodkjent fires. If location
                        // is off, the old values are kept.
                        if (GPS_Systemet.SjekkGPSOverall())
                        {
                            try
                            {
                                await GPS_Systemet.oppdaterKordinatermLoading();
                                LasteIndikator.SkjulIndikator();
                            }
                            catch (Exception)
                            {
                                LasteIndikator.SkjulIndikator();
                            }
                        }

                        // Convert.ToBoolean accepts only True or False, in any letter case; a
                        // value such as "1" throws.
                        Globals.sms_varsling = Convert.ToBoolean(serv_response.Split('|')[16]);
                        Globals.push_varsling = Convert.ToBoolean(serv_response.Split('|')[15]);
                        // Convert.ToInt16 throws for a radius outside -32768 to 32767.
                        Globals.gps_radius = Convert.ToInt16(serv_response.Split('|')[14]);
                        Globals.DinePoeng = Convert.ToInt32(serv_response.Split('|')[17]);

                        Globals.LosInnKode = Convert.ToBoolean(serv_response.Split('|')[18]);
                        
                        pushLoginOK();
                    }
                }
                else if (serv_response.Split('|')[0] == "NOT_ACTIVATED")
                {
                    // Clearing this flag means the next LOGIN_OK asks for verification again
                    // unless field 4 skips it.
                    Globals.BrukerLoginVerifisert = false;
                    ikkeAktivertBruker(serv_response.Split('|')[1]);
                }
                else if (serv_response.Split('|')[0] == "SPERRET")
                {
                    Globals.BrukerLoginVerifisert = false;
                    UserDialogs.Instance.Alert(serv_response.Split('|')[1]);
                }
                else if (serv_response.Split('|')[0] == "LOGIN_ERROR")
                {
                    Globals.BrukerLoginVerifisert = false;
                    // Field 1 is used as a localization key for i18n.Tekst.
                    UserDialogs.Instance.Alert(i18n.Tekst(serv_response.Split('|')[1]));
                }
                else
                {
                    // Shows the raw, still-encrypted e.Result rather than the decrypted reply.
                    UserDialogs.Instance.Alert(i18n.Tekst("UNKNOWN_ERROR") + ": " + e.Result);
                }
            }
            catch (System.Reflection.TargetInvocationException err) when (err.InnerException is System.Net.WebException)
            {
                // InnerException is the WebException; its own inner exception is appended when
                // present.
                UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_CONNECT_TO_SERVER") + ": " + err.InnerException.InnerException?.ToString());
                return;
            }
            // Decrypts again after every branch that does not return early.
            PKDebugger.ConsoleOutput("Me har motteke data frå tjenaren: "+ Krypto.AES_decrypt(e.Result));
        }
    }
}
