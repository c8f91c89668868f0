// Stand-in for the scanner SDK wrapper (JALBELIX_LibraryFunctions): a simulated scanner with one attached device.
// StartAcquisition calls the callback from its own thread with a 1600x1500 frame drawn as finger prints every 100 ms;
// each stop (or, with auto-capture, the 100th frame) ends in exactly one end event carrying the last frame. A slap
// shows the fingers whose indicator LEDs are lit under manual LED control, else the whole slap.
using System;
using System.Threading;
using JALBELIX.JALBELIX_Defines.JALBELIX_AcquisitionProcessDefines;
using JALBELIX.JALBELIX_Defines.JALBELIX_DeviceCharacteristicsDefines;
using JALBELIX.JALBELIX_Defines.JALBELIX_VisualInterfaceLEDsDefines;
using JALBELIX.JALBELIX_FactoryMethods;

namespace JALBELIX
{
    public static class JALBELIX_LibraryFunctions
    {
        public const int Width = 1600, Height = 1500, FrameMs = 100, AutoCaptureFrames = 100;
        static readonly object sync = new object();
        static bool acquiring, stopRequested, manualLeds;
        static uint litLeds;
        static byte[] lastFrame = new byte[0];

        public static class JALBELIX_DeviceSettingRoutines
        {
            /// <summary>
            /// Always reports one fixed device with a fixed serial number and ignores the rest of
            /// list, whereas the real call lists the scanners actually attached.
            /// </summary>
            public static int JALBELIX_GetAttachedDeviceList(JALBELIX_DeviceInfoStruct[] list, out int count, out uint lockState)
            {
                list[0].DeviceID = JALBELIX_DeviceName.JALBELIX_DN_DS84C;
                list[0].DeviceSerialNumber = "GB84C-40217";
                count = 1;
                lockState = 0;
                return 0;
            }

            public static int JALBELIX_SetCurrentDevice(byte deviceId, string serialNumber) => 0;
        }

        public static class JALBELIX_ScanSettingsRoutines
        {
            public static int JALBELIX_EnableDrySkinImgEnhance(bool enable) => 0;

            public static int JALBELIX_EnableManualLEDControl(bool enable)
            {
                manualLeds = enable;
                return 0;
            }
        }

        public static class JALBELIX_ExternalDevicesControlRoutines
        {
            public static int JALBELIX_SetFingerIndicatorVUIState(uint mask, uint state, bool set)
            {
                litLeds = state == 0 ? litLeds & ~mask : litLeds | mask;
                return 0;
            }

            /// <summary>
            /// Plays no sound in this stub and ignores every argument, whereas the real routine
            /// plays the requested sound.
            /// </summary>
            public static int JALBELIX_Sound(byte sound, byte playback, byte repeat) => 0;
        }

        public static class JALBELIX_ValidFrameAcquiredRoutines
        {
            public static int JALBELIX_SetAutoCaptureBlocking(bool block) => 0;
            public static int JALBELIX_VUI_LED_BlinkDuringAcquisition(byte blink) => 0;

            /// <summary>The spread between the darkest and the lightest pixel of the last frame.</summary>
            public static int JALBELIX_GetFingerprintContrast(out byte contrast)
            {
                byte min = 255, max = 0;
                foreach (var p in lastFrame) { if (p < min) min = p; if (p > max) max = p; }
                contrast = (byte)(max > min ? max - min : 0);
                return 0;
            }

            /// <summary>The number of ridge pixels of the last frame.</summary>
            public static int JALBELIX_GetFingerprintSize(out uint size)
            {
                size = 0;
                foreach (var p in lastFrame) if (p < 128) size++;
                return 0;
            }
        }

        public static class JALBELIX_EndAcquisitionRoutines
        {
            public static int JALBELIX_ImageFinalization(byte[] frame) => 0;
        }

