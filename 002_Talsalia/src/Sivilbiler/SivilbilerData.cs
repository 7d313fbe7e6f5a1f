using System;
using System.Net;
using Acr.UserDialogs;
using Talsalia.UI;

namespace Talsalia.Sivilbiler
{
    /// <summary>
    /// Fetches the unmarked police cars of one region into SivilbilerVisFylkeData. Each car is a
    /// record like the one the plate search gets, and goes into the list the same way.
    /// </summary>
    public class SivilbilerData
    {
        public void HentSivilbilerIFylke(int fylkeId)
        {
            new ServerKommunikasjon()._HentSivilbilerIFylke(sivilbilerHentet, fylkeId);
        }

        void sivilbilerHentet(object sender, DownloadStringCompletedEventArgs e)
        {
            SivilbilerVisFylkeData.ClearAllU();
            LasteIndikator.SkjulIndikator();
            try
            {
                string svar = Krypto.AES_decrypt(e.Result);
                if (svar == "INGEN")
                    return;
                foreach (string bil in svar.Split('#'))
                {
                    string[] split = bil.Split('|');
                    SivilbilerVisFylkeData.AddItem(Globals.imageUrl + "/sivilbiler/" + split[4], split[1], split[0], split[0], split[5], split[2], split[7],
                        Globals.imageUrl + "/sivilbiler/" + split[8]);
                }
            }
            catch (Exception)
            {
                UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_CONNECT_TO_SERVER"));
            }
        }
    }
}
