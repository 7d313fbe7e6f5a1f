/*
 * Map and Pin subclasses. The pin carries extra display fields and a click event, which
 * InvokeClick raises only when a handler is attached, passing this as sender and null arguments.
 */
using System;
using Xamarin.Forms.Maps;

namespace Talsalia
{
    public class DriveModeMAP : Map
    {
        public DriveModeMAP()
        {
        }
    }

    public class DriveModePINS:Pin
    {
        public event EventHandler onWindowClick;

        public string Color { get; set; }
        public string image { get; set; }
        public string Name { get; set; }
        public int kid { get; set; }

        public void InvokeClick()
        {
            if (onWindowClick != null)
                onWindowClick(this, null);
        }

    }
}
