// Stand-in for MarcTron.Admob (not served by NuGet here): an ad service that shows nothing; the
// phone reports each ad the app asks for.
using System;
using MarcTron.Plugin.CustomEventArgs;
using StandIns;
using Xamarin.Forms;

namespace MarcTron.Plugin.CustomEventArgs
{
    public class MTEventArgs : EventArgs { }
}

namespace MarcTron.Plugin.Controls
{
    public class MTAdView : View
    {
        string adsId;
        public string AdsId { get => adsId; set { adsId = value; Phone.Report("ad: banner " + value); } }
#pragma warning disable CS0067
        public event EventHandler<MTEventArgs> AdsFailedToLoad;
#pragma warning restore CS0067
    }
}

namespace MarcTron.Plugin
{
    public interface IMTAdmob
    {
        bool IsEnabled { get; set; }
        event EventHandler OnInterstitialLoaded;
        event EventHandler OnInterstitialClosed;
        void LoadInterstitial(string adUnitId);
        void ShowInterstitial();
    }

    public static class CrossMTAdmob
    {
        public static IMTAdmob Current { get; } = new Admob();

        class Admob : IMTAdmob
        {
            public bool IsEnabled { get; set; }
#pragma warning disable CS0067
            public event EventHandler OnInterstitialLoaded;
            public event EventHandler OnInterstitialClosed;
#pragma warning restore CS0067
            public void LoadInterstitial(string adUnitId) => Phone.Report("ad: interstitial " + adUnitId);
            /// <summary>
            /// The empty body shows nothing, unlike the real plugin, which displays a loaded
            /// interstitial; OnInterstitialLoaded and OnInterstitialClosed are never raised here.
            /// </summary>
            public void ShowInterstitial() { }
        }
    }
}
