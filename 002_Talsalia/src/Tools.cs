/*
 * Holds two static helpers. NattModusSystemet switches the shared colour and background-image
 * settings in Globals between a night set and a day set, and pushes the bar colours to the main
 * NavigationPage. VarslingStederBehandler runs the server calls for the county and municipality
 * alert lists, the user's custom maps, and signing up to or removing a municipality. Each call
 * passes a completion handler that decrypts the reply with Krypto.AES_decrypt, splits it on '#'
 * into records and '|' into fields, and then updates a list data holder or the item stored in
 * Globals.gKartTappet or Globals.gKommuneTappet. Every handler shows a connection alert on any
 * exception.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Talsalia
{
    public static class NattModusSystemet
    {
        /// <summary>
        /// Apart from the Globals values, only the main navigation bar is updated directly here.
        /// </summary>
        public static void NattModus_On()
        {
            Globals.BorderFrameFarge = Color.Orange;
            Globals.BakgrunnsFarge = Color.FromRgb(28, 28, 28);
            Globals.TekstFarge = Color.White;
            Globals.EntryBakgrunnsFarge = Color.FromRgb(82, 82, 82);
            Globals.KontrollListeTekstFarge = Color.White;
            Globals.BACKGROUND_IMG = "bg_night.png";
            Globals.BACKGROUND_IMG_W_TXT = "bg_night_text.png";
            Globals.TekstFarge_2 = Color.White;
            Globals.NavigasjonBarBakgrunnsfarge = Color.FromRgb(82, 82, 82);
            Globals.NavigasjonBarTekstFarge = Color.White;
            Globals.LinkTekstFarge = Color.LightBlue;

            // MainPage must be a NavigationPage. Otherwise the 'as' cast yields null and the next
            // line throws a NullReferenceException.
            var navigationPage = Xamarin.Forms.Application.Current.MainPage as NavigationPage;
            navigationPage.BarBackgroundColor = Globals.NavigasjonBarBakgrunnsfarge;
            navigationPage.BarTextColor = Globals.NavigasjonBarTekstFarge;
        }

        public static void NattModus_Off()
        {
            // Day set. KontrollListeTekstFarge and NavigasjonBarTekstFarge stay white in both
            // modes.
            Globals.LinkTekstFarge = Color.Blue;
            Globals.BorderFrameFarge = Color.Black;
            Globals.BakgrunnsFarge = Color.White;
            Globals.TekstFarge = Color.Black;
            Globals.EntryBakgrunnsFarge = Color.White;
            Globals.KontrollListeTekstFarge = Color.White;
            Globals.BACKGROUND_IMG = "bg_day.png";
            Globals.BACKGROUND_IMG_W_TXT = "bg_day_text.png";
            Globals.TekstFarge_2 = Color.Black;
            Globals.NavigasjonBarBakgrunnsfarge = Color.FromRgb(58, 154, 218);
            Globals.NavigasjonBarTekstFarge = Color.White;

            var navigationPage = Xamarin.Forms.Application.Current.MainPage as NavigationPage;
            navigationPage.BarBackgroundColor = Globals.NavigasjonBarBakgrunnsfarge;
            navigationPage.BarTextColor = Globals.NavigasjonBarTekstFarge;
        }
    }

    public static class VarslingStederBehandler
    {
        /// <summary>
        /// One shared instance serves the list and map calls. AvmeldKommune and PaameldKommune
        /// create their own instances instead.
        /// </summary>
        static ServerKommunikasjon servercomm = new ServerKommunikasjon();

        /// <summary>
        /// The reply is handled in fylkeListeFerdigHentet.
        /// </summary>
        public static void HentFylkesData(int country)
        {
            servercomm.HentFylkeListe(new System.Net.DownloadStringCompletedEventHandler(fylkeListeFerdigHentet), country, true);
        }

        /// <summary>
        /// The indicator shown here is hidden by kommuneListeFerdigHentet. The awaited task covers
        /// only issuing the request; the list itself is filled in the callback.
        /// </summary>
        public async static void HentKommunesData(int fylkeid)
        {
            LasteIndikator.VisIndikator(i18n.Tekst("RETRIEVING_INFO"));
            await Task.Run(() =>
            {
                servercomm.HentKommuneListe(new System.Net.DownloadStringCompletedEventHandler(kommuneListeFerdigHentet), fylkeid, true);
            });
        }

        /// <summary>
        /// No indicator is shown here, although retMineKart hides one when the reply arrives.
        /// </summary>
        public static void HentMineKart()
        {
            servercomm.HentMineKart(new System.Net.DownloadStringCompletedEventHandler(retMineKart));
        }
        
        private async static void retMineKart(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            LasteIndikator.SkjulIndikator();

            try
            {
                string svar = Krypto.AES_decrypt(e.Result);

                // An empty reply resets the list to the single "create new area" entry, which has
                // map id 0.
                if(svar == "")
                {
                    KartEditor.MineKart_DataBehandler.ClearAllU();
                    KartEditor.MineKart_DataBehandler.AddItem(bilde: "add_com.png", navn: i18n.Tekst("CREATE_NEW_AREA"), kart_id: 0, svar: "NONE");
                    return;
                }

                PKDebugger.ConsoleOutput("(***) Svar fra server: " + svar);
                KartEditor.MineKart_DataBehandler.ClearAllU();
                KartEditor.MineKart_DataBehandler.AddItem(bilde: "add_com.png", navn: i18n.Tekst("CREATE_NEW_AREA"), kart_id: 0, svar: "NONE");




                // Each '#' record is id|image|name|svar. For example, "5|map.png|Hjem|1" adds map
                // 5 named Hjem with svar "1". A record with too few fields, such as an empty one,
                // throws and stops the loop; entries added before it stay in the list.
                string[] kart = svar.Split('#');

                foreach(string k in kart) 
                {
                    string[] info = k.Split('|');
                    KartEditor.MineKart_DataBehandler.AddItem(bilde: info[1], navn: info[2], kart_id: Convert.ToInt32(info[0]), svar: info[3]);
                }
                
            }
            catch(Exception err) 
            {
                LasteIndikator.SkjulIndikator();
                UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_CONNECT_TO_SERVER"));
            }
        }

        public static void AktiverKart(int kart_id)
        {
            // The reply must be status|number with a numeric second field, or the conversion
            // throws and the connection alert appears.
            servercomm.AktiverKart(new System.Net.DownloadStringCompletedEventHandler(async (object sender, System.Net.DownloadStringCompletedEventArgs e) =>
            {
                LasteIndikator.SkjulIndikator();
                try
                {
                    string svar = Krypto.AES_decrypt(e.Result);
                    string svarStatus = svar.Split('|')[0];
                    int kartNo = Convert.ToInt32(svar.Split('|')[1]);

                    // "OK" marks the tapped map as active (Paameldt 1) and sets its image to
                    // checkon. "NOT_PREMIUM" shows the premium notice, and any other status shows
                    // a generic alert.
                    if (svarStatus == "OK")
                    {
                        Globals.gKartTappet.Paameldt = 1;
                        Globals.gKartTappet.Bilde = Globals.SettBilde(Globals.RessursSti() + "checkon.png");
                    }
                    else if (svarStatus == "NOT_PREMIUM")
                    {
                        UserDialogs.Instance.Alert(i18n.Tekst("YOU_MUST_HAVE_PREMIUM_TO_ACTIVATE_CUSTOM_MAPS"));
                    }
                    else
                    {
                        UserDialogs.Instance.Alert("Noe gikk galt....");
                    }

                    LasteIndikator.SkjulIndikator();
                }
                catch (Exception err)
                {
                    LasteIndikator.SkjulIndikator();
                    UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_CONNECT_TO_SERVER"));
                }
            }), kart_id);
        }

        public static void DeaktiverKart(int kart_id)
        {
            // Works like AktiverKart but sets Paameldt to 0 with the checkoff image. It has no
            // premium case; any status other than "OK" shows the unknown-error alert.
            servercomm.DeaktiverKart(new System.Net.DownloadStringCompletedEventHandler(async (object sender, System.Net.DownloadStringCompletedEventArgs e) =>
            {
                LasteIndikator.SkjulIndikator();
                try
                {
                    string svar = Krypto.AES_decrypt(e.Result);
                    string svarStatus = svar.Split('|')[0];
                    int kartNo = Convert.ToInt32(svar.Split('|')[1]);

                    if (svarStatus == "OK")
                    {
                        Globals.gKartTappet.Paameldt = 0;
                        Globals.gKartTappet.Bilde = Globals.SettBilde(Globals.RessursSti() + "checkoff.png");
                    }
                    else
                    {
                        UserDialogs.Instance.Alert(i18n.Tekst("UNKNOWN_ERROR"));
                    }

                    LasteIndikator.SkjulIndikator();
                }
                catch (Exception err)
                {
                    LasteIndikator.SkjulIndikator();
                    UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_CONNECT_TO_SERVER"));
                }
            }), kart_id);
        }

        public static void SlettKart(int kart_id)
        {
            servercomm.SlettKart(new System.Net.DownloadStringCompletedEventHandler(async (object sender, System.Net.DownloadStringCompletedEventArgs e) =>
            {
                LasteIndikator.SkjulIndikator();
                try
                {
                    string svar = Krypto.AES_decrypt(e.Result);
                    string svarStatus = svar.Split('|')[0];

                    // "KART_SLETTET" reloads the whole map list through HentMineKart.
                    // "UKJENT_FEIL" shows the server's second field, and any other status does
                    // nothing.
                    if(svarStatus == "KART_SLETTET")
                    {
                        HentMineKart();
                    }
                    else if (svarStatus == "UKJENT_FEIL")
                    {
                        UserDialogs.Instance.Alert(i18n.Tekst("UNKNOWN_ERROR") + ": " + svar.Split('|')[1]);
                    }
                }
                catch(Exception err)
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_CONNECT_TO_SERVER"));
                }
            }), kart_id);
        }

        #region EVENTE

        /// <summary>
        /// The first record becomes a "select all" entry with fylke true, and the second becomes a
        /// "remove all" entry with fylke false. Both use translated names and fixed images but take
        /// their id and paameldt from the reply. From the third record on, the fields are
        /// id|image|name|paameldt. For example, records A#B#C give select-all, remove-all, then
        /// municipality C.
        /// </summary>
        private async static void kommuneListeFerdigHentet(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            LasteIndikator.SkjulIndikator();
            try
            {
                int counter = 0;

                string svar2 = Krypto.AES_decrypt(e.Result);

                KommuneVarslingerData.ClearAllU();

                string[] kommune = svar2.Split('#');

                foreach (string y in kommune)
                {

                    string[] info = y.Split('|');
                    if (counter == 0)
                    {
                        KommuneVarslingerData.AddItem(img: "checkon_fixed.png", Name: i18n.Tekst("SELECT_ALL"), kontroller_id: Convert.ToInt32(info[0]), paameldt: info[3], fylke: true);
                    }
                    else if (counter == 1)
                    {
                        KommuneVarslingerData.AddItem(img: "checkoff_fixed.png", Name: i18n.Tekst("REMOVE_ALL"), kontroller_id: Convert.ToInt32(info[0]), paameldt: info[3], fylke: false);
                    }
                    else
                    {
                        KommuneVarslingerData.AddItem(img: info[1], Name: info[2], kontroller_id: Convert.ToInt32(info[0]), paameldt: info[3]);
                    }

                    counter++;
                }

                LasteIndikator.SkjulIndikator();
            }
            catch (Exception err)
            {
                LasteIndikator.SkjulIndikator();
                UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_CONNECT_TO_SERVER"));
            }
        }

        /// <summary>
        /// The reply is status|number. A number of 0 reloads the municipality list for
        /// gKommuneTappet.KommuneID; any other number only unchecks the tapped entry.
        /// </summary>
        private static void ferdigAvmeldt(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            LasteIndikator.SkjulIndikator();
            try
            {
                string svar = Krypto.AES_decrypt(e.Result);
                string svarStatus = svar.Split('|')[0];
                int KommuneNr = Convert.ToInt32(svar.Split('|')[1]);

                if (svarStatus == "OK")
                {
                    if (KommuneNr == 0)
                    {
                        HentKommunesData(Convert.ToInt32(Globals.gKommuneTappet.KommuneID));
                    }
                    else
                    {
                        Globals.gKommuneTappet.Paameldt = 0;
                        Globals.gKommuneTappet.Bilde = Globals.SettBilde(Globals.RessursSti() + "checkoff.png");
                    }
                }
                else if (svarStatus == "NOT_PREMIUM")
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_REMOVE_CITY_NEED_PREMIUM"));
                }
                else
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("UNKNOWN_ERROR"));
                }
                
                LasteIndikator.SkjulIndikator();
            }
            catch (Exception err)
            {
                LasteIndikator.SkjulIndikator();
                UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_CONNECT_TO_SERVER"));
            }
        }

        /// <summary>
        /// Each call uses a fresh ServerKommunikasjon. The indicator shown here is hidden in
        /// ferdigAvmeldt.
        /// </summary>
        public async static void AvmeldKommune(int kommune_id)
        {
            LasteIndikator.VisIndikator(i18n.Tekst("PLEASE_WAIT"));
            await Task.Run(() =>
            {
                ServerKommunikasjon serv = new ServerKommunikasjon();
                serv.AvmeldKommune(kommune_id, new System.Net.DownloadStringCompletedEventHandler(ferdigAvmeldt));
            });

        }

        public async static void PaameldKommune(int kommune_id)
        {
            LasteIndikator.VisIndikator(i18n.Tekst("PLEASE_WAIT"));
            await Task.Run(() =>
            {
                ServerKommunikasjon serv = new ServerKommunikasjon();
                serv.PaameldKommune(kommune_id, new System.Net.DownloadStringCompletedEventHandler(ferdigPaameldt));
            });

        }

        /// <summary>
        /// Mirrors ferdigAvmeldt but checks the entry instead. Unlike ferdigAvmeldt, a
        /// "NOT_PREMIUM" status shows no alert here.
        /// </summary>
        private async static void ferdigPaameldt(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            LasteIndikator.SkjulIndikator();
            try
            {
                string svar = Krypto.AES_decrypt(e.Result);
                string svarStatus = svar.Split('|')[0];
                int KommuneNr = Convert.ToInt32(svar.Split('|')[1]);

                if (svarStatus == "OK")
                {
                    if (KommuneNr == 0)
                    {
                        HentKommunesData(Convert.ToInt32(Globals.gKommuneTappet.KommuneID));
                    }
                    else
                    {
                        Globals.gKommuneTappet.Paameldt = 1;
                        Globals.gKommuneTappet.Bilde = Globals.SettBilde(Globals.RessursSti() + "checkon.png");
                    }
                }
                else if (svarStatus != "NOT_PREMIUM")
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("UNKNOWN_ERROR"));
                }

            }
            catch (Exception err)
            {
                LasteIndikator.SkjulIndikator();
                UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_CONNECT_TO_SERVER"));
            }
        }

        /// <summary>
        /// The county list is cleared before filling, so old entries disappear. Each record is
        /// id|image|name.
        /// </summary>
        private async static void fylkeListeFerdigHentet(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            LasteIndikator.SkjulIndikator();
            try
            {
                string svar2 = Krypto.AES_decrypt(e.Result);

                FylkeVarslingerData.ClearAllU();
                string[] fylke = svar2.Split('#');

                foreach (string y in fylke)
                {
                    string[] info = y.Split('|');
                    FylkeVarslingerData.AddItem(img: info[1], Name: info[2], kontroller_id: Convert.ToInt32(info[0]));
                }

                LasteIndikator.SkjulIndikator();
            }
            catch (Exception err)
            {
                LasteIndikator.SkjulIndikator();
                UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_CONNECT_TO_SERVER"));
            }
        }

        #endregion
    }
}
