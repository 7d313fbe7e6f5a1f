namespace Talsalia.Systemer
{
    /// <summary>
    /// Calculates distance between two supplied postions.
    /// </summary>
    public interface IDistanceCalculator
    {
        /// <summary>
        /// Calculates the distance between the two <paramref name="position1" /> and <paramref name="position2" />,
        /// accounting for the curvature of the earth ("as the crow flies" or "great circle" distance.)
        /// </summary>
        /// <param name="position1">The starting position.</param>
        /// <param name="position2">The ending position.</param>
        /// <param name="distanceType1">Miles or Kilometers.</param>
        /// <returns>The calculated distance between the two locations.</returns>
        double CalculateDistance(PosHandlerPosition position1, PosHandlerPosition position2, DistanceType distanceType1);
    }

}
