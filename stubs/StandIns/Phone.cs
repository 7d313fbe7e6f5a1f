// Stand-in for the phone itself: the GPS, compass, camera roll, loudspeaker, share sheet, screen
// and system dialogs that the plug-in stand-ins in this assembly reach. The phone's host
// (stubs/TalsaliaHost) or a test moves it, names the next photo and answers its dialogs; what the
// phone shows or plays is reported as a line of text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace StandIns
{
    /// <summary>A question on the screen (action sheet, prompt, two-button alert) waiting for the user.</summary>
    public class Dialog
    {
        readonly TaskCompletionSource<string> given = new TaskCompletionSource<string>();
        public string Title { get; set; }
        public string Message { get; set; }
        /// <summary>The buttons, cancel included; empty for a prompt, which takes text.</summary>
        public string[] Choices { get; set; } = new string[0];
        public string Cancel { get; set; }
        public Task<string> Answer => given.Task;

        /// <summary>A choice's text, or the typed text for a prompt; null dismisses the dialog.</summary>
        public void Give(string answer)
        {
            lock (Phone.Dialogs) Phone.Dialogs.Remove(this);
            given.TrySetResult(answer);
        }
    }

    public static class Phone
    {
        /// <summary>The app's own folder on the phone: TALSALIA_SETTINGS_DIR, by default the user's local app-data folder.</summary>
        public static string AppFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("TALSALIA_SETTINGS_DIR");
                return string.IsNullOrEmpty(folder) ? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Talsalia") : folder;
            }
        }

        public static bool GpsEnabled = true;
        public static double? Latitude, Longitude;
        public static double SpeedKmh, Heading;
        public static event Action Moved;
        public static event Action Turned;

        /// <summary>The next photo the camera takes or the library hands out; null cancels.</summary>
        public static string NextPhoto;
        public static string Loading;
        public static bool KeepScreenOn;
        /// <summary>Permission answers by name (Permissions.X); the phone's user did not allow background location.</summary>
        public static readonly Dictionary<string, string> Permissions = new Dictionary<string, string> { { "LocationAlways", "Denied" } };

        public static readonly List<Dialog> Dialogs = new List<Dialog>();
        public static event Action<Dialog> Asked;
        public static readonly List<string> Log = new List<string>();
        public static event Action<string> Reported;

        /// <summary>
        /// Moves the phone; the compass turns to the direction of travel first, since on a phone it
        /// reads on its own and its heading is there before the new position.
        /// </summary>
        public static void Move(double lat, double lon, double kmh)
        {
            if (Latitude.HasValue && (Latitude != lat || Longitude != lon))
            {
                double f1 = Latitude.Value * Math.PI / 180, f2 = lat * Math.PI / 180, dl = (lon - Longitude.Value) * Math.PI / 180;
                double y = Math.Sin(dl) * Math.Cos(f2), x = Math.Cos(f1) * Math.Sin(f2) - Math.Sin(f1) * Math.Cos(f2) * Math.Cos(dl);
                Heading = (Math.Atan2(y, x) * 180 / Math.PI + 360) % 360;
            }
            Turned?.Invoke();
            Latitude = lat;
            Longitude = lon;
            SpeedKmh = kmh;
            Moved?.Invoke();
        }

        public static string TakePhoto()
        {
            string photo = NextPhoto;
            NextPhoto = null;
            Report(photo == null ? "camera: no photo" : "camera: " + photo);
            return photo;
        }

        public static Task<string> Ask(string title, string message, string cancel, params string[] choices)
        {
            var dialog = new Dialog { Title = title, Message = message, Cancel = cancel, Choices = choices.Where(c => c != null).ToArray() };
            lock (Dialogs) Dialogs.Add(dialog);
            Asked?.Invoke(dialog);
            return dialog.Answer;
        }

        public static void Report(string line)
        {
            lock (Log) Log.Add(line);
            Reported?.Invoke(line);
        }
    }
}
