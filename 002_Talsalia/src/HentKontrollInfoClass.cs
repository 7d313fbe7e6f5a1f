/*
 * Fetches one control's details from the server and fills a VisKontrollUI page with them.
 * HentKontrollInfo can first refresh the GPS position behind a loading indicator, then starts the
 * server request with responseKontrollInfo as its completion handler. That handler decrypts the
 * reply, splits it on '|' into at least 18 positional fields, and writes distance, colours,
 * images, labels and map position onto the page held in nKontrollUI. Any exception while reading
 * or applying the reply is shown on the page and also sent to the server as an error report.
 */
using System;
using System.Globalization;
using System.Net;

namespace Talsalia 
{
    public class HentKontrollInfoClass
    {
        /// <summary>
        /// Page that receives every update; it is set once in the constructor and then written from
        /// the response handler.
        /// </summary>
        private Talsalia.UI.VisKontrollUI nKontrollUI;
        public HentKontrollInfoClass(Talsalia.UI.VisKontrollUI mottakerUI)
        {
            nKontrollUI = mottakerUI;
        }

        /// <summary>
        /// The method is async void, so callers cannot wait for it, and the page is filled only
        /// later in responseKontrollInfo. Passing false skips the position refresh and sends the
        /// request at once.
        /// </summary>
        public async void HentKontrollInfo(bool oppdater_gps = true)
        {
            if(oppdater_gps){
                // The indicator covers only the GPS wait and is hidden again before the request
                // starts.
                LasteIndikator.VisIndikator(i18n.Tekst("RETRIEVING_POSITION"));        
                await GPS_Systemet.oppdaterKordinater(false);
                LasteIndikator.SkjulIndikator();
            }

            ServerKommunikasjon servercomm = new ServerKommunikasjon();
            // The reply arrives asynchronously and is handled in responseKontrollInfo.
            servercomm.HentKontrollInfo(new System.Net.DownloadStringCompletedEventHandler(responseKontrollInfo));
        }

