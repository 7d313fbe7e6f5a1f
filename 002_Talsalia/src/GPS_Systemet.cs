/*
 * Keeps the device's last known position in static fields and copies it, as invariant-culture
 * strings, into Globals for the rest of the app. initGps asks for location permission, subscribes
 * to the geolocator's position events and starts the compass so Globals.HeadingNorth follows the
 * device. It then takes one position fix. oppdaterKordinater and oppdaterKordinatermLoading take
 * later fixes, the second one under a loading indicator. The distance and heading helpers read the
 * stored latitude and longitude, so their results depend on whichever fix or event wrote those
 * fields last.
 */
using Acr.UserDialogs;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Talsalia
{
    static class GPS_Systemet
    {
        /// <summary>
        /// Last position in degrees, written by position events and by each successful fix. Both
        /// fields are 0 until the first one arrives.
        /// </summary>
        public static double latitude, longitude;

        /// <summary>
        /// Replaced with a new token source before every location request, so it always belongs to
        /// the most recent request.
        /// </summary>
        public static System.Threading.CancellationTokenSource cts;

        /// <summary>
        /// Handler for the geolocator's PositionChanged event, attached in initGps. The position is
        /// formatted with InvariantCulture so Globals always holds a dot as the decimal separator,
        /// e.g. 59.91 rather than 59,91. Any exception is swallowed, which leaves the previous
        /// position in place.
        /// </summary>
        static void gpsPosOppdatert(object sender, Plugin.Geolocator.Abstractions.PositionEventArgs e)
        {
            try
            {
                if (e.Position != null)
                {
                    latitude = e.Position.Latitude;
                    longitude = e.Position.Longitude;
                    Globals.latitude = Convert.ToString(latitude, System.Globalization.CultureInfo.InvariantCulture);
                    Globals.longitude = Convert.ToString(longitude, System.Globalization.CultureInfo.InvariantCulture);
                    PKDebugger.ConsoleOutput("[GPS_SYSTEMT] Posisjon er oppdatert til Globals");
                }
            }
            catch (Exception)
            {
                //Do nothing
            }
        }

        /// <summary>
        /// Hides the loading indicator when a position event arrives.
        /// </summary>
        static void gpsPosOppdatert_mLoading(object sender, Plugin.Geolocator.Abstractions.PositionEventArgs e)
        {
            LasteIndikator.SkjulIndikator();
        }

        /// <summary>
        /// Reports the geolocator's IsGeolocationEnabled, meaning whether location is switched on,
        /// and logs the result.
        /// </summary>
        public static bool ErGPSOppdateringPaa()
        {
            if(Plugin.Geolocator.CrossGeolocator.Current.IsGeolocationEnabled)
            {
                PKDebugger.ConsoleOutput("(***) GPS er aktivert og OK!");
                return true;
            }
            else
            {
                PKDebugger.ConsoleOutput("(EEE) GPS er IKKE ENABLED");
                return false;
            }
        }

        /// <summary>
        /// Checks IsGeolocationAvailable, meaning whether the device can provide location at all,
        /// as opposed to whether it is switched on.
        /// </summary>
        public static bool ErGPSOppdateringTilgjengelig()
        {
            if(Plugin.Geolocator.CrossGeolocator.Current.IsGeolocationAvailable)
            {
                PKDebugger.ConsoleOutput("(***) Vi har GPS dekning");
                return true;
            }
            else
            {
                PKDebugger.ConsoleOutput("(EEE) Vi har IKKE GPS dekning");
                return false;
            }
        }

        /// <summary>
        /// Runs the same IsGeolocationEnabled test as ErGPSOppdateringPaa with different log text.
        /// Login calls both.
        /// </summary>
        public static bool SjekkGPSOverall()
        {
            if (Plugin.Geolocator.CrossGeolocator.Current.IsGeolocationEnabled)
            {
                PKDebugger.ConsoleOutput("(***) GPS ER PÅ");
                return true;
            }
            else
            {
                PKDebugger.ConsoleOutput("(EEE) GPS Error: GPS er ikke ENABLED");
                return false;
            }
        }

        /// <summary>
        /// Sets up location and compass tracking and takes a first fix. It returns 0 on every path,
        /// so callers learn the outcome only from Globals and the stored coordinates. Every exit
        /// hides the loading indicator, so a caller may show one before awaiting this.
        /// </summary>
        public static async Task<int> initGps()
        {
            
                // The status returned by this request is not inspected; the status is read again
                // just below and that second reading decides what happens.
                PermissionStatus perm_status_a = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

                PKDebugger.ConsoleOutput("(***) AlwaysLocation OK");

                    PermissionStatus perm_status_b = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                    // Denied, Disabled and Unknown each end setup here, before events are
                    // subscribed or the compass is started. Any other status, such as Granted or
                    // Restricted, continues.
                    if (perm_status_b == PermissionStatus.Denied)
                    {
                        LasteIndikator.SkjulIndikator();
                        return 0;
                    }
                    else if (perm_status_b == PermissionStatus.Disabled)
                    {
                        LasteIndikator.SkjulIndikator();
                        return 0;
                    }
                    else if (perm_status_b == PermissionStatus.Unknown)
                    {
                        LasteIndikator.SkjulIndikator();
                        return 0;
                    }

                    try
                    {
                        Plugin.Geolocator.Abstractions.IGeolocator locator = Plugin.Geolocator.CrossGeolocator.Current;

                        // Subscribes on every call, so calling initGps twice attaches
                        // gpsPosOppdatert twice and each position event is then handled twice.
                        locator.PositionChanged += gpsPosOppdatert;

                        // Desired accuracy in metres for the geolocator's updates.
                        locator.DesiredAccuracy = 50;

                        //try to enable compass features
                        try
                        {
                            // Set to true before the compass is started; each catch below resets
                            // it to false if the sensor cannot start.
                            Globals._is_heading_supported = true;

                            // On Android the readings are smoothed with the low-pass filter
                            // option. Other platforms start the compass without it.
                            if (Device.RuntimePlatform == "Android")
                            {
                                Compass.Start(SensorSpeed.UI, applyLowPassFilter: true);
                            }
                            else
                            {
                                Compass.Start(SensorSpeed.UI);
                            }

                            // Attached after Start, so the handler is added only when the compass
                            // started without throwing.
                            Compass.ReadingChanged += Compass_ReadingChanged;

                        }
                        catch (FeatureNotSupportedException)
                        {
                            Globals._is_heading_supported = false;
                        }
                        catch (FeatureNotEnabledException)
                        {
                            Globals._is_heading_supported = false;
                        }
                        catch (Exception)
                        {
                            Globals._is_heading_supported = false;
                        }
                    }
                    catch (Exception)
                    {
                        // Reached if geolocator setup fails; the single fix below is still
                        // attempted.
                        LasteIndikator.SkjulIndikator();
                        PKDebugger.ConsoleOutput("(EEE) GPSinit error\n");
                    }

                    try
                    {
                        // Medium accuracy with a 5 second timeout, shorter than the 10 seconds the
                        // later update methods use.
                        var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(5));
                        cts = new System.Threading.CancellationTokenSource();
                        var location = await Geolocation.GetLocationAsync(request, cts.Token);

                        // A null location leaves the previous coordinates and Globals unchanged.
                        if (location != null)
                        {
                            Console.WriteLine($"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}");

                            latitude = location.Latitude;
                            longitude = location.Longitude;
                            Globals.latitude = Convert.ToString(latitude, System.Globalization.CultureInfo.InvariantCulture);
                            Globals.longitude = Convert.ToString(longitude, System.Globalization.CultureInfo.InvariantCulture);
                            PKDebugger.ConsoleOutput("GPS LAT: " + Globals.latitude);
                        }
                    }
                    catch (FeatureNotSupportedException)
                    {
                        LasteIndikator.SkjulIndikator();
                    }
                    catch (FeatureNotEnabledException)
                    {
                        LasteIndikator.SkjulIndikator();
                    }
                    catch (PermissionException)
                    {
                        LasteIndikator.SkjulIndikator();
                    }
                    catch (Exception)
                    {
                        LasteIndikator.SkjulIndikator();
                    }
                    // Hidden again after the try, so the indicator is gone on success and on every
                    // caught failure.
                    LasteIndikator.SkjulIndikator();

                    LasteIndikator.SkjulIndikator();

                    return 0;
        }

        /// <summary>
        /// Stores the heading relative to magnetic north in degrees. AmIHeadingThisDirection reads
        /// it from Globals.
        /// </summary>
        private static void Compass_ReadingChanged(object sender, CompassChangedEventArgs e)
        {
            Globals.HeadingNorth = e.Reading.HeadingMagneticNorth;
        }

        


        /// <summary>
        /// Takes one medium-accuracy fix with a 10 second timeout and stores it the same way
        /// initGps does. Every failure, including missing permission, is swallowed and 0 is
        /// returned, so after a failure the old position stays in place.
        /// </summary>
        public static async Task<int> oppdaterKordinater(bool visLoading = false)
        {
            try
            {
                var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
                cts = new System.Threading.CancellationTokenSource();
                var location = await Geolocation.GetLocationAsync(request, cts.Token);
                
                if (location != null)
                {
                    latitude = location.Latitude;
                    longitude = location.Longitude;
                    Globals.latitude = Convert.ToString(latitude, System.Globalization.CultureInfo.InvariantCulture);
                    Globals.longitude = Convert.ToString(longitude, System.Globalization.CultureInfo.InvariantCulture);
                    PKDebugger.ConsoleOutput("GPS LAT: " + Globals.latitude);

                    Console.WriteLine($"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}");
                }
            }
            catch (FeatureNotSupportedException)
            {
            }
            catch (FeatureNotEnabledException)
            {
            }
            catch (PermissionException)
            {
            }
            catch (Exception)
            {

            }

            return 0;
        }

        /// <summary>
        /// Takes the same fix as oppdaterKordinater, but first shows a localized loading indicator
        /// and hides it on every path.
        /// </summary>
        public static async Task<int> oppdaterKordinatermLoading()
        {
            LasteIndikator.VisIndikator(i18n.Tekst("RETRIEVING_POSITION"));
            try
            {
                var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
                cts = new System.Threading.CancellationTokenSource();
                var location = await Geolocation.GetLocationAsync(request, cts.Token);

                if (location != null)
                {
                    latitude = location.Latitude;
                    longitude = location.Longitude;
                    Globals.latitude = Convert.ToString(latitude, System.Globalization.CultureInfo.InvariantCulture);
                    Globals.longitude = Convert.ToString(longitude, System.Globalization.CultureInfo.InvariantCulture);
                    PKDebugger.ConsoleOutput("GPS LAT: " + Globals.latitude);

                    Console.WriteLine($"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}");
                }
                LasteIndikator.SkjulIndikator();
            }
            catch (FeatureNotSupportedException)
            {
                LasteIndikator.SkjulIndikator();
            }
            catch (FeatureNotEnabledException)
            {
                LasteIndikator.SkjulIndikator();
            }
            catch (PermissionException)
            {
                LasteIndikator.SkjulIndikator();
            }
            catch (Exception)
            {
                LasteIndikator.SkjulIndikator();
            }
            LasteIndikator.SkjulIndikator();
            return 0;
        }

        static void StartSlowUpdater()
        {
        }
        static void StopSlowUpdater()
        {
        }


        /// <summary>
        /// Logs the stored latitude rather than anything from the error, then hides the indicator.
        /// </summary>
        static void Locator_PositionError(object sender, Plugin.Geolocator.Abstractions.PositionErrorEventArgs e)
        {
            PKDebugger.ConsoleOutput("(Locator_PositionError) GPS LAT: " + Globals.latitude);
            LasteIndikator.SkjulIndikator();
        }

        /// <summary>
        /// Returns the stored value, which is 0 until a first fix or position event.
        /// </summary>
        public static double HentLongitude()
        {
            return longitude;
        }

        public static double HentLatitude()
        {
            return latitude;
        }

        /// <summary>
        /// Compares the compass heading with the bearing that PositionHandler.CalculateBearing
        /// returns for the target and the stored position. Both angles are mapped as 360 minus the
        /// angle, and then their difference around the circle is measured. The method returns false
        /// when that difference is under 90 degrees and true otherwise.
        /// </summary>
        public static bool AmIHeadingThisDirection(double target_lat, double target_lon)
        {
            Talsalia.Systemer.PosHandlerPosition PosPoliti = 
                new Talsalia.Systemer.PosHandlerPosition(target_lat, target_lon);
            Talsalia.Systemer.PosHandlerPosition MyPos = 
                new Talsalia.Systemer.PosHandlerPosition(latitude, longitude);

            Talsalia.Systemer.PositionHandler posHandler =
                new Talsalia.Systemer.PositionHandler();

            double pol_b = posHandler.CalculateBearing(PosPoliti, MyPos);
            // Maps bearing b to 360 - b, folded by the modulo: b = 90 gives 270, and b = 0 gives
            // 0.
            double our_pn = (360 - pol_b + 0) % 360;

            // Applies the same 360 - x mapping to the compass heading, so heading 30 gives 330. A
            // heading of 0 gives 360, which the circular difference below treats the same as 0.
            double our_n = 360 - Globals.HeadingNorth;

            // Difference around the circle, so 350 against 10 counts as 20, not 340.
            double veg_dif = 180 - Math.Abs(Math.Abs(our_n - our_pn) % 360 - 180);

            PKDebugger.ConsoleOutput("=====================================================");

            // Example: with our_n 330 and our_pn 270, |60| % 360 is 60 and 180 - |60 - 180| is 60,
            // which is under 90, so the result is false.
            if (veg_dif < 90)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Great-circle distance from the stored position to (lat2, lon2), using the spherical law
        /// of cosines. The arc in degrees times 60 gives nautical miles, and times 1.1515 gives
        /// statute miles. 'K' converts to kilometres, 'M' to metres and 'N' back to nautical miles;
        /// any other unit leaves statute miles. Example: a 1 degree arc is 69.09 miles, 111.19 km
        /// or 111189 m.
        /// </summary>
        public static int AvstandFraKontroll(double lat2, double lon2, char unit)
        {
            double lat1 = latitude;
            double lon1 = longitude;
            // Longitude difference in degrees. Its sign does not matter because only its cosine is
            // used.
            double theta = lon1 - lon2;
            double dist = Math.Sin(deg2rad(lat1)) * Math.Sin(deg2rad(lat2)) + Math.Cos(deg2rad(lat1)) * Math.Cos(deg2rad(lat2)) * Math.Cos(deg2rad(theta));
            // Rounding can push the cosine a little above 1 for identical points, so it is capped
            // at 1 before Acos, which would return NaN.
            dist = Math.Acos(Math.Min(dist, 1));
            dist = rad2deg(dist);
            dist = dist * 60 * 1.1515;
            if (unit == 'K')
            {
                dist = dist * 1.609344;
            }
            else if (unit == 'M')
            {
                dist = dist * 1.609344 * 1000;
            }
            else if (unit == 'N')
            {
                dist = dist * 0.8684;
            }
            // Rounds half to even, e.g. 2.5 becomes 2.
            return Convert.ToInt32(dist);
        }

        /// <summary>
        /// Computes the same distance as AvstandFraKontroll, but the unit decides the precision.
        /// 'K' is rounded to one decimal and 'M' returns unrounded metres. 'N' and any other unit
        /// go through Convert.ToInt32, so for example 12.5 statute miles becomes 12.
        /// </summary>
        public static double AvstandFraKontrollDouble(double lat2, double lon2, char unit)
        {
            double lat1 = latitude;
            double lon1 = longitude;
            double theta = lon1 - lon2;
            double dist = Math.Sin(deg2rad(lat1)) * Math.Sin(deg2rad(lat2)) + Math.Cos(deg2rad(lat1)) * Math.Cos(deg2rad(lat2)) * Math.Cos(deg2rad(theta));
            dist = Math.Acos(Math.Min(dist, 1));
            dist = rad2deg(dist);
            dist = dist * 60 * 1.1515;
            if (unit == 'K')
            {
                var res = dist * 1.609344;
                return Math.Round(res, 1);
            }
            else if (unit == 'M')
            {
                return dist * 1.609344 * 1000;
            }
            else if (unit == 'N')
            {
                dist = dist * 0.8684;
            }
            return Convert.ToInt32(dist);
        }

        /// <summary>
        /// Degrees to radians, e.g. 180 gives pi. rad2deg below is the inverse.
        /// </summary>
        private static double deg2rad(double deg)
        {
            return (deg * Math.PI / 180.0);
        }
        private static double rad2deg(double rad)
        {
            return (rad / Math.PI * 180.0);
        }

    }
}
