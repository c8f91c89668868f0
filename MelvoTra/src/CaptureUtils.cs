/*
 * Handles the events a fingerprint scanner raises during acquisition. It turns each finalized
 * frame into an ISO record kept on Program, and keeps shared capture state in CaptureGlobals and
 * in finalQuality. Both callbacks run the same sequence. A frame error is logged, and a USB error
 * also stops scanning, sends a removal request to the server and rescans for devices. Otherwise
 * the red finger indicator is driven from the diagnostic stored by the previous call, detected
 * impressions feed the live record and the FairCount streak, and the completed acquisition is
 * scored with GetNFIQQuality. Only ResetCaptureGlobals clears AcquisitionEnded, so it decides
 * whether the next session's first detected impression stops scanning.
 */
using System;
using System.Collections.Generic;

using JALBELIX.Constants.ScanningObjectTypes;
using JALBELIX.Constants.ObjectsCaptureExceptions;
using JALBELIX;

using GBMSOC_NET.Constants.GB_TargetFingerIndicators;


using LANTENIA;
using JALBELIX.Constants.ErrorsCodes;

namespace MelvoTra
{
    /// <summary>
    /// Holds only static members, so every caller shares finalQuality and the CaptureGlobals and
    /// Program state these methods write.
    /// </summary>
    public class CaptureUtils
    {
        /// <summary>
        /// Quality from the last completed acquisition: 100, 80, 60, 40, 20 or 0. Detected
        /// impressions read it when building their records, so frames seen before any completion
        /// carry 0. ResetCaptureGlobals does not clear it, so the value carries into the next
        /// session.
        /// </summary>
        public static int finalQuality = 0;

