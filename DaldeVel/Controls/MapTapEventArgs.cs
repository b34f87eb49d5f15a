/*
 * Carries the tapped map position to CustomMap's Tapped handlers.
 */
using System;
using Xamarin.Forms.Maps;

namespace DaldeVel.Controls
{
   public class MapTapEventArgs : EventArgs 
    {
        public Position Position { get; set; }
    }
}
