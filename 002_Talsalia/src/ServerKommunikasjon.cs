/*
 * Talks to the app server by building key=value query strings. Most of them start with
 * Globals.HTTPLoginVariabler() and carry a p value naming the operation. HentServerData receives
 * each string with an optional loading text and a completion handler, rewrites four characters,
 * AES-encrypts the query and starts an async download on a new WebClient, so the reply reaches
 * callers only through their handler. LagreVarslingsted, SjekkServerHealth and LastNedServerLista
 * bypass that path, and LastNedServerLista overwrites the Globals URLs that the other two read.
 */
using System;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;


namespace Talsalia
{
    public class ServerKommunikasjon : WebClient
    {
        /// <summary>
        /// Maps cryptographic random bytes onto A–Z and 0–9 by b % 36. Because 256 = 7 × 36 + 4,
        /// indices 0 to 3 each get eight byte values and the rest get seven. A length of 0 yields
        /// an empty string.
        /// </summary>
        public string BACGen(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            var bytes = new byte[length];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            return new string(bytes.Select(b => chars[b % chars.Length]).ToArray());
        }
        /// <summary>
        /// Percent-encodes what would split or change a typed query value ('%', '&', '=', '+');
        /// HentServerData still replaces |#'" in it.
        /// </summary>
        internal static string Verdi(string tekst) => tekst?.Replace("%", "%25").Replace("&", "%26").Replace("=", "%3D").Replace("+", "%2B");