        /// <summary>
        /// Returns CONTINUE or TERMINATE as the acquisition callback result. EventInfo, both frame
        /// rates and UserDefinedParameters are never read. GB_Diagnostic is only stored, and the
        /// indicator logic uses it on the following call.
        /// </summary>
        public static Int32 AcquisitionCallback(UInt32 OccurredEventCode,
                                                Int32 GetFrameErrorCode, 
                                                UInt32 EventInfo, 
                                                Byte[] FramePtr, 
                                                Int32 FrameSizeX, 
                                                Int32 FrameSizeY,
                                                Double CurrentFrameRate,
                                                Double NominalFrameRate,
                                                UInt32 GB_Diagnostic,
                                                IntPtr UserDefinedParameters)
        {
            // Any exception lands in the catch, which stops acquisition and terminates. For
            // example, a FramePtr longer than FrameSizeX * FrameSizeY makes CopyTo throw, and so
            // does a null FramePtr.
            try
            {
                // A failed frame never reaches the event switch. Only the error is recorded and
                // logged, and the call returns CONTINUE.
                if (GetFrameErrorCode != (Int32)ErrorCodeConstants.ERROR_CODE_SUCCESS)
                {
                    // Stored before the switch, so the USB branches and anything that reads
                    // LastErrorCode later see the library's code.
                    CaptureGlobals.LastErrorCode = GetFrameErrorCode;

                    // A code not listed below leaves this empty, and the log line is then just the
                    // two runs of dashes.
                    String ErrorString = "";

                    switch (CaptureGlobals.LastErrorCode)
                    {
                        // These codes only give the log its name. Acquisition is not stopped for
                        // them.
                        case (Int32)ErrorCodeConstants.ERROR_CODE_ACQUISITION_ALREADY_STARTED: ErrorString = "ERROR_CODE_ACQUISITION_ALREADY_STARTED"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_ACQUISITION_THREAD: ErrorString = "ERROR_CODE_ACQUISITION_THREAD"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_CURRENT_DEV_NOT_SET: ErrorString = "ERROR_CODE_CURRENT_DEV_NOT_SET"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_DEVICE_NOT_FOUND: ErrorString = "ERROR_CODE_DEVICE_NOT_FOUND"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_DEVICE_NOT_RESPONDING: ErrorString = "ERROR_CODE_DEVICE_NOT_RESPONDING"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_EXCEPTION: ErrorString = "ERROR_CODE_EXCEPTION"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_FEATURE_NOT_SUPPORTED: ErrorString = "ERROR_CODE_FEATURE_NOT_SUPPORTED"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_GENERIC: ErrorString = "ERROR_CODE_GENERIC"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_INTERNAL: ErrorString = "ERROR_CODE_INTERNAL"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_MEMORY_ALLOCATION: ErrorString = "ERROR_CODE_MEMORY_ALLOCATION"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_METHOD_NOT_SUPPORTED: ErrorString = "ERROR_CODE_METHOD_NOT_SUPPORTED"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_OBJECT_TYPE_NOT_SUPPORTED: ErrorString = "ERROR_CODE_OBJECT_TYPE_NOT_SUPPORTED"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_PARAMETER: ErrorString = "ERROR_CODE_PARAMETER"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_SCAN_AREA_NOT_SUPPORTED: ErrorString = "ERROR_CODE_SCAN_AREA_NOT_SUPPORTED"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_SCANNER_COMMUNICATION: ErrorString = "ERROR_CODE_SCANNER_COMMUNICATION"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_SCANNER_NOT_CONFIGURED: ErrorString = "ERROR_CODE_SCANNER_NOT_CONFIGURED"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_SPECIFIC_DLL_NOT_LOADED: ErrorString = "ERROR_CODE_SPECIFIC_DLL_NOT_LOADED"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_UNAVAILABLE_OPTION: ErrorString = "ERROR_CODE_UNAVAILABLE_OPTION"; break;
                        // A USB driver error is handled as a lost device. Scanning stops and the
                        // FairCount streak is cleared. A removal request for the current RequestID
                        // is created before ComWithServer is handed the RemovalRequest.xml path in
                        // the application base directory. The arrival and in-process flags are
                        // then cleared, so a rescan by FindAttachedDevices starts from a detached
                        // state.
                        case (Int32)ErrorCodeConstants.ERROR_CODE_USB_DRIVER:
                            JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                            CaptureGlobals.FairCount = 0;
                            Program.objXmlOpr.CreateRemovalRequest(Program.RequestID);
                            Program.ComWithServer(false, AppDomain.CurrentDomain.BaseDirectory + "RemovalRequest.xml");
                            Program.IsArrivalSent = false;
                            Program.IsAcquisitionInProcess = false;
                            Program.FindAttachedDevices();
                            ErrorString = "ERROR_CODE_USB_DRIVER";
                            break;
                        // Same recovery as the driver case, in the same order. Only the logged
                        // name differs.
                        case (Int32)ErrorCodeConstants.ERROR_CODE_USB_THREAD:
                            JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                            CaptureGlobals.FairCount = 0;
                            Program.objXmlOpr.CreateRemovalRequest(Program.RequestID);
                            Program.ComWithServer(false, AppDomain.CurrentDomain.BaseDirectory + "RemovalRequest.xml");
                            Program.IsArrivalSent = false;
                            Program.IsAcquisitionInProcess = false;
                            Program.FindAttachedDevices();
                            ErrorString = "ERROR_CODE_USB_THREAD";
                            break;
                    }

                    Console.WriteLine("-----------" + ErrorString + "-------------");
                    // CONTINUE is returned even after USB recovery. Stopping was already requested
                    // through StopAcquisition.
                    return (Int32)AcquisitionCallbackResultConstants.ACQUISITION_CALLBACK_RESULT_CONTINUE;
                }


                // This reads the diagnostic stored by an earlier call, not this call's
                // GB_Diagnostic, so the indicator reacts one event late. Example: a detected
                // impression stores INVALID_IMAGE, and on the next event FairCount drops to 0 and
                // the red indicator turns on.
                if (CaptureGlobals.LastDiagnosticValue != 0)
                {
                    Console.WriteLine(CaptureGlobals.GetDiagStringsFromDiagMask(CaptureGlobals.LastDiagnosticValue));

                    // Only an exact match with INVALID_IMAGE changes anything. Any other nonzero
                    // value is just logged and leaves the indicator as it was.
                    if (CaptureGlobals.LastDiagnosticValue == (UInt32)GB_DiagnosticConstants.GB_DIAGNOSTIC_INVALID_IMAGE)
                    {
                        CaptureGlobals.FairCount = 0;
                        JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_SetFingerIndicatorVUIState(Program.CurrentLedMask, (UInt32)GB_TargetFingerIndicatorConstants.GB_TARGET_FINGER_INDICATOR_RED, true);
                    }
                }
                else
                {
                    // With no stored diagnostic, the red indicator is switched off on every event
                    // except completion, which leaves it as it is.
                    if (OccurredEventCode != (UInt32)GB_BasicAcquisitionEventsConstants.GB_EVENT_ACQUISITION_COMPLETED)
                    {
                        JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_SetFingerIndicatorVUIState(Program.CurrentLedMask, (UInt32)GB_TargetFingerIndicatorConstants.GB_TARGET_FINGER_INDICATOR_RED, false);
                    }
                }
                    // POSITIONED, POSITIONING and STARTED do nothing. An event code with no case
                    // skips the switch and returns CONTINUE.
                    switch (OccurredEventCode)
                    {
                        case (UInt32)GB_BasicAcquisitionEventsConstants.GB_EVENT_IMPRESSION_POSITIONED: break;
                        case (UInt32)GB_BasicAcquisitionEventsConstants.GB_EVENT_IMPRESSION_POSITIONING: break;

                        // Live-frame path: each detected impression replaces CurrentFrame and
                        // LastFrame and may flag the record for video.
                        case (UInt32)GB_BasicAcquisitionEventsConstants.GB_EVENT_IMPRESSION_DETECTED:
                            JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_SetAutoCaptureBlocking(false);
                            JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_VUI_LED_BlinkDuringAcquisition(0);
                            // Counts detected impressions since the last ResetCaptureGlobals.
                            CaptureGlobals.FrameNumber++;
                            // A new buffer on every event, one byte per pixel: a 400 by 500 frame
                            // gets 200000 bytes. Anyone holding the previous CurrentFrame
                            // reference keeps the old pixels.
                            Program.CurrentFrame = new Byte[FrameSizeX * FrameSizeY];

                            // Finalization runs on FramePtr before the copy, so any change it
                            // makes to that array is also in CurrentFrame.
                            JALBELIX_LibraryFunctions.JALBELIX_EndAcquisitionRoutines.JALBELIX_ImageFinalization(FramePtr);
                            if (Program.CurrentFrame != null)
                            {
                                FramePtr.CopyTo(Program.CurrentFrame, 0);
                            }
                            // This record uses finalQuality from the previous completed
                            // acquisition, not a score of this frame.
                            Program.LastFrame = ImageISOData.GetISOData(Program.CurrentFrame, FrameSizeX, FrameSizeY, Program.FingerPosition, CaptureUtils.finalQuality);

                            // For the 400 by 500 example, SendVideo is set only when the record is
                            // exactly 200046 bytes. Any other length clears it.
                            if (Program.LastFrame.Length == (FrameSizeX * FrameSizeY) + 46)
                            {
                                Program.SendVideo = true;

                            }
                            else
                            {
                                Program.SendVideo = false;
                            }

                            // Contrast is written straight into CaptureGlobals.ImageContrast. If
                            // the read fails, LastFrame and SendVideo have already been updated
                            // before the call terminates.
                            Int32 GetImageContrastResult = JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_GetFingerprintContrast(out CaptureGlobals.ImageContrast);

                            if (GetImageContrastResult != (Int32)ErrorCodeConstants.ERROR_CODE_SUCCESS)
                            {
                                JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                                CaptureGlobals.LastErrorCode = GetImageContrastResult;
                                return (Int32)AcquisitionCallbackResultConstants.ACQUISITION_CALLBACK_RESULT_TERMINATE;
                            }

                            Console.WriteLine("Contrast Value : " + CaptureGlobals.ImageContrast);

                           
                            // This size goes to a local and is only logged.
                            // CaptureGlobals.ImageSize is updated in the streaming branch below.
                            UInt32 FingerprintImageSize = 0;
                            Int32 GetImageSizeResult = JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_GetFingerprintSize(out FingerprintImageSize);

                            if (GetImageSizeResult != (Int32)ErrorCodeConstants.ERROR_CODE_SUCCESS)
                            {
                                JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                                CaptureGlobals.LastErrorCode = GetImageSizeResult;
                                return (Int32)AcquisitionCallbackResultConstants.ACQUISITION_CALLBACK_RESULT_TERMINATE;
                            }

                            Console.WriteLine("Image Size Value : " + FingerprintImageSize);
                            // Counts impressions whose contrast and size reads both succeeded, in
                            // any branch.
                            Program.xcount++;
                            // If acquisition has not ended and streaming is not on, the first
                            // detected impression stops scanning and clears RepeatAcquisition. In
                            // that case, FairCount, ImageSize and LastDiagnosticValue are left
                            // unchanged.
                            if (!CaptureGlobals.AcquisitionEnded && Program.isstreamingon <= 0)
                            {
                                JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                                Program.RepeatAcquisition = false;
                            }
                            else
                           {
                                // FairCount is the run of consecutive frames whose contrast is at
                                // least Program.Contrast. With a threshold of 50, contrasts 60 and
                                // 70 give 2, and a following 40 resets it to 0.
                                if (CaptureGlobals.ImageContrast < Program.Contrast)
                                {
                                    CaptureGlobals.FairCount = 0;
                                }
                                else
                                {
                                    CaptureGlobals.FairCount++;
                                }

                                // A second size read, this time into the shared ImageSize. Failure
                                // ends the acquisition the same way as the first read.
                                GetImageSizeResult = JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_GetFingerprintSize(out CaptureGlobals.ImageSize);

                                if (GetImageSizeResult != (Int32)ErrorCodeConstants.ERROR_CODE_SUCCESS)
                                {
                                    JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                                    CaptureGlobals.LastErrorCode = GetImageSizeResult;
                                    return (Int32)AcquisitionCallbackResultConstants.ACQUISITION_CALLBACK_RESULT_TERMINATE;
                                }
                                // Saved for the indicator check at the start of the next callback.
                                CaptureGlobals.LastDiagnosticValue = GB_Diagnostic;
                            }
                            break;

                        // Completion path: builds the final record with a fresh NFIQ score and
                        // marks the session as ended.
                        case (UInt32)GB_BasicAcquisitionEventsConstants.GB_EVENT_ACQUISITION_COMPLETED:
                            // Cleared first, so no live-frame flag from the last impression
                            // survives into completion.
                            Program.SendVideo = false;
                            Program.CurrentFrame = new Byte[FrameSizeX * FrameSizeY];

                            JALBELIX_LibraryFunctions.JALBELIX_EndAcquisitionRoutines.JALBELIX_ImageFinalization(FramePtr);
                            if (Program.CurrentFrame != null)
                            {
                                FramePtr.CopyTo(Program.CurrentFrame, 0);
                            }
                            // Scores FramePtr after finalization, so it scores the same pixels
                            // that were copied into CurrentFrame.
                            int nfiqquality = GetNFIQQuality(FramePtr, FrameSizeX, FrameSizeY);

                            // Zeroed first, so an NFIQ result outside 1 to 5, including 255 on
                            // failure, leaves quality at 0.
                            finalQuality = 0;

                            // NFIQ 1 through 5 maps to 100 down to 20 in steps of 20. For example,
                            // NFIQ 3 gives 60.
                            if (nfiqquality == 1)
                            {
                                finalQuality = 100;

                            }
                            if (nfiqquality == 2)
                            {
                                finalQuality = 80;
                            }
                            if (nfiqquality == 3)
                            {
                                finalQuality = 60;
                            }
                            if (nfiqquality == 4)
                            {
                                finalQuality = 40;
                            }
                            if (nfiqquality == 5)
                            {
                                finalQuality = 20;
                            }

                            // The final record carries the quality just computed. Detected
                            // impressions that come later reuse that same value.
                            Program.LastFrame = ImageISOData.GetISOData(Program.CurrentFrame, FrameSizeX, FrameSizeY, Program.FingerPosition, finalQuality);
                            if (Program.LastFrame.Length == (FrameSizeX * FrameSizeY) + 46)
                            {
                                Program.SendSample = true;

                            }
                            else
                            {
                                Program.SendSample = false;
                            }
                            // Set once the final record stands, since the capture is then reported
                            // complete and its sample fetched; later detected impressions in this
                            // session take the streaming branch instead of stopping.
                            CaptureGlobals.AcquisitionEnded = true;
                            


                            // Stored before the contrast read, so the next callback still sees
                            // this diagnostic even if a read below fails.
                            CaptureGlobals.LastDiagnosticValue = GB_Diagnostic;

                            // A failure here terminates after the sample flag and AcquisitionEnded
                            // are already set, so the session stays marked as ended.
                            GetImageContrastResult = JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_GetFingerprintContrast(out CaptureGlobals.ImageContrast);

                            if (GetImageContrastResult != (Int32)ErrorCodeConstants.ERROR_CODE_SUCCESS)
                            {
                                JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                                CaptureGlobals.LastErrorCode = GetImageContrastResult;
                                return (Int32)AcquisitionCallbackResultConstants.ACQUISITION_CALLBACK_RESULT_TERMINATE;
                            }


                      
                            // Refreshes the shared ImageSize for the completed image, with the
                            // same stop-and-terminate handling on failure.
                            GetImageSizeResult = JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_GetFingerprintSize(out CaptureGlobals.ImageSize);

                            if (GetImageSizeResult != (Int32)ErrorCodeConstants.ERROR_CODE_SUCCESS)
                            {
                                JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                                CaptureGlobals.LastErrorCode = GetImageSizeResult;
                                return (Int32)AcquisitionCallbackResultConstants.ACQUISITION_CALLBACK_RESULT_TERMINATE;
                            }
                            // Writes the same value again as the earlier assignment in this case.
                            CaptureGlobals.LastDiagnosticValue = GB_Diagnostic;

                            break;

                        case (UInt32)GB_BasicAcquisitionEventsConstants.GB_EVENT_ACQUISITION_STARTED: break;
                    }
                
                // Reached after every handled or ignored event that did not fail.
                return (Int32)AcquisitionCallbackResultConstants.ACQUISITION_CALLBACK_RESULT_CONTINUE;

            }
            catch (Exception ex)
            {
                // Any exception stops scanning and ends the callback loop with TERMINATE.
                // LastErrorCode is not updated here.
                JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                return (Int32)AcquisitionCallbackResultConstants.ACQUISITION_CALLBACK_RESULT_TERMINATE;
            }
        }