        private void responseKontrollInfo(object sender, System.Net.DownloadStringCompletedEventArgs e) 
         {
             // The indicator is hidden before parsing, so it is cleared even when the parsing
             // below throws.
             LasteIndikator.SkjulIndikator();
             try
             {
                 // Reading e.Result throws when the download failed or was cancelled, which sends
                 // a failed request into the catch block.
                 string svar = Krypto.AES_decrypt(e.Result);

                 // Fields are read by position: 0 is the id, 1 to 8 are text values and
                 // coordinates, 9 is the image file name, and 10 to 17 are images, numbers and
                 // flags. A reply with fewer than 18 fields throws and ends in the catch block.
                 string[] infoz = svar.Split('|');

                 //-------- Håndterer mottak av kontroll informasjon:
                 string kontroll_kommunenavn = infoz[1].ToString(); //1
                 string kontroll_fylkenavn = infoz[2].ToString(); //2
                 // Field 3 is a translation key, not display text.
                 string kontroll_type = i18n.Tekst(infoz[3].ToString()); //3
                 string kontroll_dato = infoz[4].ToString(); //4
                 string kontroll_melding = infoz[5].ToString(); //5
                 string kontroll_breddegrad = infoz[6].ToString(); //6
                 string kontroll_lengdegrad = infoz[7].ToString(); //7
                 string kontroll_platebilde = infoz[8].ToString(); //8
                 // Field 9 is appended under "/kontroller/" on Globals.imageUrl. The same raw
                 // value is kept in kontrollImageName for the length check below.
                 Uri platebilde = new Uri(Globals.imageUrl + "/kontroller/" + infoz[9].ToString());
                 string kommune_bilde = infoz[10].ToString(); //10
                 string fylke_bilde = infoz[11].ToString(); //11
                 // Convert.ToInt16 throws on non-numeric text or on values outside the 16-bit
                 // range, and that also ends in the catch block.
                 int fartsgrense = Convert.ToInt16(infoz[12]); //12
                 string kontrollImageName = infoz[9]; //9
                 int kontroll_id = Convert.ToInt32(infoz[0]); //0
                 int har_kontroll_bilde = Convert.ToInt16(infoz[13].ToString());
                 string sistSett = i18n.Tekst("LAST_SPOTTED") + ": " + infoz[14].ToString();
                 int status = Convert.ToInt16(infoz[15].ToString());
                 int bekreftet = Convert.ToInt16(infoz[16].ToString());
                 int time = Convert.ToInt16(infoz[17].ToString());

                 //oppdaterer avstand
                 nKontrollUI._kart_leng = Convert.ToDouble(kontroll_lengdegrad, CultureInfo.InvariantCulture);
                 nKontrollUI._kart_bred = Convert.ToDouble(kontroll_breddegrad, CultureInfo.InvariantCulture);
                 int ydistance = GPS_Systemet.AvstandFraKontroll(nKontrollUI._kart_bred, nKontrollUI._kart_leng, 'K');

                 // Endrer avstandfarge
                 if (ydistance < 11)
                 {
                     nKontrollUI.distanceFromYou.TextColor = Xamarin.Forms.Color.Red;
                 }
                 else if (ydistance >= 11 && ydistance < 31)
                 {
                     nKontrollUI.distanceFromYou.TextColor = Xamarin.Forms.Color.Orange;
                 }
                 else
                 {
                     nKontrollUI.distanceFromYou.TextColor = Xamarin.Forms.Color.Green;
                 }
                 nKontrollUI.distanceFromYou.Text = "Avstand: " + ydistance.ToString() + " km";

                 //Håndterer forstørrelse knapp
                 if (kontrollImageName.ToString().Length > 5)
                 {
                     nKontrollUI.ToolbarItems.Add(new Xamarin.Forms.ToolbarItem
                     {
                         Icon = Talsalia.Globals.SettBilde("image_present.png"),
                         Command = new Xamarin.Forms.Command(async () =>
                         {
                             // Opens the control image from platebilde full screen, with uploading
                             // turned off.
                             await nKontrollUI.Navigation.PushAsync(new Talsalia.UI.VisFullscreenUI(url: platebilde, regnr: "Bilde fra kontroll", upload: false));
                         })
                     });
                 }

                 // A zero in field 13 hides the confirm button and the last-seen label. Any other
                 // value colours and fills that label.
                 if(har_kontroll_bilde == 0){
                    nKontrollUI.bekreftKontrollKnapp.IsVisible = false;
                    nKontrollUI.sistBekreftetLabel.IsVisible = false;
                 }
                 else {
                    // A nonzero status is always red. With status 0, bekreftet 0 gives green (lime
                    // in night mode), 1 gives a fixed hex colour and 2 gives red. Any other
                    // bekreftet value leaves the colour as it was.
                    if(status == 0)
                    {
                        if (bekreftet == 0)
                        {
                            if (Globals.NattModus)
                            {
                                nKontrollUI.sistBekreftetLabel.TextColor = Xamarin.Forms.Color.Lime;
                            }
                            else {
                                nKontrollUI.sistBekreftetLabel.TextColor = Xamarin.Forms.Color.Green;
                            }
                        }
                        else if (bekreftet == 1)
                        {
                            nKontrollUI.sistBekreftetLabel.TextColor = Xamarin.Forms.Color.FromHex("#FFA500");
                        }
                        else if (bekreftet == 2)
                        {
                            nKontrollUI.sistBekreftetLabel.TextColor = Xamarin.Forms.Color.Red;
                        }
                    }
                    else {
                        nKontrollUI.sistBekreftetLabel.TextColor = Xamarin.Forms.Color.Red;
                    }

                    nKontrollUI.sistBekreftetLabel.Text = sistSett;
                 }


                 PKDebugger.ConsoleOutput("(***) Kommune bilde er: " + kommune_bilde);
                 nKontrollUI.kommuneImage.Source = kommune_bilde;
                 nKontrollUI.kommuneFylkeLabel.Text = kontroll_fylkenavn;

                 // Maps the speed limit to a sign image. Both 0 and any value not listed, such as
                 // 120, fall back to first.png.
                 if (fartsgrense == 0)
                 {
                     nKontrollUI.fartsGrense.Source = "first.png";
                 }
                 else if (fartsgrense == 30)
                 {
                     nKontrollUI.fartsGrense.Source = "tretti.png";
                 }
                 else if (fartsgrense == 40)
                 {
                     nKontrollUI.fartsGrense.Source = "forti.png";
                 }
                 else if (fartsgrense == 50)
                 {
                     nKontrollUI.fartsGrense.Source = "femti.png";
                 }
                 else if (fartsgrense == 60)
                 {
                     nKontrollUI.fartsGrense.Source = "seksti.png";
                 }
                 else if (fartsgrense == 70)
                 {
                     nKontrollUI.fartsGrense.Source = "sytti.png";
                 }
                 else if (fartsgrense == 80)
                 {
                     nKontrollUI.fartsGrense.Source = "atti.png";
                 }
                 else if (fartsgrense == 90)
                 {
                     nKontrollUI.fartsGrense.Source = "nitti.png";
                 }
                 else if (fartsgrense == 100)
                 {
                     nKontrollUI.fartsGrense.Source = "hundre.png";
                 }
                 else if (fartsgrense == 110)
                 {
                     nKontrollUI.fartsGrense.Source = "hundreogti.png";
                 }
                 else
                 {
                     nKontrollUI.fartsGrense.Source = "first.png";
                 }

                 nKontrollUI.datoType.Text = kontroll_dato + " - " + kontroll_type;
                 nKontrollUI.kontrollMelding.Text = kontroll_melding;
                 // The coordinates are parsed again here. Field 17 (time) and the control id are
                 // passed on to the page's map.
                 nKontrollUI.oppdaterUIKart(Convert.ToDouble(kontroll_breddegrad, CultureInfo.InvariantCulture), Convert.ToDouble(kontroll_lengdegrad, CultureInfo.InvariantCulture), time, kontroll_id);

                 
             }
             catch (Exception es)
             {
                 // The exception message is shown on the page and reported to the server under a
                 // fixed source tag.
                 nKontrollUI.serverError(es.Message);
                 ServerKommunikasjon serverComm = new ServerKommunikasjon();
                 serverComm.SendErrorHjem("(EEE) VisKontrollInfo.cs / responseKontrollerInfo: " + es.Message);
             }
             
         }

    }

}
