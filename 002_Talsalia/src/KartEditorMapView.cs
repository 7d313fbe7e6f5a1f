/*
 * Map subclass that holds polygon-editor state (pins, route coordinates, preloaded positions and a
 * completion flag) and relays editor actions as events. Each Notify or Add method raises its event
 * on demand for whatever subscribes.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms.Maps;

namespace Talsalia
{
    public class KartEditorMapView : Map
    {
        public Action RenskKartet;
        public Action LeggTilPolygon;
     

        public List<PolyPins> CustomPins { get; set; }
        public List<RoutCoordinate> RouteCoordinates { get; set; }
        public List<Position> preloadedPositions { get; set; }
        public bool polygonCompleted { get; set; } = false;
        public Position kartLeggPos;
        public event EventHandler dragPin;
        public event EventHandler ClearAll;
        /// <summary>
        /// Requires a ClearAll subscriber: with none attached, invoking the null delegate throws
        /// NullReferenceException.
        /// </summary>
        public void NotifyClearPolygon()
        {
            ClearAll(this, null);
        }
        public event EventHandler addLocation;
        public void AddLocation()
        {
            if (addLocation != null)
                addLocation(this, null);
            else
                PKDebugger.ConsoleOutput("Vi har faen meg ikke noen plass å sende avgårde denne dataen");
        }

        public event EventHandler modifyPin;
        public void NotifyModifyPin()
        {
            if (modifyPin != null)
                modifyPin(this, null);
        }


        /// <summary>
        /// Passes the caller's sender and arguments through unchanged; the other raisers send this
        /// and null.
        /// </summary>
        public void NotifyDragPin(Object item, EventArgs view)
        {
            if (dragPin != null)
                dragPin(item, view);
        }



    }
}
