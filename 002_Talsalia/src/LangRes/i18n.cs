global using Talsalia.LangRes;
using System.Collections.Generic;
using System.IO;

namespace Talsalia.LangRes
{
    /// <summary>
    /// Texts in the language Globals.Language names, from the language file of that name shipped
    /// in the app (KEY=text, one per line, \n for a line break). An unknown key gives the key.
    /// </summary>
    public static class i18n
    {
        static readonly Dictionary<string, Dictionary<string, string>> spraak = new Dictionary<string, Dictionary<string, string>>();

        public static string Tekst(string key)
        {
            string fil = Globals.Language.EndsWith(".txt") ? Globals.Language : "norsk.txt";
            Dictionary<string, string> tekster;
            lock (spraak)
            {
                if (!spraak.TryGetValue(fil, out tekster))
                    spraak[fil] = tekster = Les(fil);
            }
            return key != null && tekster.TryGetValue(key, out string tekst) ? tekst : key;
        }

        static Dictionary<string, string> Les(string fil)
        {
            var tekster = new Dictionary<string, string>();
            using (Stream s = typeof(i18n).Assembly.GetManifestResourceStream(fil))
            using (StreamReader les = new StreamReader(s))
            {
                string linje;
                while ((linje = les.ReadLine()) != null)
                {
                    int er = linje.IndexOf('=');
                    if (er > 0)
                        tekster[linje.Substring(0, er)] = linje.Substring(er + 1).Replace("\\n", "\n");
                }
            }
            return tekster;
        }
    }
}