        /// <summary>
        /// Returns CaptureGlobals to a fresh session. Clearing AcquisitionEnded makes the next
        /// detected impression stop scanning when streaming is off. finalQuality,
        /// CurrentScanedObject and the Program fields are not touched.
        /// </summary>
        public static void ResetCaptureGlobals()
        {
            CaptureGlobals.AcquisitionEnded = false;
            CaptureGlobals.FrameNumber = 0;
            CaptureGlobals.ImageContrast = 0;
            CaptureGlobals.ImageSize = 0;
            CaptureGlobals.LastDiagnosticValue = 0;
            CaptureGlobals.LastErrorCode = 0;
            CaptureGlobals.CurrentFinger = 0;
            CaptureGlobals.Current3Slap = 0;
            CaptureGlobals.Current2Slap = 0;
            CaptureGlobals.CurrentObjectIsASlap3 = false;
            CaptureGlobals.CurrentObjectIsASlap2 = false;
            CaptureGlobals.FairCount = 0;  
        }

        /// <summary>
        /// The finger name is ignored. Every name returns the same
        /// CaptureGlobals.CurrentScanedObject array reference, so a write through one result is
        /// visible through all of them.
        /// </summary>
        public static Byte[] GetStorageArrayFromFingerName(UInt32 FingerName)
        {
            return CaptureGlobals.CurrentScanedObject;
        }

