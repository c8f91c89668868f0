using System;
using System.Text;

namespace MelvoTra
{
    /// <summary>
    /// Builds an ISO/IEC 19794-4:2005 finger image record of one view: the 32-byte general header, the 14-byte view
    /// header, then the raw 8-bit pixels at 500 ppi, uncompressed; w*h+46 bytes in all. Multi-byte fields are
    /// big-endian (IntBigEndian holds its value in that order).
    /// </summary>
    public class ImageISOData
    {
        public static byte[] GetISOData(byte[] raw, int w, int h, int fingerPosition, int quality)
        {
            byte[] record = new byte[w * h + 46];
            Encoding.ASCII.GetBytes("FIR\0" + "010\0").CopyTo(record, 0);
            Put(record, 10, new IntBigEndian(record.Length), 4);  // record length (bytes 8-9 are its high part)
            Put(record, 16, new IntBigEndian(31), 2);              // image acquisition level: 500 ppi, 256 grey levels
            record[18] = 1;                                         // number of fingers
            record[19] = 1;                                         // scale units: pixels per inch
            for (int i = 20; i < 28; i += 2)
                Put(record, i, new IntBigEndian(500), 2);           // scan and image resolution, x and y
            record[28] = 8;                                         // pixel depth
            record[29] = (byte)Compression.Uncompressed;
            Put(record, 32, new IntBigEndian(w * h + 14), 4);       // view: finger image record length
            record[36] = (byte)fingerPosition;
            record[37] = 1;                                         // count of views
            record[38] = 1;                                         // view number
            record[39] = (byte)quality;
            record[40] = 0;                                         // impression type: live-scan plain
            Put(record, 41, new IntBigEndian(w), 2);
            Put(record, 43, new IntBigEndian(h), 2);
            Array.Copy(raw, 0, record, 46, Math.Min(raw.Length, w * h));
            return record;
        }

        /// <summary>Writes the low size bytes of a big-endian value at offset.</summary>
        static void Put(byte[] record, int offset, IntBigEndian value, int size)
        {
            for (int k = 0; k < size; k++)
                record[offset + k] = (byte)((int)value >> (8 * (size - 1 - k)));
        }
    }
}
