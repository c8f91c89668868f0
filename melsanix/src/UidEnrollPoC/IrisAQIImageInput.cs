/*
 * Defines byte-sized Compression codes and two sequential-layout structs for passing iris and
 * fingerprint images across interop. Each struct holds an unmanaged pixel pointer, the width,
 * height and byte length, plus per-modality metadata.
 */
using System;
using System.Runtime.InteropServices;

namespace UidEnrollPoC
{
    public enum Compression : byte
    {
        Uncompressed = 0,
        UncompressedPacked = 1,
        Wsq = 2,
        Jpeg = 3,
        Jpeg2K = 4,
        Png = 5
    }


    /// <summary>
    /// Sequential layout maps the fields in declared order onto the unmanaged structure, so
    /// reordering or retyping them changes that layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct IrisImage
    {
        public IntPtr pixels;
        public int Width;  // width of Iris image region
        public int Height; // height of Iris image region
        public int ImageLength;

        public ushort ImageFormat;

        public short Rotation;

        public ushort ExpectedIrisDiameter;

        public byte Eye;

        public byte Quality;
        public byte BppPerColor; // Bits Per Pixel per Color Channel 



    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FingerprintImage
    {
        public IntPtr pixels;
        public Int32 Width;
        public Int32 Height;
        public Int32 ImageLength;
        /// <summary>
        /// Occupies one byte in the struct because Compression is declared over byte.
        /// </summary>
        public Compression Compression;
        public byte Quality;
        public byte FingerPosition;
    }
}
