using System.Net;

namespace MelvoTra
{

    /// <summary>
    /// Holds an int value in big-endian (network) byte order and converts
    /// it to and from a regular int value.
    /// </summary>
    public struct IntBigEndian
    {
        /// <summary>
        /// On little-endian hosts this holds the swapped bytes, so 1 is stored as 0x01000000; read
        /// it only through the int conversion.
        /// </summary>
        private int val;

        /// <summary>Create a new IntBigEndian value.</summary>
        /// <param name="value">regular int value (not big-endian)</param>
        public IntBigEndian(int value)
        {
            val = IPAddress.HostToNetworkOrder(value);
        }

        /// <summary>Cast IntBigEndian to a regular int value.</summary>
        public static implicit operator int(IntBigEndian value)
        {
            // Reversing the byte order again returns the original value.
            return IPAddress.NetworkToHostOrder(value.val);
        }

        /// <summary>Cast a regular int to an IntBigEndian value.</summary>
        public static implicit operator IntBigEndian(int value)
        {
            return new IntBigEndian(value);
        }

    }

}
