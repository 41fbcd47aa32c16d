/*
 * Lists the bulb shapes a prop can use, exposed to COM under a fixed GUID.
 */
using System.Runtime.InteropServices;

namespace ZenriVel.DotNetShared
{
    public class LightBulbs
    {
        /// <summary>
        /// Members take values 0 to 13 by position, so reordering them changes what COM clients
        /// see.
        /// </summary>
        [ComVisible(true), Guid("E54207FA-1A69-47D1-AB20-98E705BDC4ED")]
        public enum PropBulbShapes
        {
            Triangle,
            Square,
            Pentagon,
            Hexagon,
            Octogon,
            Star_4,
            Star_5,
            Star_6,
            Star_8,
            Strobe_1,
            Strobe_3,
            Flood,
            Snowfall_Tube,
            Heart
        };
    }
}
