using System;
using Xamarin.Forms.Maps;
using Newtonsoft.Json;

namespace Talsalia
{
    /// <summary>
    /// Contains pin information as well as a unique key identifying it
    /// </summary>
    public class PolyPins
    {
        /// <summary>
        /// Pin information
        /// </summary>
        public Pin Pin { get; set; }

        /// <summary>
        /// Pin unique key
        /// </summary>
        public string Id { get; set; }
    }

    /// <summary>
    /// A pair of map positions keyed by an Index string.
    /// </summary>
    public class RoutCoordinate
    {
        public string Index { get; set; }

        public Position ParentCoordinate { get; set; }

        public Position ChildCoordinate { get; set; }
    }
}
