namespace Talsalia.Systemer
{
    /// <summary>
    /// Calculates bearings between two lat/lon positions, as related to a Loxodrome.
    /// </summary>
    public interface IRhumbBearingCalculator
    {
        /// <summary>
        /// Calculates the bearing in degrees along a Loxodrome (or rhumb line) from <paramref name="position1" /> to the <paramref name="position2" />.
        /// </summary>
        /// <param name="position1">The first coordinate.</param>
        /// <param name="position2">The second coordinate.</param>
        /// <returns>A double representing the bearing between the two locations when traveling along the rhumb line, in degrees.</returns>
        double CalculateRhumbBearing(PosHandlerPosition position1, PosHandlerPosition position2);
    }

}
