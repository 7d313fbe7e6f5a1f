/*
 * Carries the user id that Login passes when a successful login still needs this device verified.
 */
using Acr.UserDialogs;
using System;

namespace Talsalia
{
    public class AuthenseringBrukerArgs : EventArgs
    {
        public AuthenseringBrukerArgs(string txt)
        {
            Uid = txt;
        }

        public string Uid { get; set; }
    }
}
