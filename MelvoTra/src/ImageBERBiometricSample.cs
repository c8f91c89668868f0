/*
 * Pairs a format string with a raw byte array, exposed through get/set properties that store and
 * return values unchanged.
 */
namespace MelvoTra
{
    class ImageBERBiometricSample
    {
        private string objectFormat;
        public string Format
        {
            get { return objectFormat; }
            set { objectFormat = value; }
        }

        /// <summary>
        /// Data hands out this same array reference, so callers share its contents.
        /// </summary>
        private byte[] objectData;
        public byte[] Data
        {
            get { return objectData; }
            set { objectData = value; }
        }
    }
}
