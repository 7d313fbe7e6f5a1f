/*
 * Loads and shows a full-screen interstitial through the MTAdmob plugin, using the static _adShown
 * flag shared by every member. ShowFullAd attaches the load and close handlers and loads the
 * platform's ad unit. The load handler sets the flag and shows the ad, and from then on neither
 * show method loads or shows another.
 */
using System;
using Xamarin.Forms;

namespace Talsalia
{
    public static class FullAd
    {

        private static bool _adShown = false;

        public static bool HasAdBeenShownYet
        {
            get { return _adShown; }
        }
        public static void ShowFullAd()
        {
            MarcTron.Plugin.CrossMTAdmob.Current.IsEnabled = true;
            PKDebugger.ConsoleOutput("[ADS] (***) Initializing fullsize ad process...");
            if (_adShown == false)
            {
                

                // Removed first, so calls made before an ad loads do not attach the handlers again.
                MarcTron.Plugin.CrossMTAdmob.Current.OnInterstitialLoaded -= Current_OnInterstitialLoaded1;
                MarcTron.Plugin.CrossMTAdmob.Current.OnInterstitialClosed -= Current_OnInterstitialClosed;
                MarcTron.Plugin.CrossMTAdmob.Current.OnInterstitialLoaded += Current_OnInterstitialLoaded1;
                MarcTron.Plugin.CrossMTAdmob.Current.OnInterstitialClosed += Current_OnInterstitialClosed;
                // Platforms other than Android and iOS load nothing, so neither handler fires
                // there.
                if(Device.RuntimePlatform=="Android")
                  MarcTron.Plugin.CrossMTAdmob.Current.LoadInterstitial(Globals.InterstitialAdsID_Android);
                 else if (Device.RuntimePlatform == "iOS")
                   MarcTron.Plugin.CrossMTAdmob.Current.LoadInterstitial(Globals.InterstitialAdsID_iOS);
            }
        }

        /// <summary>
        /// On iOS, calls ShowInterstitial directly while the flag is still false; on other
        /// platforms it does nothing.
        /// </summary>
        public static void showiOSTempFixBugIntAd()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                if (_adShown == false)
                {
                    MarcTron.Plugin.CrossMTAdmob.Current.ShowInterstitial();
                }
            }
     
            
        
        }

        private static void Current_OnInterstitialClosed(object sender, EventArgs e)
        {
            _adShown = true;
        }

        /// <summary>
        /// The flag is set here on load rather than only on close, so a ShowFullAd call while the
        /// ad is on screen starts no second load.
        /// </summary>
        private static void Current_OnInterstitialLoaded1(object sender, EventArgs e)
        {
            PKDebugger.ConsoleOutput("[ADS] (***) Interstitial Ads Loaded! REady to fire!");
            _adShown = true;
            MarcTron.Plugin.CrossMTAdmob.Current.ShowInterstitial();

        }
    }
    
}