        public static class JALBELIX_ScanningRoutines
        {
            /// <summary>
            /// displayOptions, contrastLimit and completenessLimit are ignored here. Auto-capture
            /// ends on the 100th frame, not when the print meets quality limits as on a real
            /// scanner.
            /// </summary>
            public static int JALBELIX_StartAcquisition(uint objectToScan, uint options, JALBELIX_AcquisitionCallback callback, IntPtr user,
                uint displayOptions, byte contrastLimit, byte completenessLimit)
            {
                lock (sync)
                {
                    if (acquiring)
                        return (int)JALBELIX_ErrorCodes.JALBELIX_RC_DEVICE_IN_USE;
                    acquiring = true;
                    stopRequested = false;
                }
                var frame = Draw(objectToScan, manualLeds ? litLeds : 0);
                bool auto = (options & JALBELIX_AcquisitionOptions.JALBELIX_AO_AUTOCAPTURE) != 0;
                new Thread(() =>
                {
                    for (int n = 1; ; n++)
                    {
                        Thread.Sleep(FrameMs);
                        lastFrame = (byte[])frame.Clone();
                        bool end;
                        lock (sync) end = stopRequested || auto && n >= AutoCaptureFrames;
                        if (end)
                        {
                            lock (sync) acquiring = false;
                            callback(JALBELIX_AcquisitionEvents.JALBELIX_AE_ACQUISITION_END, 0, 0, lastFrame, Width, Height, 10, 10, 0, user);
                            return;
                        }
                        // The callback's return value is ignored here, so returning
                        // ACQUISITION_CALLBACK_RESULT_TERMINATE does not stop the frames, unlike
                        // the real library. Only JALBELIX_StopAcquisition or the auto-capture
                        // frame count ends them.
                        callback(JALBELIX_AcquisitionEvents.JALBELIX_AE_VALID_FRAME_ACQUIRED, 0, 0, lastFrame, Width, Height, 10, 10, 0, user);
                    }
                }) { IsBackground = true }.Start();
                return 0;
            }

            public static int JALBELIX_StopAcquisition()
            {
                lock (sync) stopRequested = acquiring;
                return 0;
            }
        }

        /// <summary>Draws the prints of the object: a slap's four fingers (or those lit), two thumbs, or one finger.</summary>
        static byte[] Draw(uint objectToScan, uint lit)
        {
            var frame = new byte[Width * Height];
            for (int i = 0; i < frame.Length; i++) frame[i] = 255;
            uint[] left = { JALBELIX_LEDMaskValues.JALBELIX_VIL_LITTLE_LEFT, JALBELIX_LEDMaskValues.JALBELIX_VIL_RING_LEFT, JALBELIX_LEDMaskValues.JALBELIX_VIL_MIDDLE_LEFT, JALBELIX_LEDMaskValues.JALBELIX_VIL_INDEX_LEFT };
            uint[] right = { JALBELIX_LEDMaskValues.JALBELIX_VIL_INDEX_RIGHT, JALBELIX_LEDMaskValues.JALBELIX_VIL_MIDDLE_RIGHT, JALBELIX_LEDMaskValues.JALBELIX_VIL_RING_RIGHT, JALBELIX_LEDMaskValues.JALBELIX_VIL_LITTLE_RIGHT };
            if (objectToScan == JALBELIX_ScannableObjects.JALBELIX_SO_SLAP_4_LEFT || objectToScan == JALBELIX_ScannableObjects.JALBELIX_SO_SLAP_4_RIGHT)
            {
                var hand = objectToScan == JALBELIX_ScannableObjects.JALBELIX_SO_SLAP_4_LEFT ? left : right;
                bool anyLit = Array.Exists(hand, m => (lit & m) != 0);
                for (int k = 0; k < 4; k++)
                    if (!anyLit || (lit & hand[k]) != 0)
                        Print(frame, 260 + 360 * k, 700, 120, 230);
            }
            else if (objectToScan == JALBELIX_ScannableObjects.JALBELIX_SO_SLAP_2_THUMBS)
            {
                Print(frame, 450, 800, 150, 240);
                Print(frame, 1150, 800, 150, 240);
            }
            else
                Print(frame, 800, 750, 150, 250);
            return frame;
        }

        /// <summary>An elliptic print with ridges that circle its core.</summary>
        static void Print(byte[] frame, int cx, int cy, int a, int b)
        {
            for (int y = cy - b; y <= cy + b; y++)
                for (int x = cx - a; x <= cx + a; x++)
                {
                    double dx = (x - cx) / (double)a, dy = (y - cy) / (double)b;
                    if (dx * dx + dy * dy > 1) continue;
                    double r = Math.Sqrt((x - cx) * (x - cx) + 0.4 * (y - cy) * (y - cy));
                    frame[y * Width + x] = (byte)(Math.Sin(r / 2.2) > 0 ? 40 : 210);
                }
        }
    }
}
