/*
 * Handles scanner events from the JALBELIX SDK during fingerprint capture and turns each frame
 * into an ISO record kept in static state on ZalteRo and CaptureGlobals. Both callbacks have the
 * same shape: SDK error codes come first, then the indicator LEDs are set from the diagnostic
 * stored by the previous frame, then the event code picks the work. Live frames update contrast
 * and a fair-frame count, and in the multi-finger callback they run segmentation, which can stop
 * the capture. The finalize event builds the final record with a quality score derived from NFIQ
 * and marks the acquisition ended. ResetCaptureGlobals clears the state the callbacks carry
 * between events, while GetNFIQQuality and GetLedMaskFromSlapName supply quality scores and LED
 * masks.
 */
using System;
using System.Collections.Generic;
using JALBELIX;
using JALBELIX_Defines = JALBELIX.JALBELIX_WrapperDefines;
using MelvoTra;
using GBFINIMG_NET_WRAPPER;
using LANTENIA;
using System.Drawing;

namespace ZalteRo
{
    /// <summary>
    /// Has only static members and keeps no state of its own: every value the callbacks read or
    /// write lives in static fields of CaptureGlobals or ZalteRo.
    /// </summary>
    public class CaptureUtils
    {
      
        /// <summary>
        /// This is the scanner event callback for multi-finger capture. Error codes are handled
        /// first and return early. Frame events then update the shared state in CaptureGlobals and
        /// ZalteRo: the current frame, the ISO record, the contrast, the fair frame count and the
        /// stored diagnostic. Capture stops once segmentation shows that the needed fingers are
        /// present.
        /// </summary>
        public static int AcquisitionCallback(uint OccurredEventCode, int GetFrameErrorCode, uint EventInfo, byte[] FramePtr, int FrameSizeX, int FrameSizeY, double CurrentFrameRate, double NominalFrameRate, uint GB_Diagnostic, IntPtr UserDefinedParameters)
        {
            // Any exception from the SDK calls, the ISO builder or segmentation is caught at the
            // end, where acquisition is stopped, the message is logged and 0 is returned instead
            // of 1.
            try
            {
                // A nonzero GetFrameErrorCode means the call carries no usable frame, so the event
                // code and frame data are ignored and the method returns after the error switch.
                if (GetFrameErrorCode != 0)
                {
                    // The code is kept in CaptureGlobals.LastErrorCode, where it stays until the
                    // next error or a call to ResetCaptureGlobals.
                    CaptureGlobals.LastErrorCode = GetFrameErrorCode;
                    string ErrorString = "";

                    // Most cases only set the ErrorString label; only the two USB error cases
                    // change program state.
                    switch (CaptureGlobals.LastErrorCode)
                    {
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_ACQUISITION_ALREADY_STARTED:
                            ErrorString = "ERROR_CODE_ACQUISITION_ALREADY_STARTED";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_ACQUISITION_THREAD:
                            ErrorString = "ERROR_CODE_ACQUISITION_THREAD";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_CURRENT_DEV_NOT_SET:
                            ErrorString = "ERROR_CODE_CURRENT_DEV_NOT_SET";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_DEVICE_NOT_FOUND:
                            ErrorString = "ERROR_CODE_DEVICE_NOT_FOUND";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_DEVICE_NOT_RESPONDING:
                            ErrorString = "ERROR_CODE_DEVICE_NOT_RESPONDING";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_EXCEPTION:
                            ErrorString = "ERROR_CODE_EXCEPTION";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_FEATURE_NOT_SUPPORTED:
                            ErrorString = "ERROR_CODE_FEATURE_NOT_SUPPORTED";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_GENERIC:
                            ErrorString = "ERROR_CODE_GENERIC";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_INTERNAL:
                            ErrorString = "ERROR_CODE_INTERNAL";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_MEMORY_ALLOCATION:
                            ErrorString = "ERROR_CODE_MEMORY_ALLOCATION";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_METHOD_NOT_SUPPORTED:
                            ErrorString = "ERROR_CODE_METHOD_NOT_SUPPORTED";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_OBJECT_TYPE_NOT_SUPPORTED:
                            ErrorString = "ERROR_CODE_OBJECT_TYPE_NOT_SUPPORTED";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_PARAMETER:
                            ErrorString = "ERROR_CODE_PARAMETER";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_SCAN_AREA_NOT_SUPPORTED:
                            ErrorString = "ERROR_CODE_SCAN_AREA_NOT_SUPPORTED";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_SCANNER_COMMUNICATION:
                            ErrorString = "ERROR_CODE_SCANNER_COMMUNICATION";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_SCANNER_NOT_CONFIGURED:
                            ErrorString = "ERROR_CODE_SCANNER_NOT_CONFIGURED";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_SPECIFIC_DLL_NOT_LOADED:
                            ErrorString = "ERROR_CODE_SPECIFIC_DLL_NOT_LOADED";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_UNAVAILABLE_OPTION:
                            ErrorString = "ERROR_CODE_UNAVAILABLE_OPTION";
                            break;
                        // A USB driver failure stops acquisition, clears the fair count, writes a
                        // removal request for the current RequestID and sends it to the server,
                        // clears the arrival and in-process flags, then searches again for
                        // attached devices. The request is created before ComWithServer gets its
                        // path, which is the application base directory plus RemovalRequest.xml.
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_USB_DRIVER:
                            JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                            CaptureGlobals.FairCount = 0;
                            ZalteRo.objXmlOpr.CreateRemovalRequest(ZalteRo.RequestID);
                            ZalteRo.ComWithServer(false, AppDomain.CurrentDomain.BaseDirectory + "RemovalRequest.xml");
                            ZalteRo.IsArrivalSent = false;
                            ZalteRo.IsAcquisitionInProcess = false;
                            // Device discovery runs last, after IsArrivalSent and
                            // IsAcquisitionInProcess are already false.
                            ZalteRo.FindAttachedDevices();
                            ErrorString = "ERROR_CODE_USB_DRIVER";
                            break;
                        // Same teardown as the USB driver case, in the same order, for a failure
                        // in the USB thread.
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_USB_THREAD:
                            JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                            CaptureGlobals.FairCount = 0;
                            ZalteRo.objXmlOpr.CreateRemovalRequest(ZalteRo.RequestID);
                            ZalteRo.ComWithServer(false, AppDomain.CurrentDomain.BaseDirectory + "RemovalRequest.xml");
                            ZalteRo.IsArrivalSent = false;
                            ZalteRo.IsAcquisitionInProcess = false;
                            ZalteRo.FindAttachedDevices();
                            ErrorString = "ERROR_CODE_USB_THREAD";
                            break;
                        // Error codes not listed above fall through with no label and no change to
                        // any state.
                        default:
                            break;
                    }
                   
                    // Every frame error returns 1, including unknown codes, which is the same
                    // value a normal event returns.
                    return 1;
                }

                // The LED state is chosen from the diagnostic saved by the previous frame event,
                // not from this call's GB_Diagnostic, because LastDiagnosticValue is only written
                // near the end of the frame and finalize branches.
                if (CaptureGlobals.LastDiagnosticValue != 0)
                {
                    // An exact match with the correct-frame diagnostic clears the fair count and
                    // turns the indicators on; any other nonzero diagnostic leaves both the LEDs
                    // and the count as they are.
                    if (CaptureGlobals.LastDiagnosticValue == JALBELIX_Defines.JALBELIX_DIAG_CORRECT_FRAME)//if frame is correct
                    {
                        CaptureGlobals.FairCount = 0;
                        
                           // The LEDs switched are those in ZalteRo.CurrentLedMask, for all UI
                           // object types.
                           JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_SetFingerIndicatorVUIState(ZalteRo.CurrentLedMask, JALBELIX_Defines.JALBELIX_OBJECT_TYPE_FOR_FIELD_LED_STATES.JALBELIX_UI_OBJECT_TYPES_ALL, true);

                    }
                }
                else if(OccurredEventCode!=JALBELIX_Defines.JALBELIX_EVENT_CODE_FINALIZE_ACQUISITION)
                {

                    // With no stored diagnostic the indicators are turned off, except on the
                    // finalize event, which leaves them as they were.
                    JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_SetFingerIndicatorVUIState(ZalteRo.CurrentLedMask, JALBELIX_Defines.JALBELIX_OBJECT_TYPE_FOR_FIELD_LED_STATES.JALBELIX_UI_OBJECT_TYPES_ALL, false);
                }
                // Only the frame-acquired and finalize events do any work; the fingerprint
                // present, on platen, error and removed cases are empty and reach the final return
                // of 1.
                switch (OccurredEventCode)
                {
                    case JALBELIX_Defines.JALBELIX_EVENT_CODE_FINGERPRINT_PRESENT:
                        {

                        }
                        break;
                    case JALBELIX_Defines.JALBELIX_EVENT_CODE_FINGERPRINT_ON_PLATEN: //Not compulsory
                        {

                        }
                        break;
                    case JALBELIX_Defines.JALBELIX_EVENT_CODE_FRAME_ACQUIRED: //Fingerprint data event
                        {
                            // A nonzero diagnostic from the SDK for this frame turns auto-capture
                            // blocking and LED blinking on; a zero diagnostic turns both off.
                            if (GB_Diagnostic != 0)
                            {
                                JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_SetAutoCaptureBlocking(true);
                                JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_VUI_LED_BlinkDuringAcquisition(1);
                            }
                            else
                            {
                                JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_SetAutoCaptureBlocking(false);
                                JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_VUI_LED_BlinkDuringAcquisition(0);
                            }
                            // FrameNumber counts every frame event since the last
                            // ResetCaptureGlobals.
                            CaptureGlobals.FrameNumber++;
                            // A new buffer of FrameSizeX * FrameSizeY bytes is made for each
                            // frame, so any older reference to CurrentFrame keeps the previous
                            // pixels. ImageFinalization runs on FramePtr before the copy, so the
                            // stored frame is the finalized image. If FramePtr holds more bytes
                            // than the buffer, CopyTo throws and the catch stops acquisition.
                            ZalteRo.CurrentFrame = new byte[FrameSizeX * FrameSizeY];
                            JALBELIX_LibraryFunctions.JALBELIX_EndAcquisitionRoutines.JALBELIX_ImageFinalization(FramePtr);
                            if (ZalteRo.CurrentFrame != null)
                            {
                                FramePtr.CopyTo(ZalteRo.CurrentFrame, 0);
                            }

                            // Live frames are wrapped with quality 0; an NFIQ-based quality is
                            // only computed on the finalize event.
                            ZalteRo.LastFrame = ImageISOData.GetISOData(ZalteRo.CurrentFrame, FrameSizeX, FrameSizeY, ZalteRo.FingerPosition, 0);
                            // The record counts as complete only when its length is the pixel
                            // count plus 46. For a 400 by 500 frame that is 200046 bytes, and any
                            // other length leaves SendVideo false.
                            if (ZalteRo.LastFrame.Length == FrameSizeX * FrameSizeY + 46)
                            {
                                ZalteRo.SendVideo = true;
                            }
                            else
                            {
                                ZalteRo.SendVideo = false;
                            }

                            // Contrast is written straight into CaptureGlobals.ImageContrast
                            // through the out parameter, and the fair test further down reads it
                            // from there.
                            int retVal = JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_GetFingerprintContrast(out CaptureGlobals.ImageContrast);
                            // An SDK failure stops acquisition and records the code, but the
                            // callback still returns JALBELIX_CODE_OK rather than 1, and the rest
                            // of the frame handling is skipped.
                            if (retVal != JALBELIX_Defines.JALBELIX_CODE_OK)
                            {
                                JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                                CaptureGlobals.LastErrorCode = retVal;
                                return JALBELIX_Defines.JALBELIX_CODE_OK;
                            }

                            uint FingerprintImageSize = 0;
                            // This result stays in a local variable; a failing call stops
                            // acquisition and returns early, the same way as the contrast read.
                            retVal = JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_GetFingerprintSize(out FingerprintImageSize);
                            if (retVal != JALBELIX_Defines.JALBELIX_CODE_OK)
                            {
                                JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                                CaptureGlobals.LastErrorCode = retVal;
                                return JALBELIX_Defines.JALBELIX_CODE_OK;
                            }
                            // xcount goes up only for frames whose contrast and size reads both
                            // succeed.
                            ZalteRo.xcount++;
                            // While the acquisition has not ended and isstreamingon is zero or
                            // below, the frame is not scored: acquisition stops, RepeatAcquisition
                            // is cleared and LastDiagnosticValue keeps its old value. Once
                            // AcquisitionEnded is true, or while streaming is on, frames go on to
                            // scoring.
                            if (!CaptureGlobals.AcquisitionEnded && ZalteRo.isstreamingon <= 0)
                            {
                                JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                                ZalteRo.RepeatAcquisition = false;
                            }
                            else
                            {
                                // A frame is fair when its contrast reaches ZalteRo.Contrast. With
                                // Contrast set to 60, for example, a contrast of 60 or 65 counts,
                                // while 59 resets the count to 0.
                                if (CaptureGlobals.ImageContrast >= ZalteRo.Contrast)//means image is fair now
                                {
                                    CaptureGlobals.FairCount++;
                                }
                                else
                                {
                                    CaptureGlobals.FairCount = 0;
                                }
                                // The threshold is 1, so a single fair frame is enough to start
                                // segmentation.
                                if (CaptureGlobals.FairCount >= 1)
                                {
                                    // Segmentation runs only while some objects are still missing.
                                    // The frame is processed with its own FrameSizeX and FrameSizeY.
                                    if (ZalteRo.MissingObjectCount!=0)
                                    {
                                        
                                        ZalteRo.objInputImg = new NW_GBFINIMG_InputData(ZalteRo.CurrentFrame, (uint)FrameSizeX, (uint)FrameSizeY, ZalteRo.ObjToComp, null, 0, (uint)FrameSizeX, (uint)FrameSizeY);
                                        // Segmentation works on CurrentFrame with the object type
                                        // in ObjToComp, and its outcome is read from
                                        // OutputAfterProcess.Diag on the object just built.
                                        ZalteRo.objProcessImg = new NW_GBFINIMG_ProcessImage(ZalteRo.objInputImg);
                                        // With exactly one object missing, acquisition stops when
                                        // segmentation reports an incomplete slap.
                                        if (ZalteRo.MissingObjectCount == 1)
                                        {                                               
                                            if (ZalteRo.objProcessImg.OutputAfterProcess.Diag.NW_GBFINIMG_SEGMENTATION_FAIL_INCOMPLETE_SLAP)
                                            {

                                                JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                                            }
                                        }
                                        else
                                        {
                                            // With any other nonzero missing count, acquisition
                                            // stops only when segmentation reports no diagnostic,
                                            // because the test above uses != 0 rather than > 0.
                                            if (ZalteRo.objProcessImg.OutputAfterProcess.Diag.NW_GBFINIMG_NET_WRAPPER_NO_DIAG)
                                            {

                                                JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                                            }

                                        }

                                        // The count is cleared after each segmentation run, so the
                                        // next fair frame starts another run. Both processing
                                        // objects are dropped so that no later frame reuses them.
                                        CaptureGlobals.FairCount = 0;
                                        ZalteRo.objInputImg = null;
                                        ZalteRo.objProcessImg = null;
                                    }

                                }

                                // This second size read is the one that is stored in
                                // CaptureGlobals.ImageSize.
                                retVal = JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_GetFingerprintSize(out CaptureGlobals.ImageSize);
                                if (retVal != JALBELIX_Defines.JALBELIX_CODE_OK)
                                {
                                    JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                                    CaptureGlobals.LastErrorCode = retVal;
                                    return JALBELIX_Defines.JALBELIX_CODE_OK;
                                }

                                // Storing this frame's diagnostic here is what drives the LED
                                // choice at the top of the next callback.
                                CaptureGlobals.LastDiagnosticValue = GB_Diagnostic;
                            }
                        }
                        break;
                    case JALBELIX_Defines.JALBELIX_EVENT_CODE_ERROR: //Error event
                        {

                        }
                        break;
                    // The finalize event carries the last image of the capture and runs even after
                    // live frames have stopped the acquisition.
                    case JALBELIX_Defines.JALBELIX_EVENT_CODE_FINALIZE_ACQUISITION: //Final image event
                        {
                            // Live video ends here, so SendVideo is cleared before the final
                            // sample is built.
                            ZalteRo.SendVideo = false;
                            ZalteRo.CurrentFrame = new byte[FrameSizeX * FrameSizeY];
                            JALBELIX_LibraryFunctions.JALBELIX_EndAcquisitionRoutines.JALBELIX_ImageFinalization(FramePtr);
                            if (ZalteRo.CurrentFrame != null)
                            {
                                FramePtr.CopyTo(ZalteRo.CurrentFrame, 0);
                            }

                            // NFIQ runs on FramePtr after finalization, which holds the same bytes
                            // that were just copied to CurrentFrame.
                            int iNFIQ = GetNFIQQuality(FramePtr, FrameSizeX, FrameSizeY);
                            int ISOQ = 0;
                            // NFIQ classes 1 to 5 map to scores 100 down to 20 in steps of 20. Any
                            // other result, including 255 from a failed NFIQ call, leaves ISOQ at
                            // 0. For example, iNFIQ 2 gives 80.
                            switch (iNFIQ)
                            {
                                case 1: ISOQ = 100; break;
                                case 2: ISOQ = 80; break;
                                case 3: ISOQ = 60; break;
                                case 4: ISOQ = 40; break;
                                case 5: ISOQ = 20; break;
                            }

                            // The final record carries the mapped quality, unlike live frames,
                            // which always use 0.
                            ZalteRo.LastFrame = ImageISOData.GetISOData(ZalteRo.CurrentFrame, FrameSizeX, FrameSizeY, ZalteRo.FingerPosition, ISOQ);
                            // SendSample uses the same length test as SendVideo, the pixel count
                            // plus 46.
                            if (ZalteRo.LastFrame.Length == FrameSizeX * FrameSizeY + 46)
                            {
                                ZalteRo.SendSample = true;
                            }
                            else
                            {
                                ZalteRo.SendSample = false;
                            }
                            // These flags are set once the final record stands, since the capture
                            // is then reported complete and its sample fetched, and before the
                            // contrast and size reads. A failure in those reads still leaves the
                            // acquisition marked as ended.
                            CaptureGlobals.AcquisitionEnded = true;
                            // Of the two callbacks, only the multi-finger one clears AcqStarted on
                            // finalize.
                            ZalteRo.AcqStarted = false;

                            // The diagnostic is stored both before and after the contrast and size
                            // reads, so it is set even when one of those reads fails and returns
                            // early.
                            CaptureGlobals.LastDiagnosticValue = GB_Diagnostic;
                            int retVal = JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_GetFingerprintContrast(out CaptureGlobals.ImageContrast);
                            if (retVal != JALBELIX_Defines.JALBELIX_CODE_OK)
                            {
                                JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                                CaptureGlobals.LastErrorCode = retVal;
                                return JALBELIX_Defines.JALBELIX_CODE_OK;
                            }

                            retVal = JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_GetFingerprintSize(out CaptureGlobals.ImageSize);
                            if (retVal != JALBELIX_Defines.JALBELIX_CODE_OK)
                            {
                                JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                                CaptureGlobals.LastErrorCode = retVal;
                                return JALBELIX_Defines.JALBELIX_CODE_OK;
                            }


                            CaptureGlobals.LastDiagnosticValue = GB_Diagnostic;
                        }
                        break;
                    // Finger removal needs no handling here and falls through to the return of 1.
                    case JALBELIX_Defines.JALBELIX_EVENT_CODE_FINGERPRINT_REMOVED:
                        {
                        }
                        break;
                }
                // Normal handling of any event, handled or ignored, returns 1.
                return 1;
            }
            catch (Exception ex)
            {
                // The exception message goes to ZalteRo.Logs after acquisition is stopped, and 0
                // is the only return value that marks an exception.
                JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                ZalteRo.Logs.AddErrorLog("Exception in acquisitioncallback: " + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Sets every CaptureGlobals field the callbacks carry between events back to zero or
        /// false. If these values were left over from an earlier capture, AcquisitionEnded being
        /// true would let frames be scored even with streaming off, and a stored diagnostic would
        /// set the LEDs on the first frame.
        /// </summary>
        public static void ResetCaptureGlobals()
        {
            CaptureGlobals.AcquisitionEnded = false;
            CaptureGlobals.FrameNumber = 0;
            CaptureGlobals.ImageContrast = 0;
            CaptureGlobals.ImageSize = 0;
            CaptureGlobals.LastDiagnosticValue = 0;
            CaptureGlobals.LastErrorCode = 0;
            // The finger and slap selection fields are cleared here as well, although the
            // callbacks in this class do not read them.
            CaptureGlobals.CurrentFinger = 0;
            CaptureGlobals.Current3Slap = 0;
            CaptureGlobals.Current2Slap = 0;
            CaptureGlobals.CurrentObjectIsASlap3 = false;
            CaptureGlobals.CurrentObjectIsASlap2 = false;
            CaptureGlobals.FairCount = 0;
        }

        /// <summary>
        /// Returns the shared CaptureGlobals.CurrentScanedObject array for any FingerName that is
        /// passed, so callers get a reference to that array rather than a new one.
        /// </summary>
        public static byte[] GetStorageArrayFromFingerName(uint FingerName)
        {           
            return CaptureGlobals.CurrentScanedObject;
        }

        /// <summary>
        /// Like the finger version, ignores SlapName and returns the same CurrentScanedObject
        /// array, so both methods point at one buffer.
        /// </summary>
        public static byte[] GetStorageArrayFromSlapName(uint SlapName)
        {
            return CaptureGlobals.CurrentScanedObject;
        }

        /// <summary>
        /// Maps a slap code to a fixed LED bit mask, for example code 2 gives 0x2C0. Any code
        /// outside the listed cases returns 0x00, an empty mask.
        /// </summary>
        public static uint GetLedMaskFromSlapName(uint SlapName)
        {
            switch (SlapName)
            {
                // The cases are listed out of numeric order, so look a code up by its value, not
                // by its position.
                case 2 /*GBFINIMG_SLAP3_LEFT_HAND*/: return 0x2C0 /*JALBELIX_GBLIXIR2_LED_L_SLAP3_DISPLAY_MASK*/;
                case 1 /*GBFINIMG_SLAP2_LEFT_HAND*/: return 0x1C0 /*JALBELIX_GBLIXIR2_LED_L_SLAP2_DISPLAY_MASK*/;
                case 3 /*GBFINIMG_SLAP3_RIGHT_HAND*/: return 0x340 /*JALBELIX_GBLIXIR2_LED_R_SLAP3_DISPLAY_MASK*/;
                case 4 /*GBFINIMG_SLAP2_RIGHT_HAND*/: return 0x380 /*JALBELIX_GBLIXIR2_LED_R_SLAP2_DISPLAY_MASK*/;
                case 6 /*GBFINIMG_SLAP4_LEFT_HAND*/: return 0x016 /*JALBELIX_GBLIXIR2_LED_L_IND1_MASK |JALBELIX_GBLIXIR2_LED_L_IND2_MASK |JALBELIX_GBLIXIR2_LED_L_IND3_MASK |JALBELIX_GBLIXIR2_LED_L_IND4_MASK*/;
                case 5 /*GBFINIMG_SLAP4_RIGHT_HAND*/: return 0x00E /*JALBELIX_GBLIXIR2_LED_R_IND1_MASK |JALBELIX_GBLIXIR2_LED_R_IND2_MASK |JALBELIX_GBLIXIR2_LED_R_IND3_MASK |JALBELIX_GBLIXIR2_LED_R_IND4_MASK*/;
                case 7 /*GBFINIMG_SLAP5_THUMBS*/: return 0x01A /*JALBELIX_GBLIXIR2_LED_L_THUMB_MASK |JALBELIX_GBLIXIR2_LED_L_IND2_MASK |JALBELIX_GBLIXIR2_LED_R_IND2_MASK |JALBELIX_GBLIXIR2_LED_R_THUMB_MASK*/;
                case 8 /*GBFINIMG_FLAT_FOUR_FINGER_AND_THUMBS*/: return 0x01C;
                case 11 /*GBFINIMG_ROLL_SLAP3_LEFT_HAND*/: return 0x240 /*JALBELIX_GBLIXIR2_LED_L_SLAP3_ROLL_MASK*/;
                case 9 /*GBFINIMG_ROLL_SLAP2_LEFT_HAND*/: return 0x0C0/*JALBELIX_GBLIXIR2_LED_L_SLAP2_ROLL_MASK*/;
                case 10 /*GBFINIMG_ROLL_THREE_LEFT_HAND*/: return 0x140/*JALBELIX_GBLIXIR2_LED_L_3_ROLL_MASK*/;
                case 13 /*GBFINIMG_ROLL_SLAP3_RIGHT_HAND*/: return 0x280 /*JALBELIX_GBLIXIR2_LED_R_SLAP3_ROLL_MASK*/;
                case 12 /*GBFINIMG_ROLL_SLAP2_RIGHT_HAND*/: return 0x180 /*JALBELIX_GBLIXIR2_LED_R_SLAP2_ROLL_MASK*/;
                case 14 /*GBFINIMG_ROLL_THREE_RIGHT_HAND*/: return 0x300 /*JALBELIX_GBLIXIR2_LED_R_3_ROLL_MASK*/;
                case 17 /*GBFINIMG_ROLL_SLAP4_LEFT_HAND*/: return 0x012 /*JALBELIX_GBLIXIR2_LED_L_RLI_RLM_RLR_RLL_MASK*/;
                case 15 /*GBFINIMG_ROLL_PAIR12_LEFT_HAND*/: return 0x006;
                case 16 /*GBFINIMG_ROLL_PAIR23_LEFT_HAND*/: return 0x00A;
                case 19 /*GBFINIMG_ROLL_SLAP4_RIGHT_HAND*/: return 0x014 /*JALBELIX_GBLIXIR2_LED_R_RLI_RLM_RLR_RLL_MASK*/;
                case 18 /*GBFINIMG_ROLL_PAIR12_RIGHT_HAND*/: return 0x00C;
                case 20 /*GBFINIMG_ROLL_PAIR23_PAIR34_RIGHT_HAND*/: return 0x018;
                default: return 0x00;
            }
        }

        /// <summary>
        /// Runs the NFIQ quality check on a raw frame of SizeX by SizeY pixels and returns the NFIQ
        /// class from the output, or 255 on failure.
        /// </summary>
        public static int GetNFIQQuality(byte[] Frame, int SizeX, int SizeY)
        {
            try
            {
                // Frame, Width and Height are set on the input object before the quality object is
                // built from it.
                NW_GBNFIQ_ImageQuality_Info_InputData InputData = new NW_GBNFIQ_ImageQuality_Info_InputData();
                InputData.Frame = Frame;
                InputData.Width = SizeX;
                InputData.Height = SizeY;

                NW_GBNFIQ_ImageQuality_Info Result = new NW_GBNFIQ_ImageQuality_Info(InputData);
                // The quality value comes from calling NW_GBNFIQ_GetImageQuality on the object
                // that was just built.
                NW_GBNFIQ_ImageQuality_Info_OutputData Output = Result.NW_GBNFIQ_GetImageQuality();

                return Output.NFIQ_Quality;
            }
            catch (Exception)
            {
                // Any exception returns 255, which the callers' mapping turns into quality 0, the
                // same as an unknown class.
                return 255;
            }
        }

        /// <summary>
        /// Single-finger version of AcquisitionCallback with the same error, LED and event flow. It
        /// differs in that it prints errors, diagnostics, contrast and size to the console, always
        /// turns auto-capture blocking off, runs no segmentation, leaves AcqStarted unchanged on
        /// finalize and does not log exceptions.
        /// </summary>
        public static int AcquisitionCallbackSingleFing(uint OccurredEventCode, int GetFrameErrorCode, uint EventInfo, byte[] FramePtr, int FrameSizeX, int FrameSizeY, double CurrentFrameRate, double NominalFrameRate, uint GB_Diagnostic, IntPtr UserDefinedParameters)
        {
            try
            {
                // Frame errors are handled as in the multi-finger callback, and the label is then
                // printed; an unknown code prints an empty label between the dashes.
                if (GetFrameErrorCode != 0)
                {
                    CaptureGlobals.LastErrorCode = GetFrameErrorCode;
                    string ErrorString = "";

                    switch (CaptureGlobals.LastErrorCode)
                    {
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_ACQUISITION_ALREADY_STARTED:
                            ErrorString = "ERROR_CODE_ACQUISITION_ALREADY_STARTED";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_ACQUISITION_THREAD:
                            ErrorString = "ERROR_CODE_ACQUISITION_THREAD";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_CURRENT_DEV_NOT_SET:
                            ErrorString = "ERROR_CODE_CURRENT_DEV_NOT_SET";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_DEVICE_NOT_FOUND:
                            ErrorString = "ERROR_CODE_DEVICE_NOT_FOUND";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_DEVICE_NOT_RESPONDING:
                            ErrorString = "ERROR_CODE_DEVICE_NOT_RESPONDING";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_EXCEPTION:
                            ErrorString = "ERROR_CODE_EXCEPTION";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_FEATURE_NOT_SUPPORTED:
                            ErrorString = "ERROR_CODE_FEATURE_NOT_SUPPORTED";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_GENERIC:
                            ErrorString = "ERROR_CODE_GENERIC";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_INTERNAL:
                            ErrorString = "ERROR_CODE_INTERNAL";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_MEMORY_ALLOCATION:
                            ErrorString = "ERROR_CODE_MEMORY_ALLOCATION";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_METHOD_NOT_SUPPORTED:
                            ErrorString = "ERROR_CODE_METHOD_NOT_SUPPORTED";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_OBJECT_TYPE_NOT_SUPPORTED:
                            ErrorString = "ERROR_CODE_OBJECT_TYPE_NOT_SUPPORTED";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_PARAMETER:
                            ErrorString = "ERROR_CODE_PARAMETER";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_SCAN_AREA_NOT_SUPPORTED:
                            ErrorString = "ERROR_CODE_SCAN_AREA_NOT_SUPPORTED";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_SCANNER_COMMUNICATION:
                            ErrorString = "ERROR_CODE_SCANNER_COMMUNICATION";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_SCANNER_NOT_CONFIGURED:
                            ErrorString = "ERROR_CODE_SCANNER_NOT_CONFIGURED";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_SPECIFIC_DLL_NOT_LOADED:
                            ErrorString = "ERROR_CODE_SPECIFIC_DLL_NOT_LOADED";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_UNAVAILABLE_OPTION:
                            ErrorString = "ERROR_CODE_UNAVAILABLE_OPTION";
                            break;
                        // The USB driver and USB thread errors run the same teardown as in the
                        // multi-finger callback: stop, clear the fair count, send the removal
                        // request and look for devices again.
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_USB_DRIVER:
                            JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                            CaptureGlobals.FairCount = 0;
                            ZalteRo.objXmlOpr.CreateRemovalRequest(ZalteRo.RequestID);
                            ZalteRo.ComWithServer(false, AppDomain.CurrentDomain.BaseDirectory + "RemovalRequest.xml");
                            ZalteRo.IsArrivalSent = false;
                            ZalteRo.IsAcquisitionInProcess = false;
                                ZalteRo.FindAttachedDevices();
                            ErrorString = "ERROR_CODE_USB_DRIVER";
                            break;
                        case JALBELIX_Defines.JALBELIX_ERROR_CODE_USB_THREAD:
                            JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                            CaptureGlobals.FairCount = 0;
                            ZalteRo.objXmlOpr.CreateRemovalRequest(ZalteRo.RequestID);
                            ZalteRo.ComWithServer(false, AppDomain.CurrentDomain.BaseDirectory + "RemovalRequest.xml");
                            ZalteRo.IsArrivalSent = false;
                            ZalteRo.IsAcquisitionInProcess = false;
                            ZalteRo.FindAttachedDevices();
                            ErrorString = "ERROR_CODE_USB_THREAD";
                            break;
                        default:
                            break;
                    }
                    Console.WriteLine("-----------"+ ErrorString+"-------------");
                    // Any frame error returns 1, after the console line.
                    return 1;
                }

                if (CaptureGlobals.LastDiagnosticValue != 0)
                {
                    // The diagnostic from the previous frame is printed as text before the LED
                    // decision is made.
                    Console.WriteLine(CaptureGlobals.GetDiagStringsFromDiagMask(CaptureGlobals.LastDiagnosticValue));
                    if (CaptureGlobals.LastDiagnosticValue == JALBELIX_Defines.JALBELIX_DIAG_CORRECT_FRAME)//if frame is correct
                    {
                        CaptureGlobals.FairCount = 0;

                        JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_SetFingerIndicatorVUIState(ZalteRo.CurrentLedMask, JALBELIX_Defines.JALBELIX_OBJECT_TYPE_FOR_FIELD_LED_STATES.JALBELIX_UI_OBJECT_TYPES_ALL, true);

                    }
                }
                else if (OccurredEventCode != JALBELIX_Defines.JALBELIX_EVENT_CODE_FINALIZE_ACQUISITION)
                {
                    // Indicators are switched off while no diagnostic is stored, except on the
                    // finalize event.
                    JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_SetFingerIndicatorVUIState(ZalteRo.CurrentLedMask, JALBELIX_Defines.JALBELIX_OBJECT_TYPE_FOR_FIELD_LED_STATES.JALBELIX_UI_OBJECT_TYPES_ALL, false);
                }
                switch (OccurredEventCode)
                {
                    case JALBELIX_Defines.JALBELIX_EVENT_CODE_FINGERPRINT_PRESENT:
                        {

                        }
                        break;
                    case JALBELIX_Defines.JALBELIX_EVENT_CODE_FINGERPRINT_ON_PLATEN: //Not compulsory
                        {

                        }
                        break;
                    case JALBELIX_Defines.JALBELIX_EVENT_CODE_FRAME_ACQUIRED: //Fingerprint data event
                        {
                            // Unlike the multi-finger callback, blocking and blinking are turned
                            // off on every frame, whatever GB_Diagnostic says.
                            JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_SetAutoCaptureBlocking(false);
                            JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_VUI_LED_BlinkDuringAcquisition(0);

                            CaptureGlobals.FrameNumber++;
                            // The frame is finalized, copied into a new buffer and wrapped as an
                            // ISO record with quality 0, as in the multi-finger callback.
                            ZalteRo.CurrentFrame = new byte[FrameSizeX * FrameSizeY];
                            JALBELIX_LibraryFunctions.JALBELIX_EndAcquisitionRoutines.JALBELIX_ImageFinalization(FramePtr);
                            if (ZalteRo.CurrentFrame != null)
                            {
                                FramePtr.CopyTo(ZalteRo.CurrentFrame, 0);
                            }

                            ZalteRo.LastFrame = ImageISOData.GetISOData(ZalteRo.CurrentFrame, FrameSizeX, FrameSizeY, ZalteRo.FingerPosition, 0);
                            // SendVideo again depends on the record length being the pixel count
                            // plus 46.
                            if (ZalteRo.LastFrame.Length == FrameSizeX * FrameSizeY + 46)
                            {
                                ZalteRo.SendVideo = true;
                            }
                            else
                            {
                                ZalteRo.SendVideo = false;
                            }

                            int retVal = JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_GetFingerprintContrast(out CaptureGlobals.ImageContrast);
                            if (retVal != JALBELIX_Defines.JALBELIX_CODE_OK)
                            {
                                JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                                CaptureGlobals.LastErrorCode = retVal;
                                // A failed contrast read stops acquisition and returns
                                // JALBELIX_CODE_OK before the contrast is printed.
                                return JALBELIX_Defines.JALBELIX_CODE_OK;
                            }

                            Console.WriteLine("Contrast Value : " + CaptureGlobals.ImageContrast);
                            uint FingerprintImageSize = 0;
                            retVal = JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_GetFingerprintSize(out FingerprintImageSize);
                            if (retVal != JALBELIX_Defines.JALBELIX_CODE_OK)
                            {
                                JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                                CaptureGlobals.LastErrorCode = retVal;
                                return JALBELIX_Defines.JALBELIX_CODE_OK;
                            }
                            // The size printed here is from the local read;
                            // CaptureGlobals.ImageSize is filled by the second read below.
                            Console.WriteLine("Image Size Value : " + FingerprintImageSize);

                            ZalteRo.xcount++;
                            // Same streaming test as the multi-finger callback: while the
                            // acquisition has not ended and streaming is zero or below, capture
                            // stops and the frame is not scored.
                            if (!CaptureGlobals.AcquisitionEnded && ZalteRo.isstreamingon <= 0)
                            {
                                JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                                ZalteRo.RepeatAcquisition = false;
                            }
                            else
                            {
                                // Fair counting follows the same rule: a contrast at or above
                                // ZalteRo.Contrast adds one, and anything lower resets the count
                                // to 0.
                                if (CaptureGlobals.ImageContrast >= ZalteRo.Contrast)//means image is fair now
                                {
                                    CaptureGlobals.FairCount++;
                                }
                                else
                                {
                                    CaptureGlobals.FairCount = 0;
                                }
                                if (CaptureGlobals.FairCount >= 1)
                                {
                                    if (ZalteRo.MissingObjectCount > 0)
                                    {
                                
                                    }

                                }

                                // The stored size and diagnostic are updated only for frames that
                                // reach scoring.
                                retVal = JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_GetFingerprintSize(out CaptureGlobals.ImageSize);
                                if (retVal != JALBELIX_Defines.JALBELIX_CODE_OK)
                                {
                                    JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                                    CaptureGlobals.LastErrorCode = retVal;
                                    return JALBELIX_Defines.JALBELIX_CODE_OK;
                                }

                                CaptureGlobals.LastDiagnosticValue = GB_Diagnostic;
                            }
                        }
                        break;
                    case JALBELIX_Defines.JALBELIX_EVENT_CODE_ERROR: //Error event
                        {

                        }
                        break;
                    case JALBELIX_Defines.JALBELIX_EVENT_CODE_FINALIZE_ACQUISITION: //Final image event
                        {
                            // Finalize follows the multi-finger callback: it stops live video,
                            // copies the finalized image, scores it with NFIQ and builds the final
                            // record.
                            ZalteRo.SendVideo = false;
                            ZalteRo.CurrentFrame = new byte[FrameSizeX * FrameSizeY];
                            JALBELIX_LibraryFunctions.JALBELIX_EndAcquisitionRoutines.JALBELIX_ImageFinalization(FramePtr);
                            if (ZalteRo.CurrentFrame != null)
                            {
                                FramePtr.CopyTo(ZalteRo.CurrentFrame, 0);
                            }

                            // NFIQ maps to a score here too, and the final record is built from the
                            // final image; a finger that segmentation then finds replaces it with
                            // its clip.
                            int iNFIQ = GetNFIQQuality(FramePtr, FrameSizeX, FrameSizeY);
                            int ISOQ = 0;
                            // Class 3, for example, becomes 60, while 255 from a failed NFIQ call
                            // stays at 0.
                            switch (iNFIQ)
                            {
                                case 1: ISOQ = 100; break;
                                case 2: ISOQ = 80; break;
                                case 3: ISOQ = 60; break;
                                case 4: ISOQ = 40; break;
                                case 5: ISOQ = 20; break;
                            }
                            ZalteRo.LastFrame = ImageISOData.GetISOData(ZalteRo.CurrentFrame, FrameSizeX, FrameSizeY, ZalteRo.FingerPosition, ISOQ);
                            // SendSample is set from the length test in a single expression, with
                            // the same pixel-count-plus-46 rule.
                            ZalteRo.SendSample = ZalteRo.LastFrame.Length == FrameSizeX * FrameSizeY + 46;

                            // AcquisitionEnded is set before the contrast and size reads, so a
                            // failing read still leaves it true; this callback does not touch
                            // AcqStarted.
                            CaptureGlobals.AcquisitionEnded = true;
                            // The diagnostic is stored before and after the reads, so an early
                            // return still leaves it set for the next callback.
                            CaptureGlobals.LastDiagnosticValue = GB_Diagnostic;
                            int retVal = JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_GetFingerprintContrast(out CaptureGlobals.ImageContrast);
                            if (retVal != JALBELIX_Defines.JALBELIX_CODE_OK)
                            {
                                JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                                CaptureGlobals.LastErrorCode = retVal;
                                return JALBELIX_Defines.JALBELIX_CODE_OK;
                            }

                            retVal = JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_GetFingerprintSize(out CaptureGlobals.ImageSize);
                            if (retVal != JALBELIX_Defines.JALBELIX_CODE_OK)
                            {
                                JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                                CaptureGlobals.LastErrorCode = retVal;
                                return JALBELIX_Defines.JALBELIX_CODE_OK;
                            }


                            CaptureGlobals.LastDiagnosticValue = GB_Diagnostic;
                        }
                        break;
                    case JALBELIX_Defines.JALBELIX_EVENT_CODE_FINGERPRINT_REMOVED:
                        {
                        }
                        break;
                }
                // Every event that is not cut short ends here with 1.
                return 1;
            }
            catch (Exception)
            {
                // The exception is not logged here: acquisition is stopped and 0 is returned.
                JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                return 0;
            }
        }
    }
}