        private async Task<bool> HentServerData(string data, String page, String load_text, DownloadStringCompletedEventHandler callback)
        {
            // Whole seconds since the Unix epoch in UTC, sent as z.
            var unixTimestamp = (long)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc))).TotalSeconds;

            // Fresh random values for every request: a 5-character tt and a 10-character bac.
            var ttoken = BACGen(5);
            var BAC = BACGen(10);
            // Only the assembled data string is rewritten, so the fixed keys added below are
            // untouched. Verdi output keeps these characters, so a comment "a|b" arrives as "a-b".
            data= data.Replace('|', '-');
            data = data.Replace('#','-');
            data = data.Replace('\'','-');
            data = data.Replace('"', '-');


            // A null load_text shows no indicator; on success this method does not hide it.
            if (load_text != null)
            {
                LasteIndikator.VisIndikator(load_text);
            }
            try
            {
                // The whole query, with the fixed keys first, then data, then tt, is encrypted by
                // Krypto.AES_encrypt and placed after '?'.
                Uri uri = new Uri(Globals.HTTPUrl+"/app.php?"+Krypto.AES_encrypt("bac="+BAC+"&z="+unixTimestamp.ToString()+"&version=" + Globals.VERSION_NUMBER +"&os="+Xamarin.Forms.Device.OS.ToString()+"&"+data+"&tt="+ttoken));
                // A new client per call means handlers attached for one request never fire for
                // another.
                WebClient client = new WebClient();
                
                client.Headers.Set(HttpRequestHeader.UserAgent, "PK_" + Globals.VERSION_NUMBER);
                WebRequest request = GetWebRequest(uri);
                // A null callback adds nothing, so the request is still sent and its reply
                // dropped.
                client.DownloadStringCompleted += callback;
                
               
                // Returns as soon as the download starts, so awaiting HentServerData does not wait
                // for the reply.
                client.DownloadStringAsync(uri);

            }
            catch (WebException e)
            {
                // Covers failures while building the URI or starting the download; errors during
                // the download itself arrive later in the handler's e.Error.
                LasteIndikator.SkjulIndikator();
                Acr.UserDialogs.UserDialogs.Instance.Alert("Feil: "+e.InnerException.Message);
            }
            catch (TargetInvocationException)
            {
                // This branch shows a fixed message and leaves any indicator shown above in place.
                Acr.UserDialogs.UserDialogs.Instance.Alert("Kunne ikke koble til server!");
            }
            // Always true, including after a caught exception.
            return true;
        }


        /// <summary>
        /// Sends transact and res_or_buy as given with p=ki, and shows no indicator.
        /// </summary>
        public async void KjopiOSAbonnement(DownloadStringCompletedEventHandler cb, string transact, string res_or_buy)
        {
            HentServerData(Globals.HTTPLoginVariabler()+"&p=ki&transact="+transact + "&rorb="+res_or_buy, "app.php", null, cb);
        }

        /// <summary>
        /// Carries no login variables and no handler, so nothing observes the outcome; only msg
        /// goes through Verdi.
        /// </summary>
        public async void SendErrorHjem(string errmsg)
        {
            HentServerData("p=error_report&msg=" + Verdi(errmsg)+"&telefon="+Globals.TelNummer+"&cc="+Globals.RetningsKode, "vs.php", null, null);
        }

        public async void VeksleInnPoeng(DownloadStringCompletedEventHandler cb)
        {
            HentServerData(Globals.HTTPLoginVariabler() +"&p=veksle", "app.php", i18n.Tekst("EXCHANGING_POINTS"), cb);
        }

        /// <summary>
        /// Same query shape as KjopiOSAbonnement, with p=kg.
        /// </summary>
        public async void KjopGoogleAbonnement(DownloadStringCompletedEventHandler cb,string transact, string res_or_buy)
        {
            HentServerData(Globals.HTTPLoginVariabler() + "&p=kg&transact=" + transact + "&rorb=" + res_or_buy, "app.php", null, cb);
        }

        /// <summary>
        /// Bypasses HentServerData. Only uid and secret are AES-encrypted into the query on
        /// Globals.appUrl, and the JSON goes as is in a UTF-8 POST body. No indicator, character
        /// rewrite or alert applies, and as async void a failed post cannot be caught by the
        /// caller.
        /// </summary>
        public async void LagreVarslingsted(string JSON_Object)
        {
            HttpClient httpClient = new HttpClient();
            Uri site = new Uri(Globals.appUrl+"/api/systemer/save_varslinger.php?"+Krypto.AES_encrypt("uid="+Globals.brukerid.ToString() +"&secret="+Globals.Passord));
            StringContent content = new StringContent(JSON_Object, System.Text.Encoding.UTF8, "application/json");
            var response = await httpClient.PostAsync(site, content);
           

        }

        /// <summary>
        /// kallis is appended without Verdi, so only the four-character rewrite applies to it.
        /// </summary>
        public async void SettKallenavn(string kallis,DownloadStringCompletedEventHandler cb)
        {
            HentServerData(Globals.HTTPLoginVariabler() + "&p=sn&nick=" + kallis, "app.php", i18n.Tekst("REGISTERING_NICK"), cb);
        }

        /// <summary>
        /// Sends the user's current position with the comment. InvariantCulture keeps '.' as the
        /// decimal separator, giving 59.91 rather than 59,91 on a comma-decimal locale.
        /// </summary>
        public async void PostKommentar(string melding,int kontroll_id,DownloadStringCompletedEventHandler cb)
        {
            HentServerData(Globals.HTTPLoginVariabler() + "&p=pk&melding="+Verdi(melding)+"&kid="+kontroll_id.ToString()+"&lat="+GPS_Systemet.HentLatitude().ToString(CultureInfo.InvariantCulture)+"&lon="+GPS_Systemet.HentLongitude().ToString(CultureInfo.InvariantCulture), "vs.php", "Lagrer kommentar...", cb);
        }

        /// <summary>
        /// vis_loading chooses whether RETRIEVING_COMMENTS is shown; passing null explicitly makes
        /// .Value throw InvalidOperationException.
        /// </summary>
        public async void HentKommentarer(int kontroll_id,DownloadStringCompletedEventHandler cb, bool? vis_loading = true)
        {
            if (vis_loading.Value)
            {
                HentServerData(Globals.HTTPLoginVariabler() + "&p=gk&kid=" + kontroll_id.ToString(), "vs.php", i18n.Tekst("RETRIEVING_COMMENTS"), cb);
            }
            else
            {
                HentServerData(Globals.HTTPLoginVariabler() + "&p=gk&kid=" + kontroll_id.ToString(), "vs.php", null, cb);
            }
        }


        public async void HentSettings(DownloadStringCompletedEventHandler cb)
        {
            HentServerData(Globals.HTTPLoginVariabler() + "&p=i", "app.php", null, cb);
        }

        /// <summary>
        /// Sends the Globals values as they stand at call time, so set them first.
        /// </summary>
        public async void LagreSettings(DownloadStringCompletedEventHandler cb)
        {
            HentServerData(Globals.HTTPLoginVariabler() +"&p=si&sms="+ Convert.ToString(Globals.sms_varsling)+"&push="+ Convert.ToString(Globals.push_varsling)+"&gps_radius="+Globals.gps_radius.ToString(), "app.php", null, cb);
        }

        /// <summary>
        /// Same request as SokEtterRegNr except for p=ssb; regnr is appended as given.
        /// </summary>
        public async void SokEtterSivilbil(DownloadStringCompletedEventHandler cb, string regnr)
        {
            HentServerData(Globals.HTTPLoginVariabler() + "&p=ssb&skilt="+regnr, "app.php", "Søker etter registreringsnummeret...", cb);
        }
        public async void SokEtterRegNr(DownloadStringCompletedEventHandler cb, string regnr)
        {
            HentServerData(Globals.HTTPLoginVariabler() + "&p=regnr&skilt="+regnr, "app.php", "Søker etter registreringsnummeret...", cb);
        }

        /// <summary>
        /// With vis_loading_text false the text is null and no indicator shows. The await covers
        /// only the start of the request.
        /// </summary>
        public async void HentKontroller(DownloadStringCompletedEventHandler cb,bool vis_loading_text=true)
        {
            var vis_text = i18n.Tekst("RETRIEVING_CHECKPOINTS");

            if (!vis_loading_text)
                vis_text = null;
            await HentServerData(Globals.HTTPLoginVariabler()+"&lat="+GPS_Systemet.HentLatitude().ToString(CultureInfo.InvariantCulture)+"&lon="+GPS_Systemet.HentLongitude().ToString(CultureInfo.InvariantCulture)+"&p=hk", "vs.php", vis_text, cb);
        }

        /// <summary>
        /// lat and lon arrive as strings and are inserted as given, so the caller controls their
        /// number format.
        /// </summary>
        public async void HentPredefinedKontroller(DownloadStringCompletedEventHandler cb, string lat, string lon)
        {
            string vis_text = i18n.Tekst("RETRIEVING_PREDEFINED_CHECKPOINTS");
            
            HentServerData(Globals.HTTPLoginVariabler() +"&lat="+lat+"&lon="+lon+"&p=prk", "vs.php",vis_text , cb);
        }

        public async void _HentSivilbilerIFylke(DownloadStringCompletedEventHandler cb, int fylke)
        {
            HentServerData(Globals.HTTPLoginVariabler() + "&p=hsbff&fylke=" + fylke.ToString(), "vs.php", "Henter data...", cb);
        }

        /// <summary>
        /// Coordinates are read only after the awaited oppdaterKordinatermLoading completes.
        /// </summary>
        public async void RapporterFalskKontroll(DownloadStringCompletedEventHandler cb, int kart_id)
        {
            await GPS_Systemet.oppdaterKordinatermLoading();
            HentServerData(Globals.HTTPLoginVariabler() + "&kid=" + kart_id.ToString() +"&lat="+GPS_Systemet.HentLatitude().ToString(CultureInfo.InvariantCulture) +"&lon="+GPS_Systemet.HentLongitude().ToString(CultureInfo.InvariantCulture)+ "&p=rfk", "vs.php","Rapporterer kontroll...",cb);
        }

        public async void HentKartPolygons(DownloadStringCompletedEventHandler cb, int kart_id)
        {
            HentServerData(Globals.HTTPLoginVariabler() +"&kid="+kart_id.ToString()+ "&p=hent_custom_kart", "load.php", i18n.Tekst("DOWNLOADING_MAP"), cb);
        }

        public async void HentKontrollRegistreringInfo(DownloadStringCompletedEventHandler cb, double lat, double lon)
        {
            HentServerData(Globals.HTTPLoginVariabler() + "&p=hkri&lat="+lat.ToString(CultureInfo.InvariantCulture)+"&lon="+lon.ToString(CultureInfo.InvariantCulture), "vs.php", i18n.Tekst("RETRIEVING_CHECKPOINT_INFO"), cb);
        }

        /// <summary>
        /// Always returns 0 once the request has started, and the outcome arrives through cb.
        /// melding and bildefil go through Verdi, while fartsgrense is sent as given.
        /// </summary>
        public async Task<int> RegistrerKontroll(DownloadStringCompletedEventHandler cb, String melding, double lat, double lon, double user_lat, double user_lon, int kontroll_type, String fartsgrense, String bildefil)
        {
            PKDebugger.ConsoleOutput("[HENTSERVERDATA] Debug bildefil: " + bildefil);
            await HentServerData(Globals.HTTPLoginVariabler() + "&p=rk&melding="+Verdi(melding)+"&kontroll_lat="+lat.ToString(CultureInfo.InvariantCulture)+"&kontroll_lon="+lon.ToString(CultureInfo.InvariantCulture)+"&user_lat="+user_lat.ToString(CultureInfo.InvariantCulture)+"&user_lon="+user_lon.ToString(CultureInfo.InvariantCulture)+"&type_kontroll_id="+kontroll_type.ToString()+"&fartsgrense="+fartsgrense + "&bilde=" + Verdi(bildefil), "vs.php", i18n.Tekst("REGISTERING_CHECKPOINT"), cb);
            return 0;
        }

        /// <summary>
        /// Like RegistrerKontroll, but with p=reg_kontroll_call, type_kontroll_id fixed at 1, and
        /// no speed limit or image.
        /// </summary>
        public async void RingInnKontroll(DownloadStringCompletedEventHandler cb, string melding, double lat, double lon, double user_lat, double user_lon)
        {
            HentServerData(Globals.HTTPLoginVariabler() + "&p=reg_kontroll_call&melding=" + Verdi(melding) + "&kontroll_lat=" + lat.ToString(CultureInfo.InvariantCulture) + "&kontroll_lon=" + lon.ToString(CultureInfo.InvariantCulture) + "&user_lat=" + user_lat.ToString(CultureInfo.InvariantCulture) + "&user_lon=" + user_lon.ToString(CultureInfo.InvariantCulture) + "&type_kontroll_id=1", "vs.php", i18n.Tekst("CALLING_CALLCENTER"), cb);
        }

       

        /// <summary>
        /// Carries no login variables; the account is given by telefon and retning.
        /// </summary>
        public async void SendEndringskode(DownloadStringCompletedEventHandler cb, string tel, int retning)
        {
            HentServerData("p=ek&telefon="+tel+"&retning="+retning.ToString(), "vs.php", i18n.Tekst("SENDING_EDITCODE_ON_SMS"),cb);
        }

        /// <summary>
        /// Also carries no login variables; only passord goes through Verdi.
        /// </summary>
        public async void EndrePassord(DownloadStringCompletedEventHandler cb, string telefon, string passord, string endringskode, int retningskode)
        {
            HentServerData("p=ep&telefon="+telefon+"&passord="+Verdi(passord)+"&endringskode="+endringskode+"&retning="+retningskode.ToString(), "vs.php", i18n.Tekst("CHANGING_YOUR_PWD"), cb);
        }

 

        public async void HentFylkeListe(DownloadStringCompletedEventHandler cb,int country,bool vis_loading_text= true)
        {
            string vis_text = i18n.Tekst("RETRIEVING_INFO");

            if (!vis_loading_text)
                vis_text = null;
            HentServerData(Globals.HTTPLoginVariabler() + "&p=gf&country="+country.ToString(), "vs.php", vis_text, cb);
        }
        public async void HentMineKart(DownloadStringCompletedEventHandler cb)
        {
            HentServerData(Globals.HTTPLoginVariabler()+ "&p=hmk", "vs.php", i18n.Tekst("LOADING_YOUR_MAPS"), cb);
        }

        public async void SlettKart(DownloadStringCompletedEventHandler cb, int kart_id)
        {
            HentServerData(Globals.HTTPLoginVariabler()+ "&p=sk&kid=" + kart_id.ToString(), "null", i18n.Tekst("REMOVING_MAP"), cb);
        }

        public async void SlettMeg(DownloadStringCompletedEventHandler cb)
        {
            HentServerData(Globals.HTTPLoginVariabler()+ "&p=smeg&uid="+Globals.brukerid.ToString(),"null",i18n.Tekst("REQUESTING_ACCOUNT_DELETION"), cb);
        }



        public async void RegistrerSivilbilData(DownloadStringCompletedEventHandler cb,string regnr,string bildeid, double lat, double lon)
        {
            HentServerData(Globals.HTTPLoginVariabler() + "&p=rsd&lat="+lat.ToString(CultureInfo.InvariantCulture) +"&lon="+lon.ToString(CultureInfo.InvariantCulture)+"&bildenavn="+bildeid+"&regnr="+regnr, "sivil.php","Registrerer sivilbil data...", cb);
        }


        public async void AktiverKart(DownloadStringCompletedEventHandler cb, int kart_id)
        {
            HentServerData(Globals.HTTPLoginVariabler() +"&p=ak&kid=" + kart_id.ToString(), "null", i18n.Tekst("ACTIVATING_MAP"), cb);
        }
        public async void DeaktiverKart(DownloadStringCompletedEventHandler cb, int kart_id)
        {
            HentServerData(Globals.HTTPLoginVariabler() +"&p=dk&kid=" + kart_id.ToString(),"null" , i18n.Tekst("DEACTIVATING_MAP"), cb);
        }

        /// <summary>
        /// Shows no indicator, and includes Globals.Visningsradius and Globals.speed as read at
        /// call time.
        /// </summary>
        public async void HentGPSKontroller(DownloadStringCompletedEventHandler cb, double lat, double lon)
        {
            HentServerData(Globals.HTTPLoginVariabler()+ "&p=gps_kontroller&lat="+lat.ToString(CultureInfo.InvariantCulture)+"&lon="+lon.ToString(CultureInfo.InvariantCulture)+"&vr="+Globals.Visningsradius.ToString()+"&speed="+Globals.speed.ToString(), "vs.php", null, cb);
        }

        /// <summary>
        /// No handler is passed, so the request is sent and its reply dropped.
        /// </summary>
        public async void SendAktiveringsSMS()
        {
            HentServerData(Globals.HTTPLoginVariabler()+ "&p=send_sms", "vs.php", null, null);
        }
        public async void SendAutenseringSMS()
        {
            HentServerData(Globals.HTTPLoginVariabler()+"&p=as", "vs.php", null, null);
        }

        public async void HentKontrollTypeListe(DownloadStringCompletedEventHandler cb)
        {
            HentServerData(Globals.HTTPLoginVariabler() + "&p=kontrolltyper", "vs.php",i18n.Tekst("RETRIEVING_CHECKPOINT_CATEGORIES") , cb);
        }

        /// <summary>
        /// Awaits oppdaterKordinater(false) first, so the coordinates read afterwards follow that
        /// update.
        /// </summary>
        public async void BekreftKontroll(DownloadStringCompletedEventHandler cb, int kontroll_id)
        {
            await GPS_Systemet.oppdaterKordinater(false);
            HentServerData(Globals.HTTPLoginVariabler() +"&p=bekreft_kontroll&lat="+GPS_Systemet.HentLatitude().ToString(CultureInfo.InvariantCulture)+"&lon="+GPS_Systemet.HentLongitude().ToString(CultureInfo.InvariantCulture)+"&kid="+kontroll_id.ToString(), "vs.php", i18n.Tekst("REGISTERING"), cb);
        }
        public async void KontrollAvsluttet(DownloadStringCompletedEventHandler cb, int kontroll_id)
        {
            HentServerData(Globals.HTTPLoginVariabler() +"&p=kontroll_avsluttet&kid=" + kontroll_id.ToString(), "vs.php", i18n.Tekst("REGISTERING"), cb);
        }

        public async void HentKommuneListe(DownloadStringCompletedEventHandler cb, int fylkeid, bool vis_loading_text = true)
        {
                HentServerData(Globals.HTTPLoginVariabler() +"&p=g&fylke_id="+fylkeid.ToString(), "vs.php", null, cb);
        }

        public async void HentLocation(DownloadStringCompletedEventHandler cb, double latitude, double longitude)
        {
            HentServerData(Globals.HTTPLoginVariabler() + "&p=hent_loc&lat=" + latitude.ToString(CultureInfo.InvariantCulture)+"&speed="+Globals.speed.ToString()+"&lon=" + longitude.ToString(CultureInfo.InvariantCulture), "app.php", null, cb);
        }
        public async void HentFartsgrense(DownloadStringCompletedEventHandler cb, double latitude, double longitude)
        {
            HentServerData(Globals.HTTPLoginVariabler() + "&p=hent_fartsgrense&&lat=" + latitude.ToString(CultureInfo.InvariantCulture) + "&lon=" + longitude.ToString(CultureInfo.InvariantCulture), "app.php", null, cb);
        }



        /// <summary>
        /// The checkpoint id comes from Globals.KontrollID, which must be set before calling.
        /// </summary>
        public async void HentKontrollInfo(DownloadStringCompletedEventHandler cb)
        {
            HentServerData(Globals.HTTPLoginVariabler() + "&kontroll_id=" + Globals.KontrollID.ToString() + "&p=hki", "vs.php", i18n.Tekst("RETRIEVING_CHECKPOINT_INFO"), cb);
        }

        /// <summary>
        /// new_token is sent as given with no handler. The full query, login variables included,
        /// goes to the debug console.
        /// </summary>
        public async void RegistrerNyDeviceID(String new_token)
        {

            string login_variables = Globals.HTTPLoginVariabler() + "&token=" + new_token + "&p=uptoken";

            PKDebugger.ConsoleOutput("Trying to register FCM token with server: " + login_variables);
            HentServerData(login_variables, "vs.php", null, null);
        }

        /// <summary>
        /// Called by Fartsboter.lastnedFartsboter; shows no indicator.
        /// </summary>
        public async void HentBotesatserData(DownloadStringCompletedEventHandler cb)
        {
            HentServerData(Globals.HTTPLoginVariabler() + "&p=hent_botesatser", "app.php", null, cb);
        }

        /// <summary>
        /// Carries no login variables. pwd and navn go through Verdi, while tel and
        /// Globals.Language are sent as given.
        /// </summary>
        public void Registrer(string tel, string pwd, int country_code, string navn,DownloadStringCompletedEventHandler cb)
        {
            HentServerData("telefon=" + tel + "&passord=" + Verdi(pwd) + "&cc=" + country_code.ToString() + "&p=r&navn="+Verdi(navn)+"&lang="+Globals.Language, "vs.php", i18n.Tekst("REGISTERING"), cb);
        }

        public async void AktiverBrukerkonto(string bruker_id, string aktiverings_kode, DownloadStringCompletedEventHandler cb)
        {
            HentServerData(Globals.HTTPLoginVariabler() +"&p=aktivering&akt_kode="+aktiverings_kode+"&uid="+bruker_id, "vs.php",i18n.Tekst("ACTIVATING_USER_ACC"), cb);
        }

        public async void AuthAccount(string bruker_id, string aktiverings_kode, DownloadStringCompletedEventHandler cb)
        {
            HentServerData(Globals.HTTPLoginVariabler() + "&p=ap&auth_kode=" + aktiverings_kode + "&uid=" + bruker_id, "vs.php", i18n.Tekst("AUTHING_USER_CC"), cb);
        }

        /// <summary>
        /// polygoner is sent as given, so any '|' or '#' in it becomes '-'; navn goes through
        /// Verdi.
        /// </summary>
        public async void LagrePolygon(string polygoner, string navn, DownloadStringCompletedEventHandler cb)
        {
           HentServerData(Globals.HTTPLoginVariabler()+ "&p=lp&polygon="+polygoner+"&navn="+Verdi(navn), "vs.php",i18n.Tekst("SAVING_MAP"), cb);
            
        }
        /// <summary>
        /// Same as LagrePolygon for an existing map kid, with p=op and no name.
        /// </summary>
        public async void OppdaterPolygon(string polygoner, int kid, DownloadStringCompletedEventHandler cb)
        {
            HentServerData(Globals.HTTPLoginVariabler() + "&p=op&polygon=" + polygoner + "&kid=" + kid.ToString(), "vs.php", i18n.Tekst("SAVING_MAP"), cb);

        }

        /// <summary>
        /// kupong goes through Verdi, and Globals.brukerid is also sent as uid.
        /// </summary>
        public async void LosInnKupong(string kupong, DownloadStringCompletedEventHandler cb)
        {
            HentServerData(Globals.HTTPLoginVariabler() + "&p=losinnkupong&kode="+Verdi(kupong)+"&uid="+Globals.brukerid.ToString(), "vs.php", i18n.Tekst("REDEEMING_CODE"), cb);
        }

        /// <summary>
        /// Pairs with AvmeldKommune: the same kid key, with p=p versus p=a.
        /// </summary>
        public async void PaameldKommune(int kommune_id, DownloadStringCompletedEventHandler cb)
        {
            HentServerData(Globals.HTTPLoginVariabler() + "&p=p&kid=" + kommune_id.ToString(), "vs.php", null, cb);
        }

        public async void AvmeldKommune(int kommune_id, DownloadStringCompletedEventHandler cb)
        {
            HentServerData(Globals.HTTPLoginVariabler() + "&p=a&kid=" + kommune_id.ToString(), "vs.php", null, cb);
        }

        /// <summary>
        /// Sends only p=check, with no login variables.
        /// </summary>
        public async void CheckInetOther(DownloadStringCompletedEventHandler cb)
        {
            HentServerData("p=check", "vs.php", i18n.Tekst("CHECKING_CONNECTION"), cb);
        }

        /// <summary>
        /// The body has no await, so it blocks the caller with a GET to Globals.appUrl limited by
        /// Globals.Timeout. Any response that does not throw gives true. HttpWebRequest raises
        /// WebException for timeouts and error status codes, which hides the indicator and gives
        /// false. Other exceptions, such as UriFormatException for a malformed appUrl, propagate.
        /// </summary>
        public async Task<Boolean> SjekkServerHealth()
        {
            string test_address = Globals.appUrl;

        Console.WriteLine("(!!!) PROVER OG KOBLE TIL "+test_address);

            try
            {
                HttpWebRequest request = (HttpWebRequest) WebRequest.Create(test_address);
                request.Timeout = Globals.Timeout;
                WebResponse response = request.GetResponse();
                response.Close();
                return true;
            }
            catch (WebException)
            {
                LasteIndikator.SkjulIndikator();
                return false;
            }
        }

        /// <summary>
        /// Fetches a JSON object with a 30-second timeout and copies its top-level app_server,
        /// img_server and upl_server values into Globals. Other keys are ignored, and a missing key
        /// leaves the current URL. Network failure, timeout or invalid JSON throws to the caller
        /// instead of returning false.
        /// </summary>
        public async Task<bool> LastNedServerLista(string address)
        {
            HttpClient httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromSeconds(30);
            string content = await httpClient.GetStringAsync(address);

            var data = Newtonsoft.Json.Linq.JObject.Parse(content);
            foreach (var prop in data)
            {
                if (prop.Key == "app_server")
                    Globals.appUrl = prop.Value.ToString();
                if (prop.Key == "img_server")
                    Globals.imageUrl = prop.Value.ToString();
                if (prop.Key == "upl_server")
                    Globals.uploadUrl = prop.Value.ToString();
            }
            return true;
        }

        public async void VarsleKommentarer(int kontroll_id, DownloadStringCompletedEventHandler cb)
        {
            HentServerData(Globals.HTTPLoginVariabler() +"&p=kvarsl&kid=" + kontroll_id.ToString(), "vs.php", i18n.Tekst("PLEASE_WAIT"), cb);
        }

        /// <summary>
        /// Pairs with AvmeldKontrollType: the same tki key, with p=paameld_tki versus p=avmeld_tki.
        /// </summary>
        public async void PaameldKontrollType(int kontroll_t_id, DownloadStringCompletedEventHandler cb)
        {
            HentServerData(Globals.HTTPLoginVariabler() + "&p=paameld_tki&tki=" + kontroll_t_id.ToString(), "vs.php", null, cb);
        }

        public async void AvmeldKontrollType(int kontroll_t_id, DownloadStringCompletedEventHandler cb)
        {
            HentServerData(Globals.HTTPLoginVariabler() + "&p=avmeld_tki&tki=" + kontroll_t_id.ToString(), "vs.php", null, cb);
        }

        /// <summary>
        /// Stores tel and passord in Globals and clears LoggetInnLagret before the request, so they
        /// are set even if the request fails. The credentials go directly rather than through
        /// HTTPLoginVariabler, along with Globals.FCM_TOKEN, Language and DeviceIdentifier; only
        /// passord goes through Verdi.
        /// </summary>
        public async void Login(string tel, string passord, DownloadStringCompletedEventHandler cb,int retningsnr)
        {
            Globals.tel = tel;
            Globals.pwd = passord;
            Globals.LoggetInnLagret = false;
                await HentServerData("telefon=" + tel + "&passord=" + Verdi(passord) + "&p=l&token=" + Globals.FCM_TOKEN + "&retning=" + retningsnr.ToString() +"&lang="+Globals.Language+"&deviceident="+Globals.DeviceIdentifier, "vs.php", null, cb);
            
        }
    }
}
