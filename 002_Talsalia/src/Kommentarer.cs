/*
 * Sends comment, nickname and notification requests through ServerKommunikasjon and handles the
 * replies. Each public method passes one of the private handlers as the completion callback. That
 * handler hides the loading indicator, decrypts the reply with Krypto.AES_decrypt, splits it on
 * '|' into a status and a value, and shows a localized alert. Nickname results are also raised
 * through OnNickSetResponse, and a successfully posted comment triggers a reload of that
 * checkpoint's list into UI.KommentarerData.
 */
using Acr.UserDialogs;
using System;
using System.Net;
using Xamarin.Forms;

namespace Talsalia
{
    public class Kommentarer
    {
        public class UserNicknameSetArgs : EventArgs
        {
            public UserNicknameSetArgs(string txt)
            {
                Message = txt;
            }

            public string Message { get; set; }
        }

        /// <summary>
        /// Raised once per nickname reply with one of these statuses: OK,
        /// NICKNAME_ALREADY_REGISTERED, INVALID_NICK, NICKNAME_REGISTER_ERROR or
        /// CANNOT_CONNECT_TO_SERVER. A NICK_TOO_SHORT reply raises nothing.
        /// </summary>
        public event EventHandler<UserNicknameSetArgs> OnNickSetResponse;

        void _onServerRes(string Message)
        {
            // Copied to a local so that a subscriber removed between the null check and the call
            // cannot cause a null reference. The sender is passed as null.
            var handler = OnNickSetResponse;
            if (handler != null)
            {
                handler(null, new UserNicknameSetArgs(Message));
            }
        }

