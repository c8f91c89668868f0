/*
 * Image compression choices stored as a byte, numbered from Uncompressed = 0 to Png = 5.
 */
namespace MelvoTra
{
    public enum Compression : byte
    {
        Uncompressed,
        UncompressedPacked,
        Wsq,
        Jpeg,
        Jpeg2K,
        Png
    };
}
