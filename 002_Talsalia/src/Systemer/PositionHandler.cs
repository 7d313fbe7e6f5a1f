/*
 * Holds a latitude/longitude pair and gives the initial great-circle bearing between two of them.
 */
using System;

namespace Talsalia.Systemer
{
    public class PosHandlerPosition
    {
        public PosHandlerPosition(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class PositionHandler : IBearingCalculator
    {
        /// <summary>
        /// The initial great-circle bearing from position1 to position2, in degrees 0 to 360.
        /// </summary>
        public double CalculateBearing(PosHandlerPosition position1, PosHandlerPosition position2)
        {
            double rad = Math.PI / 180;
            double dLon = (position2.Longitude - position1.Longitude) * rad;
            double lat1 = position1.Latitude * rad, lat2 = position2.Latitude * rad;
            double y = Math.Sin(dLon) * Math.Cos(lat2);
            double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);
            // Atan2 gives −180 to 180 degrees, and adding 360 then taking % 360 maps that into 0
            // up to 360, so −90 becomes 270. From (0,0) to (0,1), y is sin 1° and x is 0, which
            // gives 90.
            return (Math.Atan2(y, x) / rad + 360) % 360;
        }
    }
}
