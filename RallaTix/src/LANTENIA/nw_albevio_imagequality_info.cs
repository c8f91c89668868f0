/*
 * Computes a fingerprint image quality score and a minutiae list by passing a managed byte frame
 * to the native ALBEVIO library. Input comes from the constructor or SetInput, both of which
 * reject null, and is kept until NW_GBNFIQ_GetImageQuality reads it. That method copies the frame
 * into unmanaged memory and preallocates the fixed-size minutiae buffer that the native struct
 * layout expects. It frees the copy after the call, turns a nonzero return code into an exception
 * and converts the filled descriptors into NW_LFS_MINUTIA objects.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using RallaTix;
using LFS_NET_WRAPPER;

namespace LANTENIA
{
    public class NW_GBNFIQ_ImageQuality_Info_InputData
    {
        public Byte[] Frame;
        public Int32 Width;
        public Int32 Height;
    }

    public class NW_GBNFIQ_ImageQuality_Info_OutputData
    {
        public Int32 NFIQ_Quality;
        public List<NW_LFS_MINUTIA> MinInfo;
    }

    public class NW_GBNFIQ_ImageQuality_Info
    {
        /// <summary>
        /// Current input; SetInput replaces it, so later quality calls use the newest frame.
        /// </summary>
        NW_GBNFIQ_ImageQuality_Info_InputData Inp;

        #region Constructor
        public NW_GBNFIQ_ImageQuality_Info(NW_GBNFIQ_ImageQuality_Info_InputData InputData)
        {
            if (InputData == null)
            {
                throw new Exception("NW_ALBEVIO_ImageQuality_Info constructor: parameter InputData cannot be null");
            }

            Inp = InputData;
        }

        public void SetInput(NW_GBNFIQ_ImageQuality_Info_InputData InputData)
        {
            if (InputData == null)
            {
                throw new Exception("NW_ALBEVIO_ImageQuality_Info constructor: parameter InputData cannot be null");
            }

            Inp = InputData;
        }
        #endregion

        public string NW_ALBEVIO_GetVersion()
        {
            Byte v1, v2, v3, v4;
            Gbnfiqdll_NetWrapper.ALBEVIO_GetVersion(out v1, out v2, out v3, out v4);
            return v1.ToString() + "." + v2.ToString() + "." + v3.ToString() + "." + v4.ToString();
        }

        public NW_GBNFIQ_ImageQuality_Info_OutputData NW_GBNFIQ_GetImageQuality()
        {
            if (Inp == null || Inp.Frame == null)
            {
                throw new Exception("NW_ALBEVIO_ImageQuality_Info NW_ALBEVIO_GetImageQuality(): input data is null, try setting it again");
            }

            // The native call takes a raw pointer, so the frame is copied into unmanaged memory
            // first.
            IntPtr ImagePtr = Marshal.AllocHGlobal(Inp.Frame.Length);

            if (ImagePtr == IntPtr.Zero)
            {
                throw new Exception("NW_ALBEVIO_ImageQuality_Info NW_ALBEVIO_GetImageQuality(): not enough memory");
            }

            Marshal.Copy(Inp.Frame, 0, ImagePtr, Inp.Frame.Length);

            Int32 ImageQuality;
            ALBEVIO_MINUTIAE_INFO MinutiaeInfo = new ALBEVIO_MINUTIAE_INFO();
            // The marshaler sends MinutiaeList as a ByValArray of ALBEVIO_MAX_MINUTIAE (1000)
            // entries, so the managed array is sized to that full count before the call.
            MinutiaeInfo.MinutiaeList = new ALBEVIO_MINUTIA_DESCRIPTOR[ALBEVIO_Constants.ALBEVIO_MAX_MINUTIAE];    // array alloc, ALBEVIO_MINUTIA_DESCRIPTOR array <=> array di struct
            for (int i = 0; i < ALBEVIO_Constants.ALBEVIO_MAX_MINUTIAE; i++)
            {
                MinutiaeInfo.MinutiaeList[i] = new ALBEVIO_MINUTIA_DESCRIPTOR();
            }

            Int32 Res;
            try
            {
                Res = Gbnfiqdll_NetWrapper.ALBEVIO_GetImageQuality(ImagePtr, Inp.Width, Inp.Height, out ImageQuality, ref MinutiaeInfo);
            }
            finally
            {
                // Runs even if the native call throws, so the unmanaged copy of the frame is
                // released in every case.
                Marshal.FreeHGlobal(ImagePtr);
            }

            // Checked only after the buffer is freed; codes such as ALBEVIO_EMPTY_IMG (1) or
            // ALBEVIO_TOO_FEW_MINUTIAE (2) surface as an exception carrying the number.
            if (Res != ALBEVIO_Constants.ALBEVIO_NO_ERROR)
            {
                throw new Exception("NW_ALBEVIO_ImageQuality_Info NW_ALBEVIO_GetImageQuality(): low level function error " + Res);
            }

            // output create
            NW_GBNFIQ_ImageQuality_Info_OutputData OutputData = new NW_GBNFIQ_ImageQuality_Info_OutputData();
            OutputData.NFIQ_Quality = ImageQuality;
            OutputData.MinInfo = new List<NW_LFS_MINUTIA>();

            // Only the first MinutiaeNumber descriptors are converted: with 37 reported, 37
            // minutiae are returned and the other slots are ignored. Reliability is passed before
            // type, unlike their order in the descriptor.
            for (int i = 0; i < MinutiaeInfo.MinutiaeNumber; i++)
            {
                NW_LFS_MINUTIA M = new NW_LFS_MINUTIA(MinutiaeInfo.MinutiaeList[i].x, 
                                                     MinutiaeInfo.MinutiaeList[i].y, 
                                                     MinutiaeInfo.MinutiaeList[i].direction, 
                                                     MinutiaeInfo.MinutiaeList[i].reliability, 
                                                     MinutiaeInfo.MinutiaeList[i].type);

                // not enough memory check
                if (M == null)
                {
                    throw new Exception("NW_ALBEVIO_ImageQuality_Info NW_ALBEVIO_GetImageQuality(): not enough memory");
                }

                OutputData.MinInfo.Add(M);
            }
    
            return OutputData;
        }
    } // class
} // namespace