        /// <summary>
        /// Like the finger version, this ignores the slap name and hands back the single shared
        /// array.
        /// </summary>
        public static Byte[] GetStorageArrayFromSlapName(UInt32 SlapName)
        {
            return CaptureGlobals.CurrentScanedObject;
        }

        /// <summary>
        /// A fixed table for codes 1 through 20. Any other code, including 0, returns 0. The cases
        /// are not in numeric order, and a duplicate label would not compile.
        /// </summary>
        public static UInt32 GetLedMaskFromSlapName(UInt32 SlapName)
        {
            switch (SlapName)
            {
                case 2: return 704;

                case 1: return 448;

                case 3: return 832;

                case 4: return 896;

                case 6: return 22;

                case 5: return 14;

                case 7: return 26;

                case 8: return 28;

                case 11: return 576;

                case 9: return 192;

                case 10: return 320;

                case 13: return 640;

                case 12: return 384;

                case 14: return 768;

                case 17: return 18;

                case 15: return 6;

                case 16: return 10;

                case 19: return 20;

                case 18: return 12;

                case 20: return 24;

                default: return 0;
            }
        }
        
        /// <summary>
        /// Wraps the NFIQ call and returns its score unchanged. The callbacks accept only 1 to 5 as
        /// meaningful.
        /// </summary>
        public static Int32 GetNFIQQuality(Byte[] Frame, Int32 SizeX, Int32 SizeY)
        {
            try
            {
                // The input carries only the frame array and its width and height. No stride or
                // resolution is set here.
                LANTENIA.NW_GBNFIQ_ImageQuality_Info_InputData objInputData = new LANTENIA.NW_GBNFIQ_ImageQuality_Info_InputData();
                objInputData.Frame = Frame;
                objInputData.Width = SizeX;
                objInputData.Height = SizeY;

                LANTENIA.NW_GBNFIQ_ImageQuality_Info objGetImageQuality = new LANTENIA.NW_GBNFIQ_ImageQuality_Info(objInputData);
                LANTENIA.NW_GBNFIQ_ImageQuality_Info_OutputData GetImageQuality = objGetImageQuality.NW_GBNFIQ_GetImageQuality();

                // Returned as is, with no range check. Both callbacks drop any value outside 1 to
                // 5 to finalQuality 0.
                return GetImageQuality.NFIQ_Quality;
            }
            catch (Exception ex)
            {
                // Any exception from building the input or scoring gives 255, which the callbacks
                // turn into quality 0.
                return 255;
            }
        }

