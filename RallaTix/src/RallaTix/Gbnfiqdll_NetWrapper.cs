using System;
using System.Runtime.InteropServices;

namespace RallaTix
{
    /// <summary>
    /// Pack = 1 lays the four ints and the double out with no padding, 24 bytes per descriptor; the
    /// native side must use the same layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ALBEVIO_MINUTIA_DESCRIPTOR
    {
        public Int32 x;
        public Int32 y;
        public Int32 direction;
        public Int32 type;
        public double reliability;
    };

    /// <summary>
    /// With Pack = 1 this struct is 1000 * 24 + 4 = 24004 bytes, the list inline followed by the
    /// count.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ALBEVIO_MINUTIAE_INFO
    {
        // ALBEVIO_MINUTIA_DESCRIPTOR MinutiaeList[ALBEVIO_MAX_MINUTIAE]

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = ALBEVIO_Constants.ALBEVIO_MAX_MINUTIAE)]
        public ALBEVIO_MINUTIA_DESCRIPTOR[] MinutiaeList;

        /// <summary>
        /// Count of valid entries in MinutiaeList set by the native call; entries past it are not
        /// meaningful.
        /// </summary>
        public Int32 MinutiaeNumber;
    }

    public class Gbnfiqdll_NetWrapper
    {
        /*******************************************************************/
        /* Function: ALBEVIO_GetImageQuality                                */ 
        /* Description: analyzes the given input fingerprint image, and    */ 
        /* extracts minutiae, which are used to compute the NIST's MINDTCT */
        /* quality score               											*/
        /*******************************************************************/
        /* INPUT PARAMETERS: (1) ImagePtr: an IntPtr variable containing    */
        /*							the address of the image                */
        /*					 (2) ImageWidth: the image width in pixels      */
        /*					 (3) ImageHeight: the image height in pixels	*/
        /*                   (4) ImageQuality */
        /*                   (5) MinutiaeInfo */
        /*******************************************************************/
        /* OUTPUT PARAMETERS: None                                         */
        /*******************************************************************/
        /* RETURN VALUE: Above ALBEVIO_Constants for error codes */
        /*******************************************************************/
        [DllImport("ALBEVIO.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ALBEVIO_GetImageQuality(IntPtr ImagePtr, 
                                                        Int32 ImageWidth, 
                                                        Int32 ImageHeight, 
                                                        out Int32 ImageQuality, 
                                                        ref ALBEVIO_MINUTIAE_INFO MinutiaeInfo);

        /// <summary>
        /// Fills four version bytes, joined by the caller as "a.b.c.d".
        /// </summary>
        [DllImport("ALBEVIO.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void ALBEVIO_GetVersion(out Byte VersionField1,
                                             out Byte VersionField2,
                                             out Byte VersionField3,
                                             out Byte VersionField4);
    }
} //namespace
