/*
 * Fetches the user's settings from the server and applies them to shared state and to the settings
 * view passed in. HentServerInstillinger stores that view in a static field before the request,
 * and the completion callback decrypts the reply, splits it on '|' and fills the switches and
 * points label; LagreServerInstillinger starts a save with no completion handler.
 */
using System;
using System.Net;
using Talsalia.UI;
using Xamarin.Forms;

namespace Talsalia.Systemer.Instillinger
{
    public static class Instillinger
    {
        private static VerktoyUI tmpVerktoy;

        public static void HentServerInstillinger(VerktoyUI verk)
        {
            tmpVerktoy = verk;
            ServerKommunikasjon script = new ServerKommunikasjon();
            script.HentSettings(new DownloadStringCompletedEventHandler(instillingerMottatt));
        }

        public static void LagreServerInstillinger()
        {
            ServerKommunikasjon script = new ServerKommunikasjon();
            script.LagreSettings(null);
        }

        private static void instillingerMottatt(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                var message = Krypto.AES_decrypt(e.Result);
                PKDebugger.ConsoleOutput("(***) Instillinger mottatt: " + message);
                // Field order is push, SMS, radius, points: "True|False|5|120" turns push on and
                // SMS off, with radius 5 and 120 points. A short or malformed reply throws, and
                // the error is only logged.
                Globals.sms_varsling = Convert.ToBoolean(message.Split('|')[1]);
                Globals.push_varsling = Convert.ToBoolean(message.Split('|')[0]);
                Globals.gps_radius = Convert.ToInt16(message.Split('|')[2]);
                Globals.DinePoeng = Convert.ToInt32(message.Split('|')[3]);

                tmpVerktoy.smsOnOff.On = Globals.sms_varsling;
                tmpVerktoy.pushOnOff.On = Globals.push_varsling;
                tmpVerktoy.mine_peng_cell.Text = i18n.Tekst("YOUR_POINTS") + ": " + Globals.DinePoeng.ToString();
            }
            catch (Exception ex)
            {
                PKDebugger.ConsoleOutput("(EEE) " + ex.Message);
            }

        }

    }
}
