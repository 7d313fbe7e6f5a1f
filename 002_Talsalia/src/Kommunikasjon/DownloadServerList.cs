/*
 * Holds server-communication helpers: DownloadServerList and JSONTool return fixed values (true
 * and 0). ServerCom builds a request URL from Globals, then posts JSON to a PHP page on the API
 * host.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Talsalia.Systemer;
using System.Net.Http;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace Talsalia.Kommunikasjon
{
    public static class DownloadServerList
    {
        public static async Task<bool> Download()
        {
            return true;
        }
    }

    public static class JSONTool
    {
        public static int BuildJSONList(List<String> input)
        {
            return 0;
        }
    }

    public class ServerCom
    {
        Uri httpUrl = new Uri(Globals.appUrl);

        public ServerCom()
        {

        }

        /// <summary>
        /// Returns 0 for any phone number, password and code.
        /// </summary>
        public int Login(string tel, string passord, int retnkode)
        {
            return 0;
        }

        /// <summary>
        /// Posts json_data as UTF-8 application/json to the named page's .php script, with the user
        /// id and the AES-encrypted password in the query string. The response is awaited, but 0 is
        /// returned in every case.
        /// </summary>
        private async Task<int> sendJSONTilServer(string json_data, string page)
        {
            HttpClient client = new HttpClient();
            Uri url = new Uri("https://dev.appserver.example/api/" + page + ".php?uid=" + Globals.brukerid + "&secret=" + Krypto.AES_encrypt(Globals.Passord));

            HttpContent content = new StringContent(json_data, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(url, content);

            return 0;
        }
    }



}
