/*
 * Keeps an int in big-endian byte order, converting implicitly to and from host-order ints.
 */
namespace ZalteRo
{
	using System.Net;

	public struct IntBigEndian
	{
		/// <summary>
		/// Held already swapped, so the struct's raw bytes are big-endian.
		/// </summary>
		private int val;

		public IntBigEndian(int value)
		{
			val = IPAddress.HostToNetworkOrder(value);
		}

		public static implicit operator int(IntBigEndian value)
		{
			return IPAddress.NetworkToHostOrder(value.val);
		}

		public static implicit operator IntBigEndian(int value)
		{
			return new IntBigEndian(value);
		}
	}
}
