using System;

namespace Talsalia.Systemer.PremiumSystem
{
    public static class Premium
    {
        /// <summary>
        /// Field 1 of the login reply: when premium runs out, in unix seconds (0 for none).
        /// </summary>
        public static void initPremium(string gyldigTil)
        {
            long.TryParse(gyldigTil, out long utloper);
            Globals.premium = DateTimeOffset.FromUnixTimeSeconds(utloper) > DateTimeOffset.UtcNow;
        }
    }
}
