using System;
using System.Net;
using Acr.UserDialogs;

namespace Talsalia.Systemer.RegBruker
{
    /// <summary>
    /// Sends the sign-up form; a new account keeps the number, password and calling code for the
    /// login that follows its activation, and the activation page opens.
    /// </summary>
    public class Registrer
    {
        int landskode;
        string telefon, passord;
        RegisterUI side;

        public void RegistrerBruker(string telefon, string passord, int landskode, string navn, RegisterUI side)
        {
            this.telefon = telefon;
            this.passord = passord;
            this.landskode = landskode;
            this.side = side;
            new ServerKommunikasjon().Registrer(telefon, passord, landskode, navn, registrert);
        }

        /// <summary>
        /// REG_OK|uid, or ALREADY_REGISTERED|key or REG_ERROR|key with a text key.
        /// </summary>
        async void registrert(object sender, DownloadStringCompletedEventArgs e)
        {
            LasteIndikator.SkjulIndikator();
            try
            {
                string[] svar = Krypto.AES_decrypt(e.Result).Split('|');
                if (svar[0] == "REG_OK")
                {
                    Globals.TelNummer = telefon;
                    Globals.Passord = passord;
                    Globals.RetningsKode = landskode.ToString();
                    await side.Navigation.PushAsync(new AktiveringsMeldingUI(svar[1], landskode.ToString()));
                }
                else
                {
                    UserDialogs.Instance.Alert(i18n.Tekst(svar[1]));
                }
            }
            catch (Exception)
            {
                UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_CONNECT_TO_SERVER"));
            }
        }
    }
}
