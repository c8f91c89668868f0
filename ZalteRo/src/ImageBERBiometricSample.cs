/*
 * Holds a format string and a byte array as an image biometric sample, exposing both through plain
 * properties without checks.
 */
namespace ZalteRo
{
    internal class ImageBERBiometricSample
    {
        private string format;
        private byte[] data;

        public string Format
        {
            get
            {
                return format;
            }
            set
            {
                format = value;
            }
        }
        /// <summary>
        /// Data keeps the caller's array reference rather than a copy, so later edits to that array
        /// show through.
        /// </summary>
        public byte[] Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
            }
        }
    }
}
