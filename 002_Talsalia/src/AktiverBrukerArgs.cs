/*
 * Carries the user id that Login passes when the server reports an account that is not yet
 * activated.
 */
using Acr.UserDialogs;
using System;

namespace Talsalia
{
    public class AktiverBrukerArgs : EventArgs
    {
        public AktiverBrukerArgs(string txt)
        {
            Uid = txt;
        }

        public string Uid { get; set; }
    }
}