        //Single Finger
        public static int AcquisitionCallbackSingleFing(UInt32 OccurredEventCode,
                                                Int32 GetFrameErrorCode,
                                                UInt32 EventInfo,
                                                Byte[] FramePtr,
                                                Int32 FrameSizeX,
                                                Int32 FrameSizeY,
                                                Double CurrentFrameRate,
                                                Double NominalFrameRate,
                                                UInt32 GB_Diagnostic,
                                                IntPtr UserDefinedParameters)
        {
            // The single-finger callback follows the same steps, writes the same globals and
            // returns the same results as AcquisitionCallback. A change made to only one of them
            // leaves the two flows behaving differently.
            try
            {
                // A failed frame is handled entirely inside this block, and processing ends with
                // CONTINUE.
                if (GetFrameErrorCode != (Int32)ErrorCodeConstants.ERROR_CODE_SUCCESS)
                {
                    // Kept for any later reader before the switch picks a name to log.
                    CaptureGlobals.LastErrorCode = GetFrameErrorCode;

                    // Stays empty for any code not named below.
                    String ErrorString = "";

                    switch (CaptureGlobals.LastErrorCode)
                    {
                        case (Int32)ErrorCodeConstants.ERROR_CODE_ACQUISITION_ALREADY_STARTED: ErrorString = "ERROR_CODE_ACQUISITION_ALREADY_STARTED"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_ACQUISITION_THREAD: ErrorString = "ERROR_CODE_ACQUISITION_THREAD"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_CURRENT_DEV_NOT_SET: ErrorString = "ERROR_CODE_CURRENT_DEV_NOT_SET"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_DEVICE_NOT_FOUND: ErrorString = "ERROR_CODE_DEVICE_NOT_FOUND"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_DEVICE_NOT_RESPONDING: ErrorString = "ERROR_CODE_DEVICE_NOT_RESPONDING"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_EXCEPTION: ErrorString = "ERROR_CODE_EXCEPTION"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_FEATURE_NOT_SUPPORTED: ErrorString = "ERROR_CODE_FEATURE_NOT_SUPPORTED"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_GENERIC: ErrorString = "ERROR_CODE_GENERIC"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_INTERNAL: ErrorString = "ERROR_CODE_INTERNAL"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_MEMORY_ALLOCATION: ErrorString = "ERROR_CODE_MEMORY_ALLOCATION"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_METHOD_NOT_SUPPORTED: ErrorString = "ERROR_CODE_METHOD_NOT_SUPPORTED"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_OBJECT_TYPE_NOT_SUPPORTED: ErrorString = "ERROR_CODE_OBJECT_TYPE_NOT_SUPPORTED"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_PARAMETER: ErrorString = "ERROR_CODE_PARAMETER"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_SCAN_AREA_NOT_SUPPORTED: ErrorString = "ERROR_CODE_SCAN_AREA_NOT_SUPPORTED"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_SCANNER_COMMUNICATION: ErrorString = "ERROR_CODE_SCANNER_COMMUNICATION"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_SCANNER_NOT_CONFIGURED: ErrorString = "ERROR_CODE_SCANNER_NOT_CONFIGURED"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_SPECIFIC_DLL_NOT_LOADED: ErrorString = "ERROR_CODE_SPECIFIC_DLL_NOT_LOADED"; break;
                        case (Int32)ErrorCodeConstants.ERROR_CODE_UNAVAILABLE_OPTION: ErrorString = "ERROR_CODE_UNAVAILABLE_OPTION"; break;
                        // Device-loss recovery: stop scanning, clear FairCount, send the removal
                        // request for RequestID, clear the arrival and in-process flags, then
                        // rescan for attached devices.
                        case (Int32)ErrorCodeConstants.ERROR_CODE_USB_DRIVER:
                            JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                            CaptureGlobals.FairCount = 0;
                            Program.objXmlOpr.CreateRemovalRequest(Program.RequestID);
                            Program.ComWithServer(false, AppDomain.CurrentDomain.BaseDirectory + "RemovalRequest.xml");
                            Program.IsArrivalSent = false;
                            Program.IsAcquisitionInProcess = false;
                            Program.FindAttachedDevices();
                            ErrorString = "ERROR_CODE_USB_DRIVER";
                            break;
                        // Identical to the driver-error recovery apart from the logged name.
                        case (Int32)ErrorCodeConstants.ERROR_CODE_USB_THREAD:
                            JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                            CaptureGlobals.FairCount = 0;
                            Program.objXmlOpr.CreateRemovalRequest(Program.RequestID);
                            Program.ComWithServer(false, AppDomain.CurrentDomain.BaseDirectory + "RemovalRequest.xml");
                            Program.IsArrivalSent = false;
                            Program.IsAcquisitionInProcess = false;
                            Program.FindAttachedDevices();
                            ErrorString = "ERROR_CODE_USB_THREAD";
                            break;
                    }

                    Console.WriteLine("-----------" + ErrorString + "-------------");
                    // CONTINUE is returned here even when the USB branch has already asked the
                    // library to stop.
                    return (Int32)AcquisitionCallbackResultConstants.ACQUISITION_CALLBACK_RESULT_CONTINUE;
                }


                // Uses the diagnostic from the previous callback, so the indicator reflects the
                // last stored frame, not this one.
                if (CaptureGlobals.LastDiagnosticValue != 0)
                {
                    Console.WriteLine(CaptureGlobals.GetDiagStringsFromDiagMask(CaptureGlobals.LastDiagnosticValue));

                    // An exact INVALID_IMAGE match restarts the FairCount streak and lights the
                    // red indicator.
                    if (CaptureGlobals.LastDiagnosticValue == (UInt32)GB_DiagnosticConstants.GB_DIAGNOSTIC_INVALID_IMAGE)
                    {
                        CaptureGlobals.FairCount = 0;
                        JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_SetFingerIndicatorVUIState(Program.CurrentLedMask, (UInt32)GB_TargetFingerIndicatorConstants.GB_TARGET_FINGER_INDICATOR_RED, true);
                    }
                }
                else
                {
                    // Completion events keep the indicator as it is. Every other event with no
                    // stored diagnostic turns red off.
                    if (OccurredEventCode != (UInt32)GB_BasicAcquisitionEventsConstants.GB_EVENT_ACQUISITION_COMPLETED)
                    {
                        JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_SetFingerIndicatorVUIState(Program.CurrentLedMask, (UInt32)GB_TargetFingerIndicatorConstants.GB_TARGET_FINGER_INDICATOR_RED, false);
                    }
                }
                // Positioning, positioned and started events fall through with no work, as do
                // unlisted codes.
                switch (OccurredEventCode)
                {
                    case (UInt32)GB_BasicAcquisitionEventsConstants.GB_EVENT_IMPRESSION_POSITIONED: break;
                    case (UInt32)GB_BasicAcquisitionEventsConstants.GB_EVENT_IMPRESSION_POSITIONING: break;

                    // Each detected impression replaces the live frame and its record, and may set
                    // SendVideo.
                    case (UInt32)GB_BasicAcquisitionEventsConstants.GB_EVENT_IMPRESSION_DETECTED:
                        JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_SetAutoCaptureBlocking(false);
                        JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_VUI_LED_BlinkDuringAcquisition(0);
                        // Increments once per detected impression, before any read that could
                        // fail.
                        CaptureGlobals.FrameNumber++;
                        // Sized from the reported dimensions. CopyTo throws into the catch if
                        // FramePtr holds more bytes than this.
                        Program.CurrentFrame = new Byte[FrameSizeX * FrameSizeY];

                        JALBELIX_LibraryFunctions.JALBELIX_EndAcquisitionRoutines.JALBELIX_ImageFinalization(FramePtr);
                        if (Program.CurrentFrame != null)
                        {
                            FramePtr.CopyTo(Program.CurrentFrame, 0);
                        }
                        // Built with the quality left by the last completion, or 0 before the
                        // first one.
                        Program.LastFrame = ImageISOData.GetISOData(Program.CurrentFrame, FrameSizeX, FrameSizeY, Program.FingerPosition, CaptureUtils.finalQuality);

                        // SendVideo is true only for a record exactly 46 bytes longer than the
                        // pixel count.
                        if (Program.LastFrame.Length == (FrameSizeX * FrameSizeY) + 46)
                        {
                            Program.SendVideo = true;

                        }
                        else
                        {
                            Program.SendVideo = false;
                        }

                        // Failure here stops scanning, saves the code and terminates, after
                        // LastFrame has already been replaced.
                        Int32 GetImageContrastResult = JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_GetFingerprintContrast(out CaptureGlobals.ImageContrast);

                        if (GetImageContrastResult != (Int32)ErrorCodeConstants.ERROR_CODE_SUCCESS)
                        {
                            JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                            CaptureGlobals.LastErrorCode = GetImageContrastResult;
                            return (Int32)AcquisitionCallbackResultConstants.ACQUISITION_CALLBACK_RESULT_TERMINATE;
                        }

                        Console.WriteLine("Contrast Value : " + CaptureGlobals.ImageContrast);


                        UInt32 FingerprintImageSize = 0;
                        // This read only feeds the log line. The shared ImageSize is written
                        // later, and only in the else branch.
                        Int32 GetImageSizeResult = JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_GetFingerprintSize(out FingerprintImageSize);

                        if (GetImageSizeResult != (Int32)ErrorCodeConstants.ERROR_CODE_SUCCESS)
                        {
                            JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                            CaptureGlobals.LastErrorCode = GetImageSizeResult;
                            return (Int32)AcquisitionCallbackResultConstants.ACQUISITION_CALLBACK_RESULT_TERMINATE;
                        }

                        Console.WriteLine("Image Size Value : " + FingerprintImageSize);
                        // Incremented after both reads succeed, whatever branch follows.
                        Program.xcount++;
                        // Until completion, with streaming off, the first detected impression
                        // stops scanning and clears RepeatAcquisition. After completion, or while
                        // streaming, frames go on to update FairCount, ImageSize and the stored
                        // diagnostic.
                        if (!CaptureGlobals.AcquisitionEnded && Program.isstreamingon <= 0)
                        {
                            JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                            Program.RepeatAcquisition = false;
                        }
                        else
                        {
                            // A frame below Program.Contrast restarts the streak. A frame at or
                            // above it extends it by one.
                            if (CaptureGlobals.ImageContrast < Program.Contrast)
                            {
                                CaptureGlobals.FairCount = 0;
                            }
                            else
                            {
                                CaptureGlobals.FairCount++;
                            }

                            // Overwrites the shared ImageSize. On failure the streak update above
                            // has already happened.
                            GetImageSizeResult = JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_GetFingerprintSize(out CaptureGlobals.ImageSize);

                            if (GetImageSizeResult != (Int32)ErrorCodeConstants.ERROR_CODE_SUCCESS)
                            {
                                JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                                CaptureGlobals.LastErrorCode = GetImageSizeResult;
                                return (Int32)AcquisitionCallbackResultConstants.ACQUISITION_CALLBACK_RESULT_TERMINATE;
                            }
                            // Becomes the diagnostic that the next callback checks at its start.
                            CaptureGlobals.LastDiagnosticValue = GB_Diagnostic;
                        }
                        break;

                    case (UInt32)GB_BasicAcquisitionEventsConstants.GB_EVENT_ACQUISITION_COMPLETED:
                        // The live flag is dropped before the final record is built.
                        Program.SendVideo = false;
                        Program.CurrentFrame = new Byte[FrameSizeX * FrameSizeY];

                        JALBELIX_LibraryFunctions.JALBELIX_EndAcquisitionRoutines.JALBELIX_ImageFinalization(FramePtr);
                        if (Program.CurrentFrame != null)
                        {
                            FramePtr.CopyTo(Program.CurrentFrame, 0);
                        }
                        // Scored after finalization, from FramePtr itself, not from the
                        // CurrentFrame copy.
                        int nfiqquality = GetNFIQQuality(FramePtr, FrameSizeX, FrameSizeY);

                        // Starts at 0, so a score of 255 or anything outside 1 to 5 gives no
                        // quality.
                        finalQuality = 0;

                        if (nfiqquality == 1)
                        {
                            finalQuality = 100;

                        }
                        if (nfiqquality == 2)
                        {
                            finalQuality = 80;
                        }
                        if (nfiqquality == 3)
                        {
                            finalQuality = 60;
                        }
                        if (nfiqquality == 4)
                        {
                            finalQuality = 40;
                        }
                        if (nfiqquality == 5)
                        {
                            finalQuality = 20;
                        }
                        // The final record is built from the final image, with the quality just
                        // computed; a finger that segmentation then finds replaces it with its clip.
                        Program.LastFrame = ImageISOData.GetISOData(Program.CurrentFrame, FrameSizeX, FrameSizeY, Program.FingerPosition, finalQuality);
                        // Same length test as the live frame. For a 300 by 400 frame the record
                        // must be 120046 bytes.
                        Program.SendSample = Program.LastFrame.Length == (FrameSizeX * FrameSizeY) + 46;
                                                
                        // Once set, only ResetCaptureGlobals clears it.
                        CaptureGlobals.AcquisitionEnded = true;
                        // Set before the reads below, so a failed read still leaves this
                        // diagnostic for the next call.
                        CaptureGlobals.LastDiagnosticValue = GB_Diagnostic;

                        // Shared contrast for the completed image. Failure terminates with the
                        // ended state already recorded.
                        GetImageContrastResult = JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_GetFingerprintContrast(out CaptureGlobals.ImageContrast);

                        if (GetImageContrastResult != (Int32)ErrorCodeConstants.ERROR_CODE_SUCCESS)
                        {
                            JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                            CaptureGlobals.LastErrorCode = GetImageContrastResult;
                            return (Int32)AcquisitionCallbackResultConstants.ACQUISITION_CALLBACK_RESULT_TERMINATE;
                        }



                        // Shared size for the completed image, handled the same way on failure.
                        GetImageSizeResult = JALBELIX_LibraryFunctions.JALBELIX_ValidFrameAcquiredRoutines.JALBELIX_GetFingerprintSize(out CaptureGlobals.ImageSize);

                        if (GetImageSizeResult != (Int32)ErrorCodeConstants.ERROR_CODE_SUCCESS)
                        {
                            JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                            CaptureGlobals.LastErrorCode = GetImageSizeResult;
                            return (Int32)AcquisitionCallbackResultConstants.ACQUISITION_CALLBACK_RESULT_TERMINATE;
                        }
                        // Repeats the value stored before the contrast read.
                        CaptureGlobals.LastDiagnosticValue = GB_Diagnostic;

                        break;

                    case (UInt32)GB_BasicAcquisitionEventsConstants.GB_EVENT_ACQUISITION_STARTED: break;
                }

                // The normal exit for every event handled without failure.
                return (Int32)AcquisitionCallbackResultConstants.ACQUISITION_CALLBACK_RESULT_CONTINUE;

            }
            catch (Exception ex)
            {
                // Any exception stops scanning and returns TERMINATE, with LastErrorCode
                // unchanged.
                JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                return (Int32)AcquisitionCallbackResultConstants.ACQUISITION_CALLBACK_RESULT_TERMINATE;
            }
        }
    }
}
