namespace Talsalia.Systemer
{
    /// <summary>
    /// Calculates distance in various measurements, following a rhumb line along spherical shape (e.g. Earth.)
    /// </summary>
    public interface IRhumbDistanceCalculator
    {
        /// <summary>
        /// Calculates the distance between the two <paramref name="position1" /> and <paramref name="position2" />, using
        /// rhumb-lines and taking into account the curvature of the earth (e.g. a Loxodrome.)
        /// </summary>
        /// <param name="position1">The starting position.</param>
        /// <param name="position2">The ending position.</param>
        /// <param name="distanceType">Miles or Kilometers.</param>
        /// <returns>The calculated distance between the two locations.</returns>
        double CalculateRhumbDistance(PosHandlerPosition position1, PosHandlerPosition position2, DistanceType distanceType);
    }

}
