using System;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// One IPv6 route as netsh lists it; ScIPRoute fills it label by label.
    /// </summary>
    public class Ipv6Route
    {
        public string DestinationPrefix { get; set; }
        public int InterfaceIndex { get; set; }
        public string InterfaceName { get; set; }

        /// <summary>
        /// A value that is not a number leaves the index unchanged.
        /// </summary>
        public void SetInterfaceIndex(string value)
        {
            int index;
            if (int.TryParse(value, out index))
                InterfaceIndex = index;
        }
    }
}
