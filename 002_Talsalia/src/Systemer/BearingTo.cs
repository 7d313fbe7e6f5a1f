namespace Talsalia.Systemer
{
    /// <summary>
    /// Represents the various types of distance calculations available.
    /// </summary>
    public enum DistanceType
    {
        /// <summary>
        /// Return an answer in miles.
        /// </summary>
        Miles,

        /// <summary>
        /// Return an answer in kilometers.
        /// </summary>
        Kilometers
    }

    /// <summary>
    /// Calculates bearings in degrees between two supplied postions.
    /// </summary>
    public interface IBearingCalculator
    {
        /// <summary>
        /// Calculates the bearing in degrees from the <paramref name="position1" /> to the <paramref name="position2" />.
        /// </summary>
        /// <param name="position1">The first coordinate.</param>
        /// <param name="position2">The second coordinate.</param>
        /// <returns>A double representing the bearing between the two locations in degrees, or bearing direction.</returns>
        double CalculateBearing(PosHandlerPosition position1, PosHandlerPosition position2);
    }

}
