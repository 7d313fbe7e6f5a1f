/*
 * Subscribes and unsubscribes the user from checkpoint categories and loads the category list,
 * using ServerKommunikasjon with one completion handler per request. Replies are decrypted with
 * Krypto.AES_decrypt and split on '|'. The subscribe and unsubscribe handlers update whichever
 * item is in Globals.gTypeKontrollTappet when the reply arrives. That item must therefore be set
 * before the request is sent and stay unchanged until the reply comes back.
 */
using Acr.UserDialogs;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;
using System.Net;

namespace Talsalia
{
    public static class KontrollKategorier_Behandler
    {
        /// <summary>
        /// Shared instance used for the list request; the subscribe and unsubscribe requests each
        /// create their own.
        /// </summary>
        static ServerKommunikasjon servercomm = new ServerKommunikasjon();

        public static void AvmeldKontrollType(int kommune_id)
        {
            ServerKommunikasjon sk = new ServerKommunikasjon();
            sk.AvmeldKontrollType(kommune_id, ferdigAvmeldt);
        }

        /// <summary>
        /// The reply format is status|id. A reply without an integer second field throws before the
        /// status is checked and ends in the catch. On OK, the tapped item is marked as
        /// unsubscribed and given the checkoff image. NOT_PREMIUM shows that removal requires
        /// premium.
        /// </summary>
        static void ferdigAvmeldt(object sender, DownloadStringCompletedEventArgs e)
        {
            LasteIndikator.SkjulIndikator();
            try
            {
                string interpret = Krypto.AES_decrypt(e.Result);
                string errorc = interpret.Split('|')[0];
                int arg_intID = Convert.ToInt32(interpret.Split('|')[1]);
                if (errorc.Split('|')[0] == "OK")
                {
                    Globals.gTypeKontrollTappet.Paameldt = false;
                    Globals.gTypeKontrollTappet.Bilde = Globals.SettBilde(Globals.RessursSti() + "checkoff.png");
                }
                else if (errorc.Split('|')[0] == "NOT_PREMIUM")
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_REMOVE_CHECKPOINT_CATEGORIES_REQ_PREM"));
                }
                else
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert(i18n.Tekst("UNKNOWN_ERROR"));
                }
                LasteIndikator.SkjulIndikator();
            }
            catch (Exception exc)
            {
                LasteIndikator.SkjulIndikator();
                Acr.UserDialogs.UserDialogs.Instance.Alert(i18n.Tekst("UNKNOWN_ERROR") + ": " + exc.Message);
            }
        }

        public static void PaameldKontrollType(int kommune_id)
        {
            ServerKommunikasjon sk = new ServerKommunikasjon();
            sk.PaameldKontrollType(kommune_id, ferdigPaameldt);
        }

        /// <summary>
        /// Uses the same reply format as ferdigAvmeldt. On OK, the tapped item is marked as
        /// subscribed and given the checkon image. Here a parse failure is reported as a connection
        /// error.
        /// </summary>
        static void ferdigPaameldt(object sender, DownloadStringCompletedEventArgs e)
        {
            LasteIndikator.SkjulIndikator();
            try
            {
                string interpret = Krypto.AES_decrypt(e.Result);
                string errorc = interpret.Split('|')[0];
                int arg_intID = Convert.ToInt32(interpret.Split('|')[1]);
                if (errorc == "OK")
                {
                    Globals.gTypeKontrollTappet.Paameldt = true;
                    Globals.gTypeKontrollTappet.Bilde = Globals.SettBilde(Globals.RessursSti() + "checkon.png");
                }
                else
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert(i18n.Tekst("UNKNOWN_ERROR"));
                }
            }
            catch (Exception)
            {
                LasteIndikator.SkjulIndikator();
                Acr.UserDialogs.UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_CONNECT_TO_SERVER"));
            }
        }

        public static void HentTypeKontroller()
        {
            servercomm.HentKontrollTypeListe(typeKontrollerHentet);
        }

        /// <summary>
        /// The reply is a '#'-separated list of categories, each with four '|' fields, the third
        /// one an integer. The list is cleared first, so a parse failure partway through leaves
        /// only the categories added before it. The indicator is hidden only at the end or in the
        /// catch.
        /// </summary>
        static void typeKontrollerHentet(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                string interpret = Krypto.AES_decrypt(e.Result);
                TypeKontrollerData.ClearAllU();
                string[] types = interpret.Split('#');
                foreach (string ksting in types)
                {
                    string[] subinterp = ksting.Split('|');
                    TypeKontrollerData.AddItem(subinterp[0], subinterp[1], Convert.ToInt32(subinterp[2]), subinterp[3]);
                }
                LasteIndikator.SkjulIndikator();
            }
            catch (Exception)
            {
                LasteIndikator.SkjulIndikator();
                Acr.UserDialogs.UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_CONNECT_TO_SERVER"));
            }
        }
    }
}
