using System;

namespace Talsalia.Systemer.SolSystem
{
    /// <summary>
    /// Sunrise and sunset by the NOAA solar position formulas, to tell day from night at a place.
    /// </summary>
    public sealed class SunTimes
    {
        public static SunTimes Instance { get; } = new SunTimes();

        SunTimes() { }

        /// <summary>
        /// True when it is dark at lat/lon now: before today's sunrise or after its sunset, or all
        /// day in the polar night; false all day in the midnight sun.
        /// </summary>
        public bool CalculateSunRiseSetTimes(double lat, double lon)
        {
            return ErMorkt(lat, lon, DateTime.UtcNow);
        }

        public bool ErMorkt(double lat, double lon, DateTime utc)
        {
            double rad = Math.PI / 180;
            // Fractional year in radians, then the equation of time (minutes) and the declination.
            double g = 2 * Math.PI / 365 * (utc.DayOfYear - 1 + (utc.Hour - 12) / 24.0);
            double tidslikning = 229.18 * (0.000075 + 0.001868 * Math.Cos(g) - 0.032077 * Math.Sin(g) - 0.014615 * Math.Cos(2 * g) - 0.040849 * Math.Sin(2 * g));
            double deklinasjon = 0.006918 - 0.399912 * Math.Cos(g) + 0.070257 * Math.Sin(g) - 0.006758 * Math.Cos(2 * g) + 0.000907 * Math.Sin(2 * g)
                - 0.002697 * Math.Cos(3 * g) + 0.00148 * Math.Sin(3 * g);
            // Hour angle of sunrise and sunset, the sun's centre 0.833 degrees under the horizon.
            double cosH = (Math.Cos(90.833 * rad) - Math.Sin(lat * rad) * Math.Sin(deklinasjon)) / (Math.Cos(lat * rad) * Math.Cos(deklinasjon));
            if (cosH > 1)
                return true;
            if (cosH < -1)
                return false;
            double h = Math.Acos(cosH) / rad;
            double middag = 720 - 4 * lon - tidslikning;
            double minutt = utc.TimeOfDay.TotalMinutes;
            double opp = middag - 4 * h, ned = middag + 4 * h;
            // Sunrise and sunset in minutes of the UTC day; at far east or west longitudes they can
            // fall on the day before or after, so compare on the circle of one day.
            double sidenOpp = ((minutt - opp) % 1440 + 1440) % 1440;
            return sidenOpp > ned - opp;
        }
    }
}
