/*
 * Wraps a native iris-camera library reached through cmirisLib and a CMI_HANDLE. The container
 * constructor creates the handle, and OpenDevice then opens a device and allocates one
 * CaptureBuffers block sized by the library's preview buffer size. StartCapture sets the capture
 * mode and eye, then passes that block to the library. Callers then poll ReadEvent and
 * ReadDMEvent, return preview pointers through ReleaseBuffer, and finish with StopCapture and
 * CloseDevice, which frees the block. StartCapture, StopCapture and ForceCapture share one lock,
 * so on one instance they never overlap; the read methods take no lock.
 */
using System;
using System.Xml.Serialization;
using System.Threading;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace melsanix
{
    // Class to keep a pointer to the BMT buffer
    public class CaptureBuffers : SafeBuffer
    {
        /// <summary>
        /// Passing true makes the buffer own its memory, so ReleaseHandle frees it on Dispose or
        /// finalization. A reported size of zero or less allocates nothing and skips Initialize,
        /// which leaves the zero handle that SafeBuffer treats as invalid, so nothing is freed
        /// later.
        /// </summary>
        public CaptureBuffers(CMI_HANDLE cmiHandle) : base(true)
        {
            try {
                    int length = cmirisLib.cmi_getBufferSize(cmiHandle, CMI_PROPERTIES.IRPRO_BUF_PREVIEW, 0);
                    if (length > 0)
                    {
                        this.handle = Marshal.AllocCoTaskMem(length);
                        // Initialize records the byte count that StartCapture later reads back
                        // through ByteLength.
                        Initialize((uint)length);
                    }
            }
            catch(COMException e)
            {
            // This error goes to the console rather than the Logger, and is rethrown so OpenDevice
            // sees the failure.
            Console.WriteLine("COMException in cmi_getBufferSize: " + e.Message + " ErrorCode= " + e.ErrorCode);
            throw;
            }
        }
        /// <summary>
        /// Frees the block obtained from AllocCoTaskMem; returning true reports a successful
        /// release.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            Marshal.FreeCoTaskMem(this.handle);
            return true;
        }

    }



    /// <summary>
    /// The chosen value goes unchanged to cmi_setBMTMode in StartCapture.
    /// </summary>
    public enum BMTCaptureMode
    {
        BMT_AUTO_MODE = 0,
        BMT_MANUAL_MODE = 1,
        BMT_FAST_AUTO_MODE = 2,         // added to make faster capture mode available
        BMT_USER_MODE = 3,              // in this mode, BMT device will not control LED brightness, used by Cogent 5.0
    };

    /// <summary>
    /// Values count up from PREVIEW_FRAME_INFO = 0, so ERROR_VIDEO_STREAM_MISMATCH is 4; ReadEvent
    /// compares captureEventType against these.
    /// </summary>
    public enum CaptureEventType
    {
        PREVIEW_FRAME_INFO = 0,
        CAPTURE_DONE,
        IRIS_IMAGE_UNSELECTED,
        IRIS_IMAGES_SELECTED,
        ERROR_VIDEO_STREAM_MISMATCH,
    }



    public class CmiIris : System.ComponentModel.Component
    {
        private System.ComponentModel.IContainer components;
        private CMI_DEVICE_INFO curDeviceInfo = null;
        private CaptureBuffers buffers;
        private CMI_HANDLE cmiHandle;
        private bool isOpen = false;
        private bool isStart = false;

        /// <summary>
        /// Boxing the int gives each instance its own object, used only as the monitor shared by
        /// StartCapture, StopCapture and ForceCapture.
        /// </summary>
        private object CaptureLock = 1;

        /// <summary>
        /// Creates no library handle, so cmiHandle stays null when this constructor is used.
        /// </summary>
        public CmiIris()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        /// <summary>
        /// The only constructor that creates the library handle. The instance is added to the
        /// container first, so disposing the container also disposes it.
        /// </summary>
        public CmiIris(IContainer container)
        {

            container.Add(this);
            InitializeComponent();

            InitializeCmirisLib();
        }

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Logger.WriteEntry(DateTime.Now.ToString() + ": CmiIris.Dispose");
            // On the disposing path, the container's components go first, then the capture buffer,
            // then the library handle. A finalizer call with disposing false skips all three and
            // only reaches the base.
            if (disposing && components != null)
            {
                components.Dispose();
                if (buffers != null)
                {
                    Logger.WriteEntry(DateTime.Now.ToString() + ": buffers.Dispose() in CmiIris.Dispose");
                    buffers.Dispose();
                    buffers = null;
                }
                Logger.WriteEntry(DateTime.Now.ToString() + ": hCmi.Dispose() in CmiIris.Dispose");
                // Runs only when components is non-null, so the handle is released on the
                // disposing path alone; there is no handle after the parameterless constructor or
                // a failed creation.
                cmiHandle?.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        private void InitializeCmirisLib()
        {
            try
            {
                // A COMException is logged and leaves cmiHandle unset, so later calls fail
                // instead of this constructor.
                cmiHandle = cmirisLib.cmi_createCMIris(DeviceModel.CMI_BMT_MODEL);
            }
            catch (COMException e)
            {
                Logger.WriteEntry(DateTime.Now.ToString() + ": COMException in cmi_createCMIris: " + e.Message + " (ErrorCode=" + e.ErrorCode + ")");
            }
        }

        /// <summary>
        /// Waits up to timeout for a device-manager event and returns it on a 0 result. The codes
        /// -1, -2 and -3 all yield null, and the caller cannot tell them apart. Any other code is
        /// thrown as a Win32Exception carrying it, so a result of 5 becomes Win32Exception(5).
        /// </summary>
        public CMI_DM_EVENT ReadDMEvent(int timeout)
        {
            CMI_DM_EVENT evt = new CMI_DM_EVENT();

            int ret = cmirisLib.cmi_readDMEvent(cmiHandle, evt, timeout);
            switch (ret)
            {
                case 0:
                    return evt;
                case -1:
                    return null;
                case -2:
                    return null;
                case -3:
                    return null;
                default:
                    throw new System.ComponentModel.Win32Exception(ret);
            }
        }

        /// <summary>
        /// Any COMException from the cancel is swallowed, so a failed cancel goes unreported.
        /// </summary>
        public void CancelPendingReadDMEvent()
        {
            try
            {
                cmirisLib.cmi_cancelPendingReadDMEvent(cmiHandle);
            }
            catch (COMException)
            {
            }
        }

        public void CancelPendingReadEvent()
        {
        }

        /// <summary>
        /// The buffer is sized only after the open call succeeds. It is created once and reused on
        /// later opens until CloseDevice disposes it. A COMException from opening or sizing is
        /// logged and rethrown.
        /// </summary>
        public void OpenDevice(CMI_DEVICE_INFO info)
        {
            Logger.WriteEntry(DateTime.Now.ToString() + ": PPPPPP Open Device");
            try
            {
                cmirisLib.cmi_openDevice(cmiHandle, info);
                if (buffers == null)
                {
                    buffers = new CaptureBuffers(cmiHandle);
                }
            }
            catch (COMException e)
            {
                Logger.WriteEntry(DateTime.Now.ToString() + "PPPPPP Open Device" + e.ToString());
                throw;
            }
        }

        /// <summary>
        /// An ObjectDisposedException from the close call is ignored so that the buffer is still
        /// freed; other exceptions propagate to the caller.
        /// </summary>
        public void CloseDevice()
        {
            Logger.WriteEntry(DateTime.Now.ToString() + ": CmiIris.CloseDevice");
            try
            {
                Logger.WriteEntry(DateTime.Now.ToString() + ": cmiirislib.cmi_closeDevice() in CmiIris.CloseDevice");
                cmirisLib.cmi_closeDevice(cmiHandle);
            }
            catch (ObjectDisposedException)
            {
            }
            // Free up the buffers
            if (buffers != null)
            {
                Logger.WriteEntry(DateTime.Now.ToString() + ": buffers.Dispose() in CmiIris.CloseDevice");
                buffers.Dispose();
                buffers = null;
            }
        }

        public void StartCapture(BMTCaptureMode mode, WhichEye whichEye)
        {
            Logger.WriteEntry(DateTime.Now.ToString() + "PPPPPP StartCapture");
            // haveLock turns true only once Monitor.Enter actually takes the lock, so the finally
            // block never exits a monitor it does not hold.
            bool haveLock = false;
            try
            {
                Monitor.Enter(CaptureLock, ref haveLock);

                Logger.WriteEntry(DateTime.Now.ToString() + "PPPPPP StartCapture2");

                // Mode and eye are set before capture starts. A COMException from either of these
                // two calls is not caught here and reaches the caller after the finally block
                // releases the lock.
                cmirisLib.cmi_setBMTMode(cmiHandle, mode);
                cmirisLib.cmi_setWhichEye(cmiHandle, whichEye);
                try
                {
                    // buffers is non-null here, because OpenDevice throws when it cannot open the
                    // device or size its buffer.
                    cmirisLib.cmi_startCapture(cmiHandle, (int)buffers.ByteLength,buffers);
                }
                catch (COMException e)
                {
                    // A failed start is only logged, so StartCapture returns normally whether or
                    // not capture began.
                    Logger.WriteEntry(DateTime.Now.ToString() + ": COMException in CmiIris.StartCapture:\n" + e.Message +
                        " (ErrorCode="+e.ErrorCode+")\n" + e.StackTrace);
                }
            }
            finally
            {
                if (haveLock)
                {
                    Monitor.Exit(CaptureLock);
                }
            }
        }

        public void StopCapture()
        {
                // Takes the same lock as StartCapture, so a stop waits for any start in progress;
                // a failed stop is logged, not thrown.
                bool haveLock = false;
                try
                {
                    Monitor.Enter(CaptureLock, ref haveLock);

                    try
                    {
                        cmirisLib.cmi_stopCapture(cmiHandle);
                    }
                    catch (COMException e)
                    {
                        Logger.WriteEntry(DateTime.Now.ToString() + ": COMException in CmiIris.StopCapture:\n" + e.Message +
                            " (ErrorCode=" + e.ErrorCode + ")\n" + e.StackTrace);
                    }
                }
                finally
                {
                    if (haveLock)
                    {
                        Monitor.Exit(CaptureLock);
                    }
                }
        }

        public void ForceCapture()
        {
            // Same locking and logging pattern as StopCapture, wrapped around cmi_forceCapture.
            bool haveLock = false;
            try
            {
                Monitor.Enter(CaptureLock, ref haveLock);

                try
                {
                    cmirisLib.cmi_forceCapture(cmiHandle);
                }
                catch (COMException e)
                {
                    Logger.WriteEntry(DateTime.Now.ToString() + ": COMException in CmiIris.ForceCapture:\n" + e.Message +
                        " (ErrorCode=" + e.ErrorCode + ")\n" + e.StackTrace);
                }
            }
            finally
            {
                if (haveLock)
                {
                    Monitor.Exit(CaptureLock);
                }
            }
        }


        public void ClearEventQueue()
        {
        }

        // This function returns the call back event
        public CMI_EVENT ReadEvent(int timeout)
        {
            CMI_EVENT MyEvent = new CMI_EVENT();
            // Any non-zero result returns null with no error detail. On success, an
            // IRIS_IMAGES_SELECTED event also clears isStart before the event is returned.
            if (cmirisLib.cmi_readEvent(cmiHandle, MyEvent, timeout) == 0)
            {
                if (MyEvent.captureEventType == CaptureEventType.IRIS_IMAGES_SELECTED)
                    isStart = false;
                return MyEvent;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Passes the pointer back to the library through cmi_releasePreviewBuffer; a COMException
        /// is logged and swallowed.
        /// </summary>
        public void ReleaseBuffer(System.IntPtr buffer)
        {
            try
            {
                cmirisLib.cmi_releasePreviewBuffer(cmiHandle, buffer);
            }
            catch (COMException e)
            {
                Logger.WriteEntry(DateTime.Now.ToString() + ": COMException in CmiIris.ReleaseBuffer:\n" + e.Message +
                    " (ErrorCode=" + e.ErrorCode + ")\n" + e.StackTrace);
            }
        }

    } //class CmiIris


} //namespace melsanix