        /// <summary>
        /// The reply format is status|nickname. On OK, the nickname from the reply, not the one
        /// that was sent, is stored in Globals.Kallenavn. A reply without '|' makes index 1 throw,
        /// and the catch reports that as a connection failure.
        /// </summary>
        async void checkNickSet(object sender, DownloadStringCompletedEventArgs e)
        {
            LasteIndikator.SkjulIndikator();
            try
            {
                string interpret = Krypto.AES_decrypt(e.Result);
                string errorc = interpret.Split('|')[0];
                string outs = interpret.Split('|')[1];
                if (errorc == "OK")
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("NICKNAME_REGISTERED"));
                    Globals.Kallenavn = outs;
                    _onServerRes("OK");
                } else if (errorc == "NICKNAME_ALREADY_REGISTERED")
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("NICKNAME_ALREADY_REGISTERED"));
                    _onServerRes("NICKNAME_ALREADY_REGISTERED");
                } else if (errorc == "NICK_TOO_SHORT")
                {
                } else if (errorc == "INVALID_NICK")
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("NICKNAME_USE_ALPHABETIC_ONLY"));
                    _onServerRes("INVALID_NICK");
                } else
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("NICKNAME_REGISTER_ERROR"));
                    _onServerRes("NICKNAME_REGISTER_ERROR");
                }
            }
            catch (Exception)
            {
                UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_CONNECT_TO_SERVER"));
                _onServerRes("CANNOT_CONNECT_TO_SERVER");
            }
        }

        /// <summary>
        /// The reply format is status|value. On OK, the value is parsed as the checkpoint id and
        /// that checkpoint's comments are reloaded without a loading indicator. For an unrecognized
        /// status, the value is shown in the alert.
        /// </summary>
        async void checkKomPost(object sender, DownloadStringCompletedEventArgs e)
        {
            LasteIndikator.SkjulIndikator();
            try
            {
                string interpret = Krypto.AES_decrypt(e.Result);
                string errorc = interpret.Split('|')[0];
                string outs = interpret.Split('|')[1];
                if (errorc == "OK")
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("COMMENT_POSTED"));
                    HentKommentarer(Convert.ToInt32(outs), false);
                } else if (errorc == "BANNED")
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("YOU_ARE_BANNED_FROM_COMMENT"));
                } else if (errorc == "CHECKPOINT_NOT_FOUND")
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("CHECKPOINT_NOT_FOUND"));
                } else if (errorc == "TOO_FAR_AWAY")
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("TOO_FAR_AWAY_COMMENT"));
                }
                else
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("UNKNOWN_ERROR") + ": " + outs);
                }
            }
            catch (Exception)
            {
                UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_CONNECT_TO_SERVER"));
            }
        }
        
        /// <summary>
        /// NO_COMMENTS adds one placeholder row, and INVALID shows the raw decrypted reply.
        /// Otherwise the whole decrypted text is split on '#' into comments of the form
        /// text|date|distance|nickname|number. A comment with fewer than five fields, or a
        /// non-numeric fifth field, throws and ends the loop; rows already added stay in the list.
        /// </summary>
        async void retKommentarerFerdig(object sender, DownloadStringCompletedEventArgs e)
        {
            LasteIndikator.SkjulIndikator();
            try
            {
                string interpret = Krypto.AES_decrypt(e.Result);
                string errorc = interpret.Split('|')[0];
                string outs = interpret.Split('|')[1];
                if (errorc == "NO_COMMENTS")
                {
                    UI.KommentarerData.AddItem(i18n.Tekst("NO_COMMENTS_YET"), "" ,"", 0,"","","",Globals.TekstFarge,Globals.TekstFarge);
                } else if (errorc == "INVALID")
                {
                    UserDialogs.Instance.Alert("Oi! Noe mega-galt skjedde: " + interpret);
                } else
                {
                    string[] comments = interpret.Split('#');

                    foreach(string kommentar in comments)
                    {
                        string[] args = kommentar.Split('|');

                        string Melding = args[0];
                        string Dato = args[1];
                        string Tid = args[2];
                        string Nickname = args[3];
                        string NickKonvert = Nickname;
                        int Alder = Convert.ToInt32(args[4]);

                        // Comments whose nickname equals the user's own Globals.Kallenavn get
                        // second-person wording in both labels.
                        if(Nickname == Globals.Kallenavn)
                        {
                            Nickname = "deg selv";
                            NickKonvert = "Du";
                        }

                        UI.KommentarerData.AddItem("Skrevet av " + Nickname + " • " + Dato, NickKonvert + " var " + Tid + " km unna kontrollen", 
                            Melding, Alder, "0", "0", "", Color.Red, Color.Green);
                    }
                }
                
                // Stops the pull-to-refresh spinner on success; the catch stops it as well.
                UI.KommentarerUI.KommentarLista.IsRefreshing = false;
            }
            catch (Exception)
            {
                UI.KommentarerUI.KommentarLista.IsRefreshing = false;
                UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_CONNECT_TO_SERVER"));
            }
        }

        /// <summary>
        /// The reply is a bare ENABLED or DISABLED with no '|' part. Anything else is shown as an
        /// unknown error and logged.
        /// </summary>
        async void doneVarsling(object sender, DownloadStringCompletedEventArgs e)
        {
            LasteIndikator.SkjulIndikator();
            try
            {
                string interpret = Krypto.AES_decrypt(e.Result);
                if (interpret == "ENABLED")
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("YOU_WILL_NOW_RECEIVE_PUSH_FOR_COMMENTS"));
                } else if (interpret == "DISABLED")
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("YOU_WILL_NOT_RECEIVE_PUSH_FOR_COMMENTS"));
                }
                else
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("UNKNOWN_ERROR"));
                    PKDebugger.ConsoleOutput("(EEE) HTTP input: " + interpret);
                }
            }
            catch (Exception s)
            {
                // Appends the inner exception's message when one exists, such as the network error
                // behind a failed request.
                UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_CONNECT_TO_SERVER") + s.InnerException?.Message);
            }
        }


        /// <summary>
        /// Each request uses a new ServerKommunikasjon, and the reply arrives later on
        /// doneVarsling.
        /// </summary>
        public void SettVarsling(int kid)
        {
            ServerKommunikasjon lab = new ServerKommunikasjon();
            lab.VarsleKommentarer(kid, doneVarsling);
        }

        public void SetNick(string kallis)
        {
            ServerKommunikasjon lab = new ServerKommunikasjon();
            lab.SettKallenavn(kallis, checkNickSet);
        }

        public void PostKommentar(string melding, int kid)
        {
            ServerKommunikasjon lab = new ServerKommunikasjon();
            lab.PostKommentar(melding, kid, checkKomPost);
        }

        /// <summary>
        /// The list is emptied before the request, so rows from the previous checkpoint are gone
        /// even if the request fails. checkKomPost passes false here to reload without the loading
        /// indicator.
        /// </summary>
        public void HentKommentarer(int kid, bool? vis_loading = true)
        {
            UI.KommentarerData.ClearAllU();

            ServerKommunikasjon lab = new ServerKommunikasjon();
            lab.HentKommentarer(kid, retKommentarerFerdig, vis_loading);
        }
    }
}
