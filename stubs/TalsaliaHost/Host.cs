// The phone's stand-in as a whole: the platform, the screen and the device, driven by the
// commands a user types (Program.cs) or a test gives.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using StandIns;
using Talsalia;
using Talsalia.UI;

namespace TalsaliaHost
{
    public class Host
    {
        public Platform Platform { get; }
        /// <summary>The screen as last shown; the numbers of a command refer to it.</summary>
        public Screen Screen { get; private set; }

        /// <summary>Sets the phone up and starts the app, its server list at srvList.</summary>
        public Host(string srvList, Action<string> output = null)
        {
            Platform = new Platform();
            Platform.Output += output;
            if (srvList != null)
                Platform.Run(() => Globals.SRVLIST = srvList);
            Platform.Start();
        }

        public Screen Show() => Screen = Platform.Run(Screen.Capture);

        /// <summary>
        /// Waits until the app has settled: no loading overlay, and the UI thread idle for a while.
        /// </summary>
        public void Settle(int timeoutMs = 15000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < until && !(Phone.Loading == null && Platform.IdleFor(400)))
                Thread.Sleep(50);
        }

        /// <summary>
        /// Carries out one command line; a pending dialog takes the line as its answer. Returns
        /// what went wrong, or null.
        /// </summary>
        public string Do(string line)
        {
            line = line.Trim();
            Dialog dialog;
            lock (Phone.Dialogs) dialog = Phone.Dialogs.FirstOrDefault();
            if (dialog != null)
            {
                string answer = line;
                var choices = dialog.Choices.Concat(dialog.Cancel == null ? new string[0] : new[] { dialog.Cancel }).ToArray();
                if (choices.Length > 0 && int.TryParse(line, out int k) && k >= 1 && k <= choices.Length)
                    answer = choices[k - 1];
                if (line == "" || answer == dialog.Cancel)
                    answer = dialog.Choices.Length == 0 ? null : dialog.Cancel;
                Platform.Run(() => dialog.Give(answer));
                return null;
            }
            string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return null;
            switch (words[0])
            {
                case "gps" when words.Length >= 3:
                    string[] all = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    Platform.Run(() => Phone.Move(double.Parse(all[1], CultureInfo.InvariantCulture), double.Parse(all[2], CultureInfo.InvariantCulture),
                        all.Length > 3 ? double.Parse(all[3], CultureInfo.InvariantCulture) : 0));
                    return null;
                case "photo" when words.Length >= 2:
                    Phone.NextPhoto = line.Substring(6).Trim();
                    return null;
                case "push" when words.Length >= 2:
                    Platform.Run(() => KontrollerUI.PushNotifikasjonRecvd(line.Substring(5).Trim()));
                    return null;
                case "back":
                    Platform.Run(Back);
                    return null;
                case "mapclick" when words.Length >= 3:
                    string[] pos = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var map = Screen?.Items.Select(i => i.Target).OfType<Xamarin.Forms.Maps.Map>().FirstOrDefault();
                    if (map == null)
                        return "no map on the screen";
                    Platform.Run(() => map.SendMapClicked(new Xamarin.Forms.Maps.Position(double.Parse(pos[1], CultureInfo.InvariantCulture), double.Parse(pos[2], CultureInfo.InvariantCulture))));
                    return null;
            }
            if (words.Length >= 2 && int.TryParse(words[1], out int n) && Screen != null)
            {
                bool done = Platform.Run(() => Screen.Do(words[0], n, words.Length > 2 ? words[2] : ""));
                return done ? null : "cannot " + words[0] + " " + n;
            }
            return "unknown command: " + line;
        }

        /// <summary>The back key: a popup, then a modal page, then the navigation stack, as Android handles it.</summary>
        void Back()
        {
            var popup = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                if (!popup.SendBackButtonPressed())
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(popup);
                return;
            }
            var app = Xamarin.Forms.Application.Current;
            var modal = app.MainPage.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                    app.MainPage.Navigation.PopModalAsync();
                return;
            }
            if (!app.MainPage.SendBackButtonPressed())
                Phone.Report("the app is closed");
        }
    }
}
