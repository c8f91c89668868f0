// Stand-in for the CMITech iris camera SDK (cmirisLib and its CMI_* types), compiled into melsanix.exe: a simulated
// BMT-20 camera. One device is attached while the file "camera-removed" is absent from the program folder; while
// "camera-upside-down" exists the camera reports itself upside down. A capture gives 640x480 gray preview frames of drawn eyes, found from the
// sixth frame on, and selects the images on forceCapture or after 100 frames with every requested eye found.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace melsanix
{
    public enum DeviceModel { CMI_BMT_MODEL = 0 }
    public enum DMEventType { DEVICE_ARRIVAL = 0, DEVICE_REMOVAL = 1 }
    public enum CMI_PROPERTIES { IRPRO_BUF_PREVIEW = 0 }

    [Flags]
    public enum WhichEye { None = 0, LeftIris = 1, RightIris = 2, BothIris = 3 }

    public class CMI_DEVICE_INFO
    {
        public string modelName, hardwareRev, firmwareRev, serialNumber;
        public override string ToString() => modelName + " s/n " + serialNumber;
    }

    public class CMI_DM_EVENT
    {
        public DMEventType dmEventType;
        public CMI_DEVICE_INFO deviceInfo;
    }

    public class CMI_IMAGE_INFO
    {
        public IntPtr leftImage, rightImage;
        public int isDeviceUpSideDown;
        public int leftWidth, leftHeight, leftResolution, leftIrisCenterX, leftIrisCenterY, leftIrisRadius, leftPupilRadius, leftExposedIrisArea, leftLiveness;
        public int rightWidth, rightHeight, rightResolution, rightIrisCenterX, rightIrisCenterY, rightIrisRadius, rightPupilRadius, rightExposedIrisArea, rightLiveness;
        public byte leftIrisMargin, rightIrisMargin;
    }

    public class CMI_EVENT
    {
        public CaptureEventType captureEventType;
        public CMI_IMAGE_INFO imageInfo;
    }

    public class CMI_HANDLE : IDisposable
    {
        internal readonly ManualResetEvent Cancel = new ManualResetEvent(false);
        internal bool Attached;
        internal readonly object Sync = new object();
        internal bool Capturing, Force;
        internal WhichEye Eyes;
        internal int Frame, FoundFrames;
        internal readonly List<IntPtr> Kept = new List<IntPtr>();
        public void Dispose() => Cancel.Set();
    }

    public static class cmirisLib
    {
        public const int Width = 640, Height = 480, FoundFrom = 5, SelectAfter = 100, FrameMs = 100;
        static readonly string folder = Path.GetDirectoryName(typeof(cmirisLib).Assembly.Location);
        public static readonly string RemovedMarker = Path.Combine(folder, "camera-removed");
        public static readonly string UpSideDownMarker = Path.Combine(folder, "camera-upside-down");
        static readonly CMI_DEVICE_INFO device = new CMI_DEVICE_INFO
        { modelName = "BMT-20", hardwareRev = "1.2.0.0", firmwareRev = "2.4.1.0", serialNumber = "CMI20-000417" };

        public static CMI_HANDLE cmi_createCMIris(DeviceModel model) => new CMI_HANDLE();

        public static int cmi_getBufferSize(CMI_HANDLE h, CMI_PROPERTIES property, int index) => Width * Height * 2;

        /// <summary>Blocks until the camera is attached or removed; cancelling throws OperationCanceledException.</summary>
        public static int cmi_readDMEvent(CMI_HANDLE h, CMI_DM_EVENT evt, int timeout)
        {
            for (int waited = 0; timeout < 0 || waited <= timeout; waited += 200)
            {
                bool attached = !File.Exists(RemovedMarker);
                if (attached != h.Attached)
                {
                    h.Attached = attached;
                    evt.dmEventType = attached ? DMEventType.DEVICE_ARRIVAL : DMEventType.DEVICE_REMOVAL;
                    evt.deviceInfo = device;
                    return 0;
                }
                if (h.Cancel.WaitOne(200))
                    throw new OperationCanceledException();
            }
            return -1;
        }

        public static void cmi_cancelPendingReadDMEvent(CMI_HANDLE h) => h.Cancel.Set();

        /// <summary>
        /// Opens nothing and ignores info. It returns 0 even while the camera-removed marker
        /// exists, whereas the real call fails when no camera is present.
        /// </summary>
        public static int cmi_openDevice(CMI_HANDLE h, CMI_DEVICE_INFO info) => 0;

        public static int cmi_closeDevice(CMI_HANDLE h)
        {
            lock (h.Sync)
            {
                h.Capturing = false;
                h.Kept.ForEach(Marshal.FreeHGlobal);
                h.Kept.Clear();
            }
            return 0;
        }

        public static int cmi_setBMTMode(CMI_HANDLE h, BMTCaptureMode mode) => 0;

        public static int cmi_setWhichEye(CMI_HANDLE h, WhichEye eyes)
        {
            h.Eyes = eyes;
            return 0;
        }

        public static int cmi_startCapture(CMI_HANDLE h, int size, SafeBuffer buffer)
        {
            lock (h.Sync)
            {
                h.Capturing = true;
                h.Force = false;
                h.Frame = h.FoundFrames = 0;
            }
            return 0;
        }

        public static int cmi_stopCapture(CMI_HANDLE h)
        {
            h.Capturing = false;
            return 0;
        }

        public static int cmi_forceCapture(CMI_HANDLE h)
        {
            h.Force = true;
            return 0;
        }

        /// <summary>Waits one frame period; gives a preview frame, the selected images, or -1 when no capture runs.</summary>
        public static int cmi_readEvent(CMI_HANDLE h, CMI_EVENT ev, int timeout)
        {
            Thread.Sleep(FrameMs);
            lock (h.Sync)
            {
                if (!h.Capturing)
                    return -1;
                bool found = h.Frame++ >= FoundFrom;
                h.FoundFrames = found ? h.FoundFrames + 1 : 0;
                bool selected = h.Force || h.FoundFrames >= SelectAfter;
                ev.captureEventType = selected ? CaptureEventType.IRIS_IMAGES_SELECTED : CaptureEventType.PREVIEW_FRAME_INFO;
                ev.imageInfo = new CMI_IMAGE_INFO { isDeviceUpSideDown = File.Exists(UpSideDownMarker) ? 1 : 0 };
                int dx = h.Frame % 7 - 3;
                if ((h.Eyes & WhichEye.LeftIris) != 0)
                    ev.imageInfo.leftImage = DrawEye(ev.imageInfo, true, found || selected, 320 + dx, selected ? h : null);
                if ((h.Eyes & WhichEye.RightIris) != 0)
                    ev.imageInfo.rightImage = DrawEye(ev.imageInfo, false, found || selected, 320 - dx, selected ? h : null);
                if (selected)
                    h.Capturing = false;
                return 0;
            }
        }

        public static int cmi_releasePreviewBuffer(CMI_HANDLE h, IntPtr buffer)
        {
            Marshal.FreeHGlobal(buffer);
            return 0;
        }

        /// <summary>Draws one eye (an iris ring and a pupil on skin) and fills its image info; -1 when not found.</summary>
        static IntPtr DrawEye(CMI_IMAGE_INFO info, bool left, bool found, int cx, CMI_HANDLE keep)
        {
            const int cy = Height / 2, iris = 110, pupil = 40;
            var pixels = new byte[Width * Height];
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                {
                    int d2 = (x - cx) * (x - cx) + (y - cy) * (y - cy);
                    pixels[y * Width + x] = (byte)(!found ? 190 : d2 < pupil * pupil ? 20 : d2 < iris * iris ? 90 + (x + y) % 17 : 190);
                }
            IntPtr image = Marshal.AllocHGlobal(pixels.Length);
            Marshal.Copy(pixels, 0, image, pixels.Length);
            keep?.Kept.Add(image);
            int x0 = found ? cx : -1, y0 = found ? cy : -1, r = found ? iris : -1, p = found ? pupil : -1;
            if (left)
            {
                info.leftWidth = Width; info.leftHeight = Height; info.leftResolution = 250; info.leftIrisCenterX = x0;
                info.leftIrisCenterY = y0; info.leftIrisRadius = r; info.leftPupilRadius = p; info.leftExposedIrisArea = found ? 90 : 0;
            }
            else
            {
                info.rightWidth = Width; info.rightHeight = Height; info.rightResolution = 250; info.rightIrisCenterX = x0;
                info.rightIrisCenterY = y0; info.rightIrisRadius = r; info.rightPupilRadius = p; info.rightExposedIrisArea = found ? 90 : 0;
            }
            return image;
        }
    }
}
