using System;
using System.Globalization;
using System.Net;
using Xamarin.Forms;

namespace Talsalia.UI
{
    /// <summary>
    /// Fetches the checkpoint list (p=hk) into KontrollerData, as HentKontrollInfoClass does for
    /// one checkpoint. With no checkpoints in the user's areas the list gets one row with
    /// KontrollID 1, which opens the area picker; when the list cannot be had, one row with
    /// KontrollID 0.
    /// </summary>
    public class HentKontrollerData
    {
        // Pin images by category id, as on the checkpoint page.
        static readonly string[] typeBilder = { "ukjent.png", "fartskontroll.png", "beltemobil.png", "teknisk.png", "trafikkmelding.png", "observasjon.png",
            "tollgrense.png", "vektkontroll.png", "ukjent.png", "ukjent.png", "sivilpoliti.png", "mopedkontroll.png", "politibat.png" };

        public void HentKontroller(bool oppdatering, bool sorter, bool stille, bool visLasting)
        {
            new ServerKommunikasjon().HentKontroller(kontrollerHentet, visLasting);
        }

        /// <summary>
        /// Each record: kid|typeKey|created|kommune|fylke|message|lat|lon|comments|lastSeenText|lastSeenUnix|typeId|km.
        /// </summary>
        void kontrollerHentet(object sender, DownloadStringCompletedEventArgs e)
        {
            LasteIndikator.SkjulIndikator();
            KontrollerData.ClearAllU();
            try
            {
                string svar = Krypto.AES_decrypt(e.Result);
                if (svar == "INGEN")
                {
                    KontrollerData.AddItem("bell.png", i18n.Tekst("SELECT_NOTIFICATION_AREAS"), "", i18n.Tekst("CHOOSE_COUNTRY_OR_AREA"), 1, "", "", "",
                        Globals.TekstFarge, Globals.TekstFarge, 0, "", Globals.TekstFarge, 0);
                }
                else
                {
                    foreach (string kontroll in svar.Split('#'))
                    {
                        string[] f = kontroll.Split('|');
                        double km = Convert.ToDouble(f[12], CultureInfo.InvariantCulture);
                        int typeId = Convert.ToInt32(f[11]);
                        int sistSettUnix = Convert.ToInt32(f[10]);
                        double minutter = (DateTimeOffset.UtcNow.ToUnixTimeSeconds() - sistSettUnix) / 60.0;
                        // Distance colours as on the checkpoint page; last seen green for under
                        // half an hour, orange under an hour and a half, then red.
                        Color avstandFarge = km < 11 ? Color.Red : km < 31 ? Color.Orange : Color.Green;
                        Color sistSettFarge = minutter < 30 ? Color.Green : minutter < 90 ? Color.Orange : Color.Red;
                        KontrollerData.AddItem(typeBilder[typeId >= 0 && typeId < typeBilder.Length ? typeId : 0], i18n.Tekst(f[1]) + " - " + f[3], f[12], f[5],
                            Convert.ToInt32(f[0]), f[7], f[6], f[2], Globals.TekstFarge, avstandFarge, Convert.ToInt32(f[8]), f[9], sistSettFarge, sistSettUnix);
                    }
                }
            }
            catch (Exception)
            {
                KontrollerData.AddItem("no_con.png", i18n.Tekst("CANNOT_CONNECT_TO_SERVER"), "", "", 0, "", "", "", Globals.TekstFarge, Globals.TekstFarge, 0, "", Globals.TekstFarge, 0);
            }
            if (KontrollerUI.KontrollListaUI != null)
                KontrollerUI.KontrollListaUI.IsRefreshing = false;
        }
    }
}
