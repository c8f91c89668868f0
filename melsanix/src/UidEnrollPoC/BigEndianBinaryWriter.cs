/*
 * BinaryWriter that, on a little-endian host, writes int, short and ushort values most significant
 * byte first; Write(0x01020304) emits 01 02 03 04. Other Write overloads keep the base encoding.
 */
using System.IO;
using System.Net;

namespace UidEnrollPoC
{
    class BigEndianBinaryWriter : BinaryWriter
    {
        public BigEndianBinaryWriter(Stream output)
            : base(output)
        { }

        public override void Write(int value)
        {
            base.Write(IPAddress.NetworkToHostOrder(value));
        }

        public override void Write(short value)
        {
            base.Write(IPAddress.NetworkToHostOrder(value));
        }

        public override void Write(ushort value)
        {
            // The ushort is reinterpreted as short for the swap, so 0x0102 is written as 01 02.
            base.Write(IPAddress.NetworkToHostOrder((short)value));
        }
    }
}
