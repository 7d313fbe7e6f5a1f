// Stand-in for the Android platform that MainActivity hands the app to: the Xamarin.Forms platform
// services, the UI thread, the system dialogs and what the platform gives the app
// (SettingsOpenerSpesifics, the device id and the push token). It sets the app up as the phone
// does, for the console host (Program.cs) and for the tests alike.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using StandIns;
using Talsalia;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TalsaliaHost
{
    public class Platform : IPlatformServices, ISystemResourcesProvider
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread uiThread;
        int idleSince = Environment.TickCount;
        public static Platform Current { get; private set; }
        public App App { get; private set; }
        public event Action<string> Output;

        /// <summary>Sets Xamarin.Forms up as the Android platform does and starts the UI thread.</summary>
        public Platform()
        {
            Current = this;
            uiThread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            uiThread.Start();
            Run(() =>
            {
                Device.PlatformServices = this;
                Device.Info = new ScreenInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(this);
                DependencyService.RegisterSingleton<SettingsOpenerSpesifics>(new SettingsOpener());
                Globals.DeviceIdentifier = DeviceId();
                // The push token is made from the device id here rather than issued by a push
                // service, so it stays the same on every start.
                Globals.FCM_TOKEN = "fcm-" + Globals.DeviceIdentifier;
            });
        }

        /// <summary>The phone's system dialogs and popup layer, set up once for every app started in this process.</summary>
        static Platform()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Platform), Page.AlertSignalName, Alert);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(Platform), Page.ActionSheetSignalName, ActionSheet);
            PopupNavigation.Instance.Pushed += (s, popup) => { Lifecycle.Watch(popup); popup.SendAppearing(); };
            PopupNavigation.Instance.Popped += (s, popup) => popup.SendDisappearing();
        }

        /// <summary>The device id stays the same across starts, kept beside the app's settings.</summary>
        static string DeviceId()
        {
            string folder = Phone.AppFolder;
            string file = Path.Combine(folder, "device-id");
            if (!File.Exists(file))
            {
                Directory.CreateDirectory(folder);
                File.WriteAllText(file, Guid.NewGuid().ToString("N"));
            }
            return File.ReadAllText(file);
        }

        /// <summary>Creates the app and starts it, as MainActivity's LoadApplication does.</summary>
        public void Start()
        {
            Run(() =>
            {
                App = new App();
                Application.SetCurrentApplication(App);
                Lifecycle.Attach(App);
                App.SendStart();
                Lifecycle.Show(App.MainPage);
            });
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext(this));
            foreach (var action in queue.GetConsumingEnumerable())
            {
                // An exception from a queued action is only printed here, and the loop goes on to
                // the next action; on Android an unhandled exception on the UI thread ends the
                // app.
                try { action(); }
                catch (Exception e) { Print("crash: " + e); }
                if (queue.Count == 0)
                    idleSince = Environment.TickCount;
            }
        }

        public void Print(string line) => Output?.Invoke(line);

        /// <summary>Runs on the UI thread and waits for it.</summary>
        public void Run(Action action)
        {
            if (Thread.CurrentThread == uiThread) { action(); return; }
            var done = new TaskCompletionSource<bool>();
            queue.Add(() => { try { action(); done.SetResult(true); } catch (Exception e) { done.SetException(e); } });
            done.Task.GetAwaiter().GetResult();
        }

        public T Run<T>(Func<T> func)
        {
            T result = default;
            Run(() => { result = func(); });
            return result;
        }

        /// <summary>True once the UI thread has had nothing to do for the given time.</summary>
        public bool IdleFor(int ms) => queue.Count == 0 && Environment.TickCount - idleSince >= ms;

        class UiContext : SynchronizationContext
        {
            readonly Platform platform;
            public UiContext(Platform platform) { this.platform = platform; }
            public override void Post(SendOrPostCallback d, object state) => platform.queue.Add(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => platform.Run(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        class ScreenInfo : DeviceInfo
        {
            /// <summary>
            /// These are fixed sizes of a 1080 by 1920 phone at scale 3, whatever machine runs
            /// this; Android reads them from the device's display metrics.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        class SettingsOpener : SettingsOpenerSpesifics
        {
            public void OpenSettings() => Phone.Report("system settings opened");
        }

        static void Alert(Page page, AlertArguments args)
        {
            // An alert with only a cancel button is reported and answered false at once here; on
            // Android the dialog stays up, and the awaiting DisplayAlert returns only after the
            // user dismisses it.
            if (args.Accept == null)
            {
                Phone.Report("alert: " + args.Title + ": " + args.Message);
                args.SetResult(false);
                return;
            }
            Phone.Ask(args.Title, args.Message, args.Cancel, args.Accept).ContinueWith(a => args.SetResult(a.Result == args.Accept), TaskContinuationOptions.ExecuteSynchronously);
        }

        static void ActionSheet(Page page, ActionSheetArguments args)
        {
            var choices = new[] { args.Destruction }.Concat(args.Buttons).Where(b => b != null).ToArray();
            Phone.Ask(args.Title, null, args.Cancel, choices).ContinueWith(a => args.SetResult(a.Result ?? args.Cancel), TaskContinuationOptions.ExecuteSynchronously);
        }

        // IPlatformServices, as the Android platform gives them.
        public string RuntimePlatform => Device.Android;
        public bool IsInvokeRequired => Thread.CurrentThread != uiThread;
        /// <summary>
        /// The theme is always light here, while Android reports the system's dark or light
        /// setting, so a theme change never reaches the app.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => queue.Add(action);
        public Ticker CreateTicker() => new TimerTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// Every view measures as 0 by 0 here, where Android measures the native control, so any
        /// size that depends on native measurement comes out as zero.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => new Store();
        /// <summary>
        /// The link is only reported here; Android starts an activity that opens it in a browser or
        /// another app.
        /// </summary>
        public void OpenUriAction(Uri uri) => Phone.Report("open: " + uri);
        public void QuitApplication() => Phone.Report("quit");

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Header => 26, NamedSize.Title => 24, _ => 14
        };

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() => { if (!callback()) timer.Dispose(); }), null, interval, interval);
        }

        /// <summary>The app's private storage (UriImageSource keeps its image cache there), in the phone's folder.</summary>
        class Store : IIsolatedStorageFile
        {
            static string P(string path) => Path.Combine(Phone.AppFolder, "store", path);
            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(P(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult<DateTimeOffset>(File.GetLastWriteTimeUtc(P(path)));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(P(path), mode, access));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(P(path), mode, access, share));
        }

        class TimerTicker : Ticker
        {
            Timer timer;
            protected override void EnableTimer() => timer = new Timer(_ => Current.BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16);
            protected override void DisableTimer() => timer?.Dispose();
        }

        /// <summary>
        /// This returns an empty dictionary, so the style keys that Android fills for
        /// Device.Styles, such as TitleStyle or BodyStyle, are missing, and dynamic resources on
        /// them find nothing here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
