/*
 * Bridges a fingerprint scanner to a device manager (DM) over TCP. Main starts two timers:
 * CheckDMState sets IsDMRunning from the process list, and PollAttachedDevice connects to the DM,
 * opens the main, video and sample listeners and sends arrival or removal XML. Incoming XML goes
 * through AddMsg, which saves it to a file and queues ReadXmlFromServer to parse it; a
 * StartCapture runs ProcessCaptureRequest, which picks a capture routine. Single-finger capture
 * clips each segmented finger into an ISO record in LastFrame, which the sample and video
 * listeners BER-encode. State is static and shared by timer, pool and client threads.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Threading;
using System.Text;
using System.Xml;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using JALBELIX.JALBELIX_Defines.JALBELIX_ConstantsAndEnumsDefines;
using JALBELIX.JALBELIX_Defines.JALBELIX_IndicatorsDefines;
using JALBELIX.JALBELIX_Defines.JALBELIX_DeviceCharacteristicsDefines;
using JALBELIX.JALBELIX_FactoryMethods;
using System.Drawing;
using GBFINIMG_NET_WRAPPER;
using JALBELIX.JALBELIX_Defines.JALBELIX_AcquisitionProcessDefines;
using LANTENIA;
using ZalteRo;
using System.DirectoryServices.Protocols;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Timers;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Timer = System.Timers.Timer;

namespace MelvoTra
{
    internal class Program
    {
        /// <summary>
        /// Created once, by the first StartConsole call. Its first tick comes after 20 s; PingDM
        /// then sets the interval to 30 s for every later tick.
        /// </summary>
        private static Timer PingT;
        public static NW_GBFINIMG_InputData objInputImg = null;
        public static NW_GBFINIMG_ProcessImage objProcessImg = null;
        /// <summary>
        /// Set in Main after the process cleanup. Nearly every catch block in the class writes its
        /// error text through it, next to the CSV row from logstocsv.
        /// </summary>
        public static ApplicationLogging Logs;

        #region Aadhaar_Code
        /// <summary>
        /// In this class these two sizes are read only by the diagnostic console line in
        /// CaptureSlapForSingleFinger.
        /// </summary>
        public static int LastFrameSizeX = 0;
        public static int LastFrameSizeY = 0;
        public static double LastFrameCurrentFrameRate = 0;
        public static double LastFrameNominalFrameRate = 0;
        public static uint LastDiagnosticValue = 0;

        /// <summary>
        /// First column of every CSV log row. It reads "-" until InitialiseDevice stores the serial
        /// number of the first attached device here.
        /// </summary>
        public static string dsrno = "-";
        public static string DMIp = "";
        public static string DMPort = "";
        /// <summary>
        /// Holds the requestId of the last DeviceCommandRequest element parsed. Responses to
        /// Subscribe, StartCapture, StopCapture and ForceCapture carry it, and each capture routine
        /// copies it into CaptureRequestId when it starts.
        /// </summary>
        public static string SvrRequestId = "";
        /// <summary>
        /// Identifier of this process toward the DM, made by CreateRequestID on each StartConsole
        /// call. Connect, arrival, removal and DM command responses are built with it.
        /// </summary>
        public static string RequestID = "";
        /// <summary>
        /// Local endpoint of the DM connection, as text, set by StartClient after each successful
        /// connect.
        /// </summary>
        public static string DeviceUri = "";
        /// <summary>
        /// Five digits taken from the device serial string by InitialiseDevice; it stays 1 until a
        /// device is set as current.
        /// </summary>
        public static int DeviceSerialNumber = 1;
        /// <summary>
        /// Text of the last chunk ReceiveMsg read from the DM connection.
        /// </summary>
        public static string msgrcvd = "";
        public static bool IsStopped = false;
        /// <summary>
        /// True once an arrival request has gone to the DM. PollAttachedDevice sends a removal and
        /// clears it when no device is attached; CheckDMState clears it when the DM process
        /// disappears, so a new arrival is sent after the DM returns. ConnectWithDM sends its
        /// connect request only while it is false.
        /// </summary>
        public static bool IsArrivalSent = false;
        /// <summary>
        /// Set by StartClient on a good or failed connect, and cleared by CheckDMState and
        /// PollAttachedDevice when the DM process is not found. PingDM pings only while it is true,
        /// and PollAttachedDevice reruns StartConsole while it is false.
        /// </summary>
        public static bool IsConnectedToDM = false;
        /// <summary>
        /// Written only by CheckDMState, every 300 ms; PollAttachedDevice does nothing but clear
        /// IsConnectedToDM while it is false.
        /// </summary>
        public static bool IsDMRunning = false;
        public static bool IsConsoleStoped = false;
        /// <summary>
        /// Image type for the segmentation input and the place option choice in the two- and
        /// three-finger routines. ReadXmlFromServer sets it from biometricPosition, and
        /// ProcessCaptureRequest sets it again before each capture.
        /// </summary>
        public static uint ObjToComp = 0;
        public static string responceid = "";
        /// <summary>
        /// Snapshot of SvrRequestId taken when a capture starts, so the CaptureComplete event of
        /// this capture keeps its id even if another DeviceCommandRequest arrives while the capture
        /// runs.
        /// </summary>
        public static string CaptureRequestId = "";
        /// <summary>
        /// requestIds gathered while parsing. ReadXmlFromServer starts at most one capture if the
        /// list is not empty, then clears it, so ids left from a message without a StartCapture are
        /// carried into the next parse.
        /// </summary>
        public static List<string> lstreqid = new List<string>();

        /// <summary>
        /// Outbound connection to the DM. StartClient closes and replaces it on every attempt;
        /// clientStream is its stream and ThrdReadData runs ReceiveMsg on it.
        /// </summary>
        static TcpClient client = null;
        static IPEndPoint serverEndPoint = null;
        static NetworkStream clientStream = null;
        static Thread ThrdReadData = null;
        /// <summary>
        /// ASCII encoder made in StartConsole. SendMsg, ReceiveMsg and HandleClientComm all use it,
        /// so none of them can run before StartConsole has executed once.
        /// </summary>
        static ASCIIEncoding encoder = null;

        /// <summary>
        /// Full frame read by CaptureSlapForSingleFinger and calSegmentation as 1600 by 1500 pixels
        /// of one byte each; ClipFrame indexes it as row * 1600 + column.
        /// </summary>
        public static byte[] CurrentFrame = null;
        /// <summary>
        /// Bitmap built and disposed inside each ClipFrame call over an unmanaged pixel block.
        /// </summary>
        public static Bitmap bmp = null;

        /// <summary>
        /// Pixels of the latest clipped finger, width by height bytes, as passed to GetISOData.
        /// </summary>
        public static byte[] CurrentFrameforSingleFing = null;
        /// <summary>
        /// ISO finger record of the latest clip, width * height + 46 bytes. The sample and video
        /// handlers encode it into their replies, and SampleHandleClientComm whitens its pixel part
        /// after each request it handles.
        /// </summary>
        public static byte[] LastFrame = null;

        private static Timer PollDevice;
        private static Timer PollDM;
        /// <summary>
        /// ReadXmlFromServer declares a local reader with this same name, so parsing never goes
        /// through this field.
        /// </summary>
        private static XmlTextReader XmlReader;
        /// <summary>
        /// Writer that AddMsg opens for each request file it saves and closes before queueing the
        /// parse; logstocsv uses a local writer of the same name instead.
        /// </summary>
        private static System.IO.StreamWriter FileWriter;
        /// <summary>
        /// Reader ComWithServer opens on each outgoing XML file; it is closed after the send.
        /// </summary>
        private static System.IO.StreamReader FileReader;
        /// <summary>
        /// Writes the request and response XML files into the base directory that ComWithServer
        /// then reads and sends. Created in StartConsole before CreateRequestID, which already
        /// writes a removal request through it.
        /// </summary>
        public static xmlClintOpr objXmlOpr = null;

        #region Server
        private static TcpListener ServertcpListener;
        private static Thread ServerlistenThread;
        private static ASCIIEncoding Serverencoder;
        /// <summary>
        /// Stream that SendMsg writes to when its Server flag is true. It is set on each accept and
        /// again by HandleClientComm before each message it passes on, so replies go to whichever
        /// client of the main listener spoke last.
        /// </summary>
        private static NetworkStream ServerclientStream;
        private static TcpClient Serverclient;

        /// <summary>
        /// These three flags keep the listeners from being started twice when PollAttachedDevice
        /// reruns StartConsole after a lost DM link; nothing in this class clears them.
        /// </summary>
        public static bool IsMainServerStarted = false;
        public static bool IsVideoServerStarted = false;
        public static bool IsSampleServerStarted = false;
        /// <summary>
        /// True from the moment a biometricPosition attribute is parsed until a capture routine
        /// returns normally. PollAttachedDevice skips its device query while it is true.
        /// </summary>
        public static bool IsAcquisitionInProcess = false;
        /// <summary>
        /// The inclination, quality and size values below are loaded by StartConsole from the
        /// Inclination, Quality and size settings sections.
        /// </summary>
        private static int index_finger_incli = 0;
        private static int middle_finger_incli = 0;
        private static int ring_finger_incli = 0;
        private static int little_finger_incli = 0;

        private static int index_finger_quality = 0;
        private static int middle_finger_quality = 0;
        private static int ring_finger_quality = 0;
        private static int little_finger_quality = 0;

        private static int index_finger_size = 0;
        private static int middle_finger_size = 0;
        private static int ring_finger_size = 0;
        private static int little_finger_size = 0;

        /// <summary>
        /// Clip size recorded by ClipFrame before its width is rounded down to a multiple of 4.
        /// </summary>
        public static int FrameSizeXforSingleFing = 0;
        public static int FrameSizeYforSingleFing = 0;
        /// <summary>
        /// Finger position byte that GetISOData writes into the record. ProcessCaptureRequest sets
        /// it per case, and every clip of one capture uses the same value.
        /// </summary>
        public static int FingerPosition = 0;
        /// <summary>
        /// Set by StopCapture and ForceCapture. It ends the start loop in each capture routine, and
        /// a routine that finds it set clears it and skips its own sound and CaptureComplete event.
        /// </summary>
        public static bool StopRequest = false;
        public static uint CurrentLedMask = 0;
        /// <summary>
        /// Device count from the latest FindAttachedDevices call, or 0 after a failed or empty
        /// query. PollAttachedDevice sends an arrival only when it is exactly 1 and a removal when
        /// it is 0.
        /// </summary>
        public static int CurrentAttachedDev = 0;

        /// <summary>
        /// Contrast and TargetRange are read from the CaptureOption settings section in Main.
        /// </summary>
        public static int Contrast = 100;
        public static int TargetRange = 100;
        /// <summary>
        /// The video handler writes a frame only while this is true, then clears it; ForceCapture
        /// also clears it.
        /// </summary>
        public static bool SendVideo = false;
        /// <summary>
        /// The sample handler answers a request only while this is true, then clears it. ClipFrame,
        /// ForceCapture and a video disconnect during acquisition set it.
        /// </summary>
        public static bool SendSample = false;
        /// <summary>
        /// Set when a StartCapture carries biometricPosition; StopConsole stops the acquisition on
        /// exit only while it is true and the device is attached.
        /// </summary>
        public static bool AcqStarted = false;

        public static bool RepeatAcquisition = true;
        /// <summary>
        /// Marks a capture as begun. ProcessCaptureRequest waits up to about 4 s for it to clear
        /// before setting it; StopCapture, a DeviceEventResponse with a requestId and a failed
        /// video read clear it.
        /// </summary>
        public static bool IsStartCapture = false;
        public static bool p1 = false;
        #endregion

        #region Video_Sample_Code
        public static TcpListener SampletcpListener;
        public static Thread SamplelistenThread;
        public static ASCIIEncoding Sampleencoder;

        /// <summary>
        /// SampleHandleClientComm reads and writes through this field rather than through the
        /// client passed to it, so a newer sample connection takes over the stream of an older
        /// handler thread.
        /// </summary>
        public static NetworkStream SampleclientStream;
        public static TcpClient Sampleclient;
        public static string Samplemsgrcvd = "";

        /// <summary>
        /// Reused for every sample request; each request overwrites the request id and the return
        /// part before the reply is encoded.
        /// </summary>
        private static ImageBERRequest SampleReq = new ImageBERRequest();
        private static ImageBERResponse SampleResp = new ImageBERResponse();
        private static ImageBERReturn Sampleret = new ImageBERReturn();
        private static ImageBERBiometricSample SampleBioSample = new ImageBERBiometricSample();

        public static TcpListener VideotcpListener;
        public static Thread VideolistenThread;
        public static ASCIIEncoding Videoencoder;


        public static NetworkStream VideoclientStream;
        public static TcpClient Videoclient;
        public static string Videomsgrcvd = "";
        /// <summary>
        /// Set to 1 on each video accept and raised by one per video read; capture start, a sample
        /// send and a DeviceEventResponse reset it to 0.
        /// </summary>
        public static int isstreamingon = 0;

        private static ImageBERRequest VideoReq = new ImageBERRequest();
        private static ImageBERResponse VideoResp = new ImageBERResponse();
        private static ImageBERReturn Videoret = new ImageBERReturn();
        private static ImageBERBiometricSample VideoBioSample = new ImageBERBiometricSample();
        #endregion
        #endregion

        #region trueSystem_Code
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetConsoleTextAttribute(IntPtr hConsoleOutput,
           int wAttributes);
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GetStdHandle(uint nStdHandle);

        /// <summary>
        /// Code 0 to 14 from the biometricPosition of the last StartCapture; ProcessCaptureRequest
        /// switches on it when no finger is listed as missing.
        /// </summary>
        public static uint ObjectToScan;
        /// <summary>
        /// MissingObjectCount counts MissingBiometric elements since the last StartCapture and can
        /// pass 4; MissingObject keeps the codes 1 to 10 of at most the first 4 of them.
        /// </summary>
        public static uint MissingObjectCount = 0;
        public static uint[] MissingObject = new uint[4];
        /// <summary>
        /// Raw allowManualCapture value; AutoCapture is only ever set to true from it here.
        /// </summary>
        public static string AutoCap = "";
        public static bool AutoCapture = true;
        public static int xcount = 0;
        /// <summary>
        /// Calls of logstocsv since its last folder size check; the check runs on every 26th call.
        /// </summary>
        public static int logscount = 0;
        /// <summary>
        /// Copy of the whole 4096-byte read buffer of the last DM message, cleared before each read
        /// and after each parse.
        /// </summary>
        public static byte[] CurrentXMLData = null;

        #endregion
        /// <summary>
        /// Runs on the main thread only until a line is read from the console; DM polling, device
        /// polling and all network work happen on timer, pool and listener threads. Only an empty
        /// line runs StopConsole.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {

                // A process that cannot be inspected or killed (another account's, or one that has
                // just exited) is left, and the start goes on.
                Process[] allProcs = Process.GetProcesses();
                foreach (Process p in allProcs)
                {
                    if (p.ProcessName.Equals("ZalteRo"))
                    {
                        try { p.Kill(); } catch (Exception) { }
                    }

                }
                // current process name
                Process curr = Process.GetCurrentProcess();
                // Every other running copy of this executable is killed. Comparing the MainModule
                // paths spares a program of the same name from another folder; reading MainModule
                // of a process of another account throws and that process is skipped.
                Process[] procs = Process.GetProcessesByName(curr.ProcessName);
                foreach (Process p in procs)
                {
                    try
                    {
                        if ((p.Id != curr.Id) && (p.MainModule.FileName == curr.MainModule.FileName))
                            p.Kill();
                    }
                    catch (Exception) { }
                }
                // Logs exists only from here on, after both kill loops.
                Logs = new ApplicationLogging();
                // Request files left from an earlier run are removed, because AddMsg refuses to
                // save a StartCapture, StopCapture or ForceCapture while its file still exists.
                DeleteAllxml();
                Console.WriteLine("-------------------------------------------------------------");
                Console.WriteLine("-------------------------------------------------------------\n\n");
                Console.WriteLine("-----------------Welcome To RenbeVex FP VDM----------------\n\n");
                Console.WriteLine("-------------------------------------------------------------");
                Console.WriteLine("-------------------------------------------------------------");
                Console.WriteLine("\nPRESS ENTER to EXIT From Console\n\n");

                // ReadSettingFromINI returns an empty string for a missing key, and
                // Convert.ToInt32 throws FormatException on it; the catch then skips creating both
                // timers, so nothing else starts.
                string ContrastValue = IniRW.ReadSettingFromINI("CaptureOption", "Contrast");
                Contrast = Convert.ToInt32(ContrastValue);
                string TargetRangeValue = IniRW.ReadSettingFromINI("CaptureOption", "TargetRange");
                TargetRange = Convert.ToInt32(TargetRangeValue);

                // PollDM checks every 300 ms whether the DM process runs. Both timer callbacks
                // stop their timer on entry and start it again at the end, so two runs of one
                // callback do not overlap.
                PollDM = new Timer();
                PollDM.Elapsed += new ElapsedEventHandler(CheckDMState);
                PollDM.Interval = 300;
                PollDM.Enabled = true;
                PollDM.Start();

                // Device polling every 2 s depends on IsDMRunning from the faster PollDM timer, so
                // nothing is connected before the first CheckDMState run has found the DM.
                PollDevice = new Timer();
                PollDevice.Elapsed += new ElapsedEventHandler(PollAttachedDevice);
                PollDevice.Interval = 2000;
                PollDevice.Enabled = true;
                PollDevice.Start();

                // Blocks the main thread; the timers keep working on their own threads meanwhile.
                string userKey = Console.ReadLine();
                if (userKey.CompareTo("") == 0)
                {
                    IsConsoleStoped = true;
                    StopConsole();
                }
            }
            catch (Exception Ex)
            {
                Logs.AddErrorLog("Error While Starting VDM Service Occured : " + Ex.Message);
            }
        }
        #region Aadhaar_Code
        /// <summary>
        /// Called by PollAttachedDevice whenever the DM link is down, so it can run many times. The
        /// null checks and started flags keep the ping timer, the frame buffer, the XML builder and
        /// the three listeners to one creation each, while a new RequestID and a new DM connection
        /// attempt happen on every call.
        /// </summary>
        private static void StartConsole()
        {
            try
            {
                #region Aadhaar_Code

                if (PingT == null)
                {
                    PingT = new Timer();
                    PingT.Elapsed += new ElapsedEventHandler(PingDM);
                    PingT.Interval = 20000;
                    PingT.Enabled = true;
                    PingT.Start();
                }
                // The four encoders are recreated on each call; each is a plain ASCIIEncoding and
                // holds no state.
                encoder = new ASCIIEncoding();
                Serverencoder = new ASCIIEncoding();
                Sampleencoder = new ASCIIEncoding();
                Videoencoder = new ASCIIEncoding();

                // A 2,400,000-byte buffer in CaptureGlobals is allocated once and kept for the
                // process lifetime.
                if (CaptureGlobals.CurrentScanedObject == null)
                {
                    CaptureGlobals.CurrentScanedObject = new byte[2400000];
                }
                if (CaptureGlobals.CurrentScanedObject == null)
                {
                    return;
                }
                // objXmlOpr has to exist before CreateRequestID, which writes a removal request
                // through it.
                if (objXmlOpr == null)
                {
                    objXmlOpr = new xmlClintOpr();
                }
                // Each reconnect uses a fresh id, so the DM sees a new identity after the link is
                // rebuilt.
                RequestID = CreateRequestID();
                ConnectWithDM();

                string ServerIp = IniRW.ReadSettingFromINI("VDMServerInfo", "VDMServerIp");
                string ServerPort = IniRW.ReadSettingFromINI("VDMServerInfo", "VDMServerPort");

                // A missing or non-numeric key here throws FormatException; the catch then skips
                // the listener starts below, which wait for a later StartConsole call.
                index_finger_incli = Convert.ToInt32(IniRW.ReadSettingFromINI("Inclination", "index_finger_incli"));
                middle_finger_incli = Convert.ToInt32(IniRW.ReadSettingFromINI("Inclination", "middle_finger_incli"));
                ring_finger_incli = Convert.ToInt32(IniRW.ReadSettingFromINI("Inclination", "ring_finger_incli"));
                little_finger_incli = Convert.ToInt32(IniRW.ReadSettingFromINI("Inclination", "little_finger_incli"));

                index_finger_size = Convert.ToInt32(IniRW.ReadSettingFromINI("size", "index_finger_size"));
                middle_finger_size = Convert.ToInt32(IniRW.ReadSettingFromINI("size", "middle_finger_size"));
                ring_finger_size = Convert.ToInt32(IniRW.ReadSettingFromINI("size", "ring_finger_size"));
                little_finger_size = Convert.ToInt32(IniRW.ReadSettingFromINI("size", "little_finger_size"));

                index_finger_quality = Convert.ToInt32(IniRW.ReadSettingFromINI("Quality", "index_finger_quality"));
                middle_finger_quality = Convert.ToInt32(IniRW.ReadSettingFromINI("Quality", "middle_finger_quality"));
                ring_finger_quality = Convert.ToInt32(IniRW.ReadSettingFromINI("Quality", "ring_finger_quality"));
                little_finger_quality = Convert.ToInt32(IniRW.ReadSettingFromINI("Quality", "little_finger_quality"));
                // The port numbers passed are not what the listeners bind to: each start method
                // reads its own address and port from its settings section.
                if (!IsMainServerStarted)
                {
                    StartServer(7906);
                    IsMainServerStarted = true;
                }
                if (!IsVideoServerStarted)
                {
                    StartVideoServer(1234);
                    IsVideoServerStarted = true;
                }
                if (!IsSampleServerStarted)
                {
                    StartSampleServer(5678);
                    IsSampleServerStarted = true;
                }

                #endregion
            }
            catch (Exception Ex)
            {
                Logs.AddErrorLog("Error Occured While Starting VDM Console : " + Ex.Message);
            }
        }

        /// <summary>
        /// Shuts down in order: the removal request goes out while the DM link is still open, then
        /// the acquisition is stopped, then the video, sample and main streams and listeners are
        /// closed, and last the three timers are disposed.
        /// </summary>
        private static void StopConsole()
        {
            try
            {
                #region Aadhaar_Code

                Console.WriteLine("Wait.... ");
                // Cleared first so acquisition logic that checks it does not start another scan
                // while the rest shuts down.
                RepeatAcquisition = false;
                DeleteAllxml();
                if (clientStream != null)
                {
                    Console.WriteLine("Sending Removal Request.... ");
                    // objXmlOpr writes RemovalRequest.xml and ComWithServer then reads that file
                    // back to send it; the two calls must stay in this order.
                    objXmlOpr.CreateRemovalRequest(RequestID);
                    ComWithServer(false, System.AppDomain.CurrentDomain.BaseDirectory + "RemovalRequest.xml");
                    logstocsv(dsrno, "RemovalRequest", "Success", "Console closed", DateTime.Now.ToString(), "Removal Request sent");
                    // The 5 s pause gives the DM time to take the removal before the socket below
                    // is closed.
                    Thread.Sleep(5000);
                    Console.WriteLine("Removal Request Send Successfully");
                    Console.WriteLine("Closing VDM Client....");
                    clientStream.Close();
                    client.Close();
                    Console.WriteLine("VDM Client Closed Successfully....");
                }
                // StopAcquisition runs only when an acquisition is still open, a device was found
                // by the last poll and a capture was requested since start.
                if (!CaptureGlobals.AcquisitionEnded && CurrentAttachedDev != 0)
                {
                    if (AcqStarted)
                    {
                        Console.WriteLine("Stoping Acquisition....");
                        JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                        Console.WriteLine("Acquisition Stoped Successfully....");
                    }
                }

                if (VideoclientStream != null)
                {
                    Console.WriteLine("Closing VDM Video Server....");
                    VideoclientStream.Close();
                    VideoclientStream.Dispose();
                    Console.WriteLine("VDM Video Server Closed Successfully....");
                }
                // Stopping a listener makes its blocked AcceptTcpClient throw, which ends its
                // listen thread through the catch of that thread.
                if (VideotcpListener != null)
                {
                    Console.WriteLine("Closing VDM Video Server....");
                    VideotcpListener.Stop();
                    VideotcpListener = null;
                    Console.WriteLine("VDM Video Server Closed Successfully....");
                }

                if (SampleclientStream != null)
                {
                    SampleclientStream.Close();
                    SampleclientStream.Dispose();
                }
                if (SampletcpListener != null)
                {
                    SampletcpListener.Stop();
                    SampletcpListener = null;
                }

                if (ServerclientStream != null)
                {
                    ServerclientStream.Close();
                    ServerclientStream.Dispose();
                }
                if (ServertcpListener != null)
                {
                    ServertcpListener.Stop();
                    ServertcpListener = null;
                }
                if (PingT != null)
                {
                    PingT.Enabled = false;
                    PingT.Dispose();
                }

                #region OtherDevice
                // Disposing both polling timers ends device and DM polling; a callback already
                // running may still finish.
                if (PollDevice != null)
                {
                    PollDevice.Enabled = false;
                    PollDevice.Dispose();
                }
                if (PollDM != null)
                {
                    PollDM.Enabled = false;
                    PollDM.Dispose();
                }
                #endregion

                GC.Collect();
                #endregion
            }
            catch (Exception Ex)
            {
                logstocsv(dsrno, "StopConsole", "Fail", "Error While Stoping VDM console", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error While Stoping VDM console Occured : " + Ex.Message);

                GC.Collect();
                DeleteAllxml();
            }
        }
        #endregion

        #region trueSystem_Code

        /// <summary>
        /// Captures a full slap or both thumbs. It starts the acquisition with
        /// CaptureUtils.AcquisitionCallback, waits for CaptureGlobals.AcquisitionEnded, then,
        /// unless a stop was requested, sounds the device and sends a CaptureComplete event to the
        /// main-listener client. It reports no error even when the acquisition never started.
        /// </summary>
        private static int CaptureSlap(uint SlapName)
        {
            Console.WriteLine("Enter capture called");
            try
            {
                // The id is fixed here so a later DeviceCommandRequest cannot change which request
                // this capture completes.
                CaptureRequestId = SvrRequestId;
                int AcqStatus = 0;
                isstreamingon = 0;
                xcount = 0;
                RepeatAcquisition = true;//To Countinue Scanning
                int Retval = 1;
                logstocsv(dsrno, "CaptureSlap", "Success", "Starting capture process", DateTime.Now.ToString(), "Capture object = "
                    + SlapName);
                #region Aadhaar_Code

                // Globals are reset before the start so AcquisitionEnded and the frame counter
                // from the previous capture do not end this wait early.
                CaptureUtils.ResetCaptureGlobals();

                #endregion

                Retval = 1;
                JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ScanSettingsRoutines.JALBELIX_EnableDrySkinImgEnhance(true);
                // Retval starts at 1, so the body runs once unless StopRequest is already set;
                // success ends the loop through its condition and failure through the break, which
                // leaves one start attempt in all.
                while (Retval != GBMSAPIReturnCodes.GBMSAPI_RET_NO_ERROR && Retval != (int)JALBELIX.JALBELIX_ErrorCodes.JALBELIX_RC_DEVICE_IN_USE
                        && StopRequest != true)
                {
                    Retval = JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines
                        .JALBELIX_StartAcquisition(SlapName, 17,
                        CaptureUtils.AcquisitionCallback,
                        IntPtr.Zero, 0, GBMSAPIBooleanValues.GBMSAPI_FALSE, 0);
                    if (Retval != GBMSAPIReturnCodes.GBMSAPI_RET_NO_ERROR)
                    {
                        logstocsv(dsrno, "CaptureSlap", "Fail", "Check RetVal value and compare with JALBELIX_ErrorCodes", DateTime.Now.ToString(), "RetVal = " + Retval);
                        break;
                    }
                    AcqStatus = 1;
                    logstocsv(dsrno, "CaptureSlap", "Success", "Acquisition Started", DateTime.Now.ToString(), "");
                }
                // This local int hides the static CurrentFrame byte array inside this method.
                int CurrentFrame = 0;
                // Busy wait on this thread; Application.DoEvents pumps pending messages on each
                // pass. When the start failed AcqStatus is still 0 and the loop is left at once;
                // otherwise it ends when the acquisition callback sets AcquisitionEnded.
                while (!CaptureGlobals.AcquisitionEnded)
                {
                    if (AcqStatus == 0)
                    {
                        break;
                    }
                    Application.DoEvents();
                    if (CurrentFrame != CaptureGlobals.FrameNumber)
                    {
                        CurrentFrame = CaptureGlobals.FrameNumber;
                    }
                }//While End
                // A stopped capture gets neither the sound nor an event from here; the
                // ForceCapture handler sends its own CaptureComplete.
                if (StopRequest)
                {
                    StopRequest = false;
                }
                else
                {
                    JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_Sound(
                        (byte)JALBELIX.JALBELIX_SoundControl.JALBELIX_SOUND_INDICATE_CAPTURE_OK, (byte)JALBELIX.JALBELIX_SoundPlaybackMethod.JALBELIX_SOUND_SYNCHRONOUS_PLAYBACK, 1);
                    logstocsv(dsrno, "CaptureSlap", "Success", "CaptureComplete.Acquisition Ended", DateTime.Now.ToString(), "");

                    // Server is true, so the event goes to the client of the main listener that
                    // spoke last, not to the DM link.
                    objXmlOpr.CreateDeviceEventRequest(CaptureRequestId, "CaptureComplete");
                    ComWithServer(true, System.AppDomain.CurrentDomain.BaseDirectory + "CaptureCompleteRequest.xml");

                }
                // Clearing this lets PollAttachedDevice query devices again on its next tick.
                IsAcquisitionInProcess = false;
                return GBMSAPIReturnCodes.GBMSAPI_RET_NO_ERROR;

            }
            catch (Exception Ex)
            {
                // The failure path sends CaptureComplete too, so the client that asked for the
                // capture still gets the event.
                objXmlOpr.CreateDeviceEventRequest(CaptureRequestId, "CaptureComplete");
                ComWithServer(true, System.AppDomain.CurrentDomain.BaseDirectory + "CaptureCompleteRequest.xml");
                logstocsv(dsrno, "CaptureSlap", "Fail", "Error in CaptureSlap", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error in CaptureSlap() Function Occured : " + Ex.Message);
                DeleteAllxml();
                // ProcessCaptureRequest ignores the value returned by every capture routine, so
                // this code is only seen by other callers.
                return (int)JALBELIX.JALBELIX_ErrorCodes.JALBELIX_RC_INTERNAL_ERROR2;
            }
        }

        /// <summary>
        /// Same start and wait as CaptureSlap, but with the single-finger acquisition callback;
        /// afterwards it segments the static 1600 by 1500 CurrentFrame and passes each segment box
        /// to calSegmentation, which clips the finger and builds the ISO record in LastFrame.
        /// </summary>
        private static int CaptureSlapForSingleFinger(uint SlapName)
        {
            Console.WriteLine("Enter capture called");
            try
            {

                CaptureRequestId = SvrRequestId;
                int AcqStatus = 0;
                isstreamingon = 0;
                xcount = 0;
                RepeatAcquisition = true;//To Countinue Scanning
                int Retval = 1;
                logstocsv(dsrno, "CaptureSlap", "Success", "Starting capture process", DateTime.Now.ToString(), "Capture object = "
                    + SlapName);
                #region Aadhaar_Code

                CaptureUtils.ResetCaptureGlobals();

                #endregion

                Retval = 1;
                JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ScanSettingsRoutines.JALBELIX_EnableDrySkinImgEnhance(true);
                while (Retval != GBMSAPIReturnCodes.GBMSAPI_RET_NO_ERROR && Retval != (int)JALBELIX.JALBELIX_ErrorCodes.JALBELIX_RC_DEVICE_IN_USE
                        && StopRequest != true)
                {
                    Retval = JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines
                        .JALBELIX_StartAcquisition(SlapName, 17,
                        CaptureUtils.AcquisitionCallbackSingleFing,
                        IntPtr.Zero, 0, GBMSAPIBooleanValues.GBMSAPI_FALSE, 0);
                    if (Retval != GBMSAPIReturnCodes.GBMSAPI_RET_NO_ERROR)
                    {
                        logstocsv(dsrno, "CaptureSlap", "Fail", "Check RetVal value and compare with JALBELIX_ErrorCodes", DateTime.Now.ToString(), "RetVal = " + Retval);
                        break;
                    }
                    AcqStatus = 1;
                    logstocsv(dsrno, "CaptureSlap", "Success", "Acquisition Started", DateTime.Now.ToString(), "");
                }
                // A different name from CaptureSlap is needed here, because the static
                // CurrentFrame array is read further down in this method.
                int CurrentFrameNumber = 0;
                while (!CaptureGlobals.AcquisitionEnded)
                {
                    if (AcqStatus == 0)
                    {
                        break;
                    }
                    Application.DoEvents();

                    if (CurrentFrameNumber != CaptureGlobals.FrameNumber)
                    {
                        CurrentFrameNumber = CaptureGlobals.FrameNumber;
                    }

                }//While End

                #region
                NW_GBFINIMG_OutputData op = null;
                int CurQuality = 0;
                int SegmentCount = 0;
                int SegQuality = 0;

                NW_GBFINIMG_InputData objInputImgfc = null;
                NW_GBFINIMG_ProcessImage objfc = null;
                // The diagnostic line reads CurrentFrame[0], so a null or empty frame throws here
                // and the catch still sends CaptureComplete.
                Console.WriteLine("**11*****************************" + CurrentFrame[0] + "length" + CurrentFrame.Length + "**X" + LastFrameSizeX + "**Y" + LastFrameSizeY + "**OC" + ObjToComp);
                // The input is always described as 1600 by 1500 with ObjToComp as image type and
                // fast preliminary segmentation, whatever finger was asked for.
                objInputImgfc = new NW_GBFINIMG_InputData(CurrentFrame, 1600, 1500,
                    ObjToComp, null,
                    NW_GBFINIMG_SEGMENTATION_OPTIONS.NW_GBFINIMG_FAST_PROCESSING_PRELIMINARY_SEGMENT_DATA,
                    1600, 1500);

                if (objInputImgfc != null)
                {
                    objfc = new NW_GBFINIMG_ProcessImage(objInputImgfc);


                    op = objfc.OutputAfterProcess;
                    // CurQuality is still 0 here, so only the diagnostic flag decides. The average
                    // uses integer division: qualities 70, 81 and 90 sum to 241, and 241 / 3 gives
                    // 80.
                    if (op.Diag.NW_GBFINIMG_NET_WRAPPER_NO_DIAG == true && CurQuality == 0)
                    {
                        if (op.Segment_List != null && op.Segment_List.Count > 0)
                        {
                            SegmentCount = op.Segment_List.Count;
                            for (int i = 0; i < op.Segment_List.Count; i++)
                                SegQuality = (int)(SegQuality + op.Segment_List[i].SegQuality);
                            SegQuality = SegQuality / op.Segment_List.Count;
                        }
                    }
                }




                // The branch depends on the hand, and the group constant, not the single finger,
                // is what calSegmentation receives as slap.
                if (SlapName == Aadhaar_SlapNames.LEFT_HAND_FOUR_FINGERS
                 || SlapName == Aadhaar_SlapNames.LEFT_INDEX
                 || SlapName == Aadhaar_SlapNames.LEFT_MIDDLE
                 || SlapName == Aadhaar_SlapNames.LEFT_RING
                 || SlapName == Aadhaar_SlapNames.LEFT_LITTLE)
                {
                    // Clipping happens only without a diagnostic; otherwise LastFrame keeps
                    // whatever an earlier capture left in it.
                    if (op.Diag.NW_GBFINIMG_NET_WRAPPER_NO_DIAG)
                    {
                        for (int i = 0; i < op.Segment_List.Count; i++)
                        {
                            // A lone segment with finger ID 0 takes the requested slap name
                            // instead, so a single-finger capture still carries a finger value.
                            int fingerID = Convert.ToInt32(op.Segment_List[i].FingerID);
                            if (fingerID == 0 && op.Segment_List.Count == 1)
                            {
                                fingerID = (int)SlapName;
                            }
                            // Arguments go right, left, top, bottom, matching the parameter order
                            // of calSegmentation. With several segments each call rebuilds
                            // LastFrame, so the last segment in the list is the one kept.
                            calSegmentation(op.Segment_List[i].SegBoundingBoxR, op.Segment_List[i].SegBoundingBoxL, op.Segment_List[i].SegBoundingBoxT, op.Segment_List[i].SegBoundingBoxB, (uint)fingerID, (int)Aadhaar_SlapNames.LEFT_HAND_FOUR_FINGERS);

                        }
                    }

                }
                else if (SlapName == Aadhaar_SlapNames.RIGHT_HAND_FOUR_FINGERS
                 || SlapName == Aadhaar_SlapNames.RIGHT_INDEX
                 || SlapName == Aadhaar_SlapNames.RIGHT_MIDDLE
                 || SlapName == Aadhaar_SlapNames.RIGHT_RING
                 || SlapName == Aadhaar_SlapNames.RIGHT_LITTLE)
                {
                    if (op.Diag.NW_GBFINIMG_NET_WRAPPER_NO_DIAG)
                    {
                        for (int i = 0; i < op.Segment_List.Count; i++)
                        {
                            int fingerID = Convert.ToInt32(op.Segment_List[i].FingerID);
                            if (fingerID == 0 && op.Segment_List.Count == 1)
                            {
                                fingerID = (int)SlapName;
                            }
                            calSegmentation(op.Segment_List[i].SegBoundingBoxR, op.Segment_List[i].SegBoundingBoxL, op.Segment_List[i].SegBoundingBoxT, op.Segment_List[i].SegBoundingBoxB, (uint)fingerID, (int)Aadhaar_SlapNames.RIGHT_HAND_FOUR_FINGERS);
                        }
                    }

                }
                else if (SlapName == Aadhaar_SlapNames.TWO_THUMBS
                     || SlapName == Aadhaar_SlapNames.RIGHT_THUMB
                     || SlapName == Aadhaar_SlapNames.LEFT_THUMB)
                {
                    // Thumb captures take the same path with TWO_THUMBS as the group value.
                    if (op.Diag.NW_GBFINIMG_NET_WRAPPER_NO_DIAG)
                    {
                        for (int i = 0; i < op.Segment_List.Count; i++)
                        {
                            int fingerID = Convert.ToInt32(op.Segment_List[i].FingerID);
                            if (fingerID == 0 && op.Segment_List.Count == 1)
                            {
                                fingerID = (int)SlapName;
                            }
                            calSegmentation(op.Segment_List[i].SegBoundingBoxR, op.Segment_List[i].SegBoundingBoxL, op.Segment_List[i].SegBoundingBoxT, op.Segment_List[i].SegBoundingBoxB, (uint)fingerID, (int)Aadhaar_SlapNames.TWO_THUMBS);
                        }
                    }

                }
                #endregion

                // Same stop handling as in CaptureSlap: a requested stop is consumed here and no
                // CaptureComplete is sent.
                if (StopRequest)
                {
                    StopRequest = false;
                }
                else
                {
                    JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_Sound(
                        (byte)JALBELIX.JALBELIX_SoundControl.JALBELIX_SOUND_INDICATE_CAPTURE_OK, (byte)JALBELIX.JALBELIX_SoundPlaybackMethod.JALBELIX_SOUND_SYNCHRONOUS_PLAYBACK, 1);
                    logstocsv(dsrno, "CaptureSlap", "Success", "CaptureComplete.Acquisition Ended", DateTime.Now.ToString(), "");

                    objXmlOpr.CreateDeviceEventRequest(CaptureRequestId, "CaptureComplete");
                    ComWithServer(true, System.AppDomain.CurrentDomain.BaseDirectory + "CaptureCompleteRequest.xml");

                }
                IsAcquisitionInProcess = false;
                return GBMSAPIReturnCodes.GBMSAPI_RET_NO_ERROR;

            }
            catch (Exception Ex)
            {
                objXmlOpr.CreateDeviceEventRequest(CaptureRequestId, "CaptureComplete");
                ComWithServer(true, System.AppDomain.CurrentDomain.BaseDirectory + "CaptureCompleteRequest.xml");
                logstocsv(dsrno, "CaptureSlap", "Fail", "Error in CaptureSlap", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error in CaptureSlap() Function Occured : " + Ex.Message);
                DeleteAllxml();
                return (int)JALBELIX.JALBELIX_ErrorCodes.JALBELIX_RC_INTERNAL_ERROR2;
            }
        }

        /// <summary>
        /// Captures a hand with one finger missing. It marks the object as a three-finger slap in
        /// CaptureGlobals, drives the finger indicators under manual LED control, starts the
        /// acquisition with a palm-in-range place option, waits for the end, and afterwards puts
        /// the indicators back under automatic control.
        /// </summary>
        private static int CaptureSlap3Objects(uint Slap3Name)
        {

            try
            {

                CaptureRequestId = SvrRequestId;
                int AcqStatus = 0;
                isstreamingon = 0;
                xcount = 0;
                #region Aadhaar_Code
                CaptureUtils.ResetCaptureGlobals();
                CaptureGlobals.CurrentObjectIsASlap3 = true;
                CaptureGlobals.Current3Slap = Slap3Name;
                #endregion
                #region TrueSystem_Code
                // Manual LED mode is switched on first; then every indicator is turned off and the
                // action button set to blink fast before the finger LEDs are lit.
                JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ScanSettingsRoutines.JALBELIX_EnableManualLEDControl(true);
                JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.
                    JALBELIX_SetFingerIndicatorVUIState(
                    uint.MaxValue,
                    (int)JALBELIX.JALBELIX_DeviceFingerIndicatorVUIState.JALBELIX_DEVICE_FINGER_INDICATOR_VUI_STATE_OFF, false);
                JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.
                    JALBELIX_SetFingerIndicatorVUIState(
                    (uint)JALBELIX.JALBELIX_HWButtonMasks.JALBELIX_HWBUTTON_HW_ACTION,
                    (int)JALBELIX.JALBELIX_DeviceFingerIndicatorVUIState.JALBELIX_DEVICE_FINGER_INDICATOR_VUI_STATE_BLINKING_FAST, false);
                // The mask of the fingers to place comes from the slap name and is also kept in
                // CurrentLedMask.
                uint ledMask = CaptureUtils.GetLedMaskFromSlapName(Slap3Name);
                CurrentLedMask = ledMask;
                // A zero mask returns INVALID_BIOMETRIC_OPTION before any acquisition starts and
                // without any CaptureComplete event.
                if (ledMask == 0)
                {
                    return (int)JALBELIX.JALBELIX_ErrorCodes.JALBELIX_RC_INVALID_BIOMETRIC_OPTION;
                }
                JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.
                    JALBELIX_SetFingerIndicatorVUIState(ledMask,
                    (int)JALBELIX.JALBELIX_DeviceFingerIndicatorVUIState.JALBELIX_DEVICE_FINGER_INDICATOR_VUI_STATE_STABLE_ON, false);
                // The place option comes from ObjToComp compared with 1 and 2; any other value
                // leaves Object at 0, and 0 is what StartAcquisition then receives.
                uint Object = 0;
                if (ObjToComp == 1)
                    Object = (uint)JALBELIX.JALBELIX_PlaceOptions.JALBELIX_POBJECT_LEFT_HAND_PALM_IN_RANGE;
                else if (ObjToComp == 2)
                    Object = (uint)JALBELIX.JALBELIX_PlaceOptions.JALBELIX_POBJECT_RIGHT_HAND_PALM_IN_RANGE;

                #endregion
                RepeatAcquisition = true;//To Countinue Scanning
                int Retval = 1;
                logstocsv(dsrno, "CaptureSlap", "Success", "Starting capture process", DateTime.Now.ToString(), "Capture object = "
                    + Slap3Name);
                #region Aadhaar_Code

                CaptureUtils.ResetCaptureGlobals();

                #endregion

                Retval = 1;
                JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ScanSettingsRoutines.JALBELIX_EnableDrySkinImgEnhance(true);
                while (Retval != GBMSAPIReturnCodes.GBMSAPI_RET_NO_ERROR && Retval != (int)JALBELIX.JALBELIX_ErrorCodes.JALBELIX_RC_DEVICE_IN_USE
                        && StopRequest != true)
                {
                    Retval = JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines
                        .JALBELIX_StartAcquisition(Object, 17,
                        CaptureUtils.AcquisitionCallback,
                        IntPtr.Zero, 0, GBMSAPIBooleanValues.GBMSAPI_FALSE, 0);
                    if (Retval != GBMSAPIReturnCodes.GBMSAPI_RET_NO_ERROR)
                    {
                        logstocsv(dsrno, "CaptureSlap", "Fail", "Check RetVal value and compare with JALBELIX_ErrorCodes", DateTime.Now.ToString(), "RetVal = " + Retval);
                        break;
                    }
                    AcqStatus = 1;
                    logstocsv(dsrno, "CaptureSlap", "Success", "Acquisition Started", DateTime.Now.ToString(), "");
                }
                int CurrentFrame = 0;
                while (!CaptureGlobals.AcquisitionEnded)
                {
                    if (AcqStatus == 0)
                    {
                        break;
                    }
                    Application.DoEvents();
                    #region Aadhaar_Code
                    if (CurrentFrame != CaptureGlobals.FrameNumber)
                    {
                        CurrentFrame = CaptureGlobals.FrameNumber;
                    }
                    #endregion
                }//While End
                if (StopRequest)
                {
                    StopRequest = false;
                }
                else
                {
                    JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_Sound(
                        (byte)JALBELIX.JALBELIX_SoundControl.JALBELIX_SOUND_INDICATE_CAPTURE_OK, (byte)JALBELIX.JALBELIX_SoundPlaybackMethod.JALBELIX_SOUND_SYNCHRONOUS_PLAYBACK, 1);
                    logstocsv(dsrno, "CaptureSlap", "Success", "CaptureComplete.Acquisition Ended", DateTime.Now.ToString(), "");

                    objXmlOpr.CreateDeviceEventRequest(CaptureRequestId, "CaptureComplete");
                    ComWithServer(true, System.AppDomain.CurrentDomain.BaseDirectory + "CaptureCompleteRequest.xml");

                }
                // After the wait the indicators are reset in the same order as before the start,
                // and manual LED mode is switched off.
                JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_SetFingerIndicatorVUIState(
                    uint.MaxValue,
                    (int)JALBELIX.JALBELIX_DeviceFingerIndicatorVUIState.JALBELIX_DEVICE_FINGER_INDICATOR_VUI_STATE_OFF, false);
                JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_SetFingerIndicatorVUIState(
                    (uint)JALBELIX.JALBELIX_HWButtonMasks.JALBELIX_HWBUTTON_HW_ACTION,
                    (int)JALBELIX.JALBELIX_DeviceFingerIndicatorVUIState.JALBELIX_DEVICE_FINGER_INDICATOR_VUI_STATE_BLINKING_FAST, false);
                JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ScanSettingsRoutines.JALBELIX_EnableManualLEDControl(false);
                IsAcquisitionInProcess = false;
                return GBMSAPIReturnCodes.GBMSAPI_RET_NO_ERROR;

            }
            catch (Exception Ex)
            {
                // Unlike the slap and single-finger routines, a failure here sends no
                // CaptureComplete event.
                Logs.AddErrorLog("Error in CaptureSlap3Objects() Function Occured : " + Ex.Message);

                logstocsv(dsrno, "CaptureSlap3Objects", "Fail", "Error in CaptureSlap3Objects", DateTime.Now.ToString(), Ex.Message);

                DeleteAllxml();
                return (int)JALBELIX.JALBELIX_ErrorCodes.JALBELIX_RC_INTERNAL_ERROR2;
            }
        }

        /// <summary>
        /// Two-missing-finger counterpart of CaptureSlap3Objects, with the same LED handling and
        /// place option choice; it marks CaptureGlobals as a two-finger slap instead.
        /// </summary>
        private static int CaptureSlap2Objects(uint Slap2Name)
        {
            try
            {

                CaptureRequestId = SvrRequestId;
                int AcqStatus = 0;
                isstreamingon = 0;
                xcount = 0;
                #region Aadhaar_Code
                CaptureUtils.ResetCaptureGlobals();
                CaptureGlobals.CurrentObjectIsASlap2 = true;
                CaptureGlobals.Current2Slap = Slap2Name;

                #endregion
                #region TrueSystem_Code
                JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ScanSettingsRoutines.JALBELIX_EnableManualLEDControl(true);
                JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.
                    JALBELIX_SetFingerIndicatorVUIState(
                    uint.MaxValue,
                    (int)JALBELIX.JALBELIX_DeviceFingerIndicatorVUIState.JALBELIX_DEVICE_FINGER_INDICATOR_VUI_STATE_OFF, false);
                JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.
                    JALBELIX_SetFingerIndicatorVUIState(
                    (uint)JALBELIX.JALBELIX_HWButtonMasks.JALBELIX_HWBUTTON_HW_ACTION,
                    (int)JALBELIX.JALBELIX_DeviceFingerIndicatorVUIState.JALBELIX_DEVICE_FINGER_INDICATOR_VUI_STATE_BLINKING_FAST, false);
                uint ledMask = CaptureUtils.GetLedMaskFromSlapName(Slap2Name);
                CurrentLedMask = ledMask;
                if (ledMask == 0)
                {
                    return (int)JALBELIX.JALBELIX_ErrorCodes.JALBELIX_RC_INVALID_BIOMETRIC_OPTION;
                }
                // Only the LEDs of the fingers to be placed are lit steadily; the mask comes from
                // the two-finger slap name.
                JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.
                    JALBELIX_SetFingerIndicatorVUIState(ledMask,
                    (int)JALBELIX.JALBELIX_DeviceFingerIndicatorVUIState.JALBELIX_DEVICE_FINGER_INDICATOR_VUI_STATE_STABLE_ON, false);

                #endregion
                RepeatAcquisition = true;//To Countinue Scanning
                uint Object = 0;
                if (ObjToComp == 1)
                    Object = (uint)JALBELIX.JALBELIX_PlaceOptions.JALBELIX_POBJECT_LEFT_HAND_PALM_IN_RANGE;
                else if (ObjToComp == 2)
                    Object = (uint)JALBELIX.JALBELIX_PlaceOptions.JALBELIX_POBJECT_RIGHT_HAND_PALM_IN_RANGE;
                int Retval = 1;
                logstocsv(dsrno, "CaptureSlap", "Success", "Starting capture process", DateTime.Now.ToString(), "Capture object = "
                    + Slap2Name);
                #region Aadhaar_Code

                CaptureUtils.ResetCaptureGlobals();

                #endregion

                Retval = 1;
                JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ScanSettingsRoutines.JALBELIX_EnableDrySkinImgEnhance(true);
                while (Retval != GBMSAPIReturnCodes.GBMSAPI_RET_NO_ERROR && Retval != (int)JALBELIX.JALBELIX_ErrorCodes.JALBELIX_RC_DEVICE_IN_USE
                        && StopRequest != true)
                {
                    Retval = JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines
                        .JALBELIX_StartAcquisition(Object, 17,
                        CaptureUtils.AcquisitionCallback,
                        IntPtr.Zero, 0, GBMSAPIBooleanValues.GBMSAPI_FALSE, 0);
                    if (Retval != GBMSAPIReturnCodes.GBMSAPI_RET_NO_ERROR)
                    {
                        logstocsv(dsrno, "CaptureSlap", "Fail", "Check RetVal value and campare with JALBELIX_ErrorCodes", DateTime.Now.ToString(), "RetVal = " + Retval);
                        break;
                    }
                    AcqStatus = 1;
                    logstocsv(dsrno, "CaptureSlap", "Success", "Acquisition Started", DateTime.Now.ToString(), "");
                }
                int CurrentFrame = 0;
                while (!CaptureGlobals.AcquisitionEnded)
                {
                    if (AcqStatus == 0)
                    {
                        break;
                    }
                    Application.DoEvents();
                    #region Aadhaar_Code
                    if (CurrentFrame != CaptureGlobals.FrameNumber)
                    {
                        CurrentFrame = CaptureGlobals.FrameNumber;
                    }
                    #endregion
                }//While End
                if (StopRequest)
                {
                    StopRequest = false;
                }
                else
                {
                    JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_Sound(
                        (byte)JALBELIX.JALBELIX_SoundControl.JALBELIX_SOUND_INDICATE_CAPTURE_OK, (byte)JALBELIX.JALBELIX_SoundPlaybackMethod.JALBELIX_SOUND_SYNCHRONOUS_PLAYBACK, 1);
                    logstocsv(dsrno, "CaptureSlap", "Success", "CaptureComplete.Acquisition Ended", DateTime.Now.ToString(), "");

                    objXmlOpr.CreateDeviceEventRequest(CaptureRequestId, "CaptureComplete");
                    ComWithServer(true, System.AppDomain.CurrentDomain.BaseDirectory + "CaptureCompleteRequest.xml");

                }
                JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_SetFingerIndicatorVUIState(
                    uint.MaxValue,
                    (int)JALBELIX.JALBELIX_DeviceFingerIndicatorVUIState.JALBELIX_DEVICE_FINGER_INDICATOR_VUI_STATE_OFF, false);
                JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_SetFingerIndicatorVUIState(
                    (uint)JALBELIX.JALBELIX_HWButtonMasks.JALBELIX_HWBUTTON_HW_ACTION,
                    (int)JALBELIX.JALBELIX_DeviceFingerIndicatorVUIState.JALBELIX_DEVICE_FINGER_INDICATOR_VUI_STATE_BLINKING_FAST, false);
                // Leaving manual LED mode hands the indicators back to the library after the
                // capture.
                JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ScanSettingsRoutines.JALBELIX_EnableManualLEDControl(false);
                IsAcquisitionInProcess = false;
                return GBMSAPIReturnCodes.GBMSAPI_RET_NO_ERROR;

            }
            catch (Exception Ex)
            {
                DeleteAllxml();
                logstocsv(dsrno, "CaptureSlap2Objects", "Fail", "Error in CaptureSlap2Objects", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error in CaptureSlap2Objects() Function Occured : " + Ex.Message);
                return (int)JALBELIX.JALBELIX_ErrorCodes.JALBELIX_RC_INTERNAL_ERROR2;
            }
        }

        /// <summary>
        /// Queries the library for plugged devices into an array of the library's maximum size. On
        /// an error code it lets GBMSAPI_Util report the code; on a zero count it logs and prints a
        /// prompt. Either way it sets CurrentAttachedDev to 0 and returns false; otherwise it
        /// stores the count and returns true.
        /// </summary>
        public static bool FindAttachedDevices()
        {
            try
            {
                // Every slot is created before the call, because the query fills existing structs.
                JALBELIX_DeviceInfoStruct[] DevInfoArr = new JALBELIX_DeviceInfoStruct[JALBELIX_DeviceInfoConstants.JALBELIX_MAX_PLUGGED_DEVICE_NUM];
                for (int i = 0; i < JALBELIX_DeviceInfoConstants.JALBELIX_MAX_PLUGGED_DEVICE_NUM; i++)
                {
                    DevInfoArr[i] = new JALBELIX_DeviceInfoStruct();
                }

                int AttachedDeviceCount;
                uint ExtendedRetCode;
                int retval = JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_DeviceSettingRoutines
                    .JALBELIX_GetAttachedDeviceList(DevInfoArr, out AttachedDeviceCount, out
                    ExtendedRetCode);
                if (retval != GBMSAPIReturnCodes.GBMSAPI_RET_NO_ERROR || AttachedDeviceCount <= 0)
                {
                    if (retval != GBMSAPIReturnCodes.GBMSAPI_RET_NO_ERROR)
                    {
                        GBMSAPI_Util.GBMSAPI_ManageErrors(retval, ExtendedRetCode, "FindAttachedDevices");
                    }
                    else
                    {
                        Logs.AddErrorLog("No Device is Attached to System");
                        Console.WriteLine("No Device is Attached to System...\n Please Connect Device !");
                        logstocsv(dsrno, "FindAttachedDevices", "Success", "No Device is Attached to System", DateTime.Now.ToString(), "");


                    }
                    CurrentAttachedDev = 0;
                    return false;
                }

                CurrentAttachedDev = AttachedDeviceCount;

                for (int i = 0; i < AttachedDeviceCount; i++)
                {
                    string StrOut = GBMSAPI_Util.GBMSAPI_GetDevNameFromDevID(DevInfoArr[i].DeviceID);
                    StrOut = StrOut + " " + DevInfoArr[i].DeviceSerialNumber;
                }
                return true;

            }
            catch (Exception Ex)
            {

                logstocsv(dsrno, "FindAttachedDevices", "Fail", "", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error in FindAttachedDevices() Function Occured : " + Ex.Message);
                return false;
            }
        }

        #endregion

        #region Aadhaar_Code
        /// <summary>
        /// Builds a GUID from three random values and 8 crypto-random bytes. Random.Next excludes
        /// its upper bound, so the first group is 1111 to 9998 and the next two 11 to 98 and 10 to
        /// 98; for example 4321 prints as the group 000010e1. It stores the result in RequestID and
        /// writes a removal request with it.
        /// </summary>
        public static string CreateRequestID()
        {
            try
            {
                byte[] data = new byte[8];
                RandomNumberGenerator rng = RandomNumberGenerator.Create();
                rng.GetBytes(data);
                Random rd = new Random();
                Guid g = new Guid(rd.Next(1111, 9999), (short)rd.Next(11, 99),
                      (short)rd.Next(10, 99), data);
                RequestID = g.ToString();
                // Side effect: RemovalRequest.xml is rewritten with the new id, so a later removal
                // send carries it.
                objXmlOpr.CreateRemovalRequest(RequestID);
                return RequestID;
            }
            catch (Exception Ex)
            {
                Logs.AddErrorLog("Errror Occured while cretating Requiest ID to communicate with AADHAAR DM : " + Ex.Message);
                // On failure the fixed id is returned but RequestID is not set. AddMsg treats any
                // message containing this same id as a ping reply.
                return "B2C0D7A4-8B8C-4F70-BEBE-713B049F5F5B";
            }
        }

        /// <summary>
        /// Sends the whole text of an XML file written earlier by objXmlOpr or kept on disk: Server
        /// true sends to the main-listener client, false to the DM. A missing file throws in the
        /// reader and the catch logs it, so nothing is sent.
        /// </summary>
        public static void ComWithServer(bool Server, string ComXmlPath)
        {

            try
            {
                // The file is read fully before sending, and the reader is closed after SendMsg
                // returns.
                FileReader = new System.IO.StreamReader(ComXmlPath);
                string value = FileReader.ReadToEnd();
                SendMsg(Server, value);
                FileReader.Close();

            }
            catch (Exception Ex)
            {
                logstocsv(dsrno, "ComWithServer", "Fail", "Error in ComWithServer", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error in reading xml file in ComWithServer() : " + Ex.Message);
            }
        }

        /// <summary>
        /// Encodes the text as ASCII, where each non-ASCII character becomes '?', and writes it in
        /// one call. Server messages go to ServerclientStream. DM messages go over the current
        /// link, or, when the link is down, over the first port in the DMServerStartPort to
        /// DMServerEndPort range where connect and write succeed.
        /// </summary>
        private static void SendMsg(bool Server, string msg)
        {
            byte[] buffer = encoder.GetBytes(msg);
            try
            {

                if (Server)
                {
                    // Writes to whichever main-listener client HandleClientComm set last.
                    ServerclientStream.Write(buffer, 0, buffer.Length);
                    ServerclientStream.Flush();
                    logstocsv(dsrno, "SendMsg", "Success", "message sent", DateTime.Now.ToString(), msg);
                }
                else
                {
                    if (client.Connected)
                    {
                        clientStream.Write(buffer, 0, buffer.Length);
                        clientStream.Flush();

                    }
                    else
                    {
                        #region testing
                        // Port scan: with start 7000 and end 7002, at most three ports are tried,
                        // each after the 1.2 s wait inside StartClient, and the first write that
                        // does not throw ends the scan.
                        string IpAddrs = IniRW.ReadSettingFromINI("DMServerInfo", "DMServerIp");
                        string StartPort = IniRW.ReadSettingFromINI("DMServerInfo", "DMServerStartPort");
                        string EndPort = IniRW.ReadSettingFromINI("DMServerInfo", "DMServerEndPort");
                        int Port = Convert.ToInt32(StartPort);
                        while (Port <= Convert.ToInt32(EndPort))
                        {
                            try
                            {
                                StartClient(IpAddrs, Port);
                                clientStream.Write(buffer, 0, buffer.Length);
                                clientStream.Flush();
                                break;
                            }
                            catch (Exception Ex)
                            {

                            }

                            Port++;
                        }
                        #endregion
                    }
                }
                // The message is logged only after the chosen path has finished without an
                // exception.
                Logs.AddLog(msg);

            }

            catch (Exception Ex)
            {
                logstocsv(dsrno, "SendMsg", "Fail", "Unable To write data", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error in SendMsg() function : " + Ex.Message);
                // Only a message for the DM is sent again, on a new link to the DM of the settings.
                if (!Server)
                {
                    // The retry write is outside any try, so an exception from it goes up to
                    // ComWithServer, which logs it.
                    StartClient(IniRW.ReadSettingFromINI("DMServerInfo", "DMServerIp"), Convert.ToInt32(IniRW.ReadSettingFromINI("DMServerInfo", "DMServerStartPort")));
                    if (IsConnectedToDM)
                    {
                        clientStream.Write(buffer, 0, buffer.Length);
                        clientStream.Flush();
                    }
                }
                // Pending request files are removed after a failed send, so the next request of
                // each kind is accepted again.
                DeleteAllxml();
            }

        }

        /// <summary>
        /// Runs on its own thread for each connection made by StartClient. Each Read of up to 4096
        /// bytes is handled as one whole message, so text split across reads or several messages in
        /// one read reach AddMsg as they arrived. A read error or a zero-byte read, when the DM
        /// closes, ends the thread.
        /// </summary>
        private static void ReceiveMsg()
        {
            try
            {
                byte[] buffer = new byte[4096];

                while (true)
                {
                    int Readbytes = 0;
                    try
                    {
                        Readbytes = clientStream.Read(buffer, 0, 4096);
                        CurrentXMLData = null;
                    }
                    catch
                    {
                        break;
                    }


                    if (Readbytes == 0)
                    {
                        break;
                    }

                    msgrcvd = encoder.GetString(buffer, 0, Readbytes);
                    // The whole 4096-byte buffer is kept, including bytes past Readbytes left from
                    // earlier reads.
                    CurrentXMLData = new byte[buffer.Length];
                    buffer.CopyTo(CurrentXMLData, 0);
                    Logs.AddLog(msgrcvd);
                    // False marks the text as coming from the DM, so messages of no known kind are
                    // saved as CurrentClientXml.xml.
                    UpdateMsg(false, msgrcvd);

                }
            }
            catch (Exception Ex)
            {
                logstocsv(dsrno, "ReceiveMsg", "Fail", "Failed to receive client message", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error in ReceiveMsg() Function : " + Ex.Message);
            }


        }

        private static void UpdateMsg(bool Server, string MessageForRead)
        {

            AddMsg(Server, MessageForRead);

        }

        /// <summary>
        /// Routes a received message by substring. Text with the fixed ping id is only logged;
        /// StartCapture, StopCapture and ForceCapture are each saved to their own file, but only
        /// when no such file exists yet; any other text is saved as the current server or client
        /// XML. Each saved file is parsed on a pool thread.
        /// </summary>
        public static void AddMsg(bool Server, string Xmlmessage)
        {
            try
            {

                string Filepath = "";


                if (Xmlmessage.Contains("B2C0D7A4-8B8C-4F70-BEBE-713B049F5F5B"))
                {
                    logstocsv(dsrno, "Ping_Responce", "Success", "Responce for ping received", DateTime.Now.ToString(), "");
                }

                if (!Xmlmessage.Contains("B2C0D7A4-8B8C-4F70-BEBE-713B049F5F5B"))
                {
                    // The checks run in this order, so a message containing both StartCapture and
                    // StopCapture is handled as a start.
                    if (Xmlmessage.Contains("StartCapture"))
                    {
                        // While an earlier StartCapturenew.xml still exists, a new StartCapture is
                        // neither saved nor parsed: Filepath stays empty and nothing is queued.
                        // ReadXmlFromServer removes the file only after its capture has finished.
                        if (!File.Exists(System.AppDomain.CurrentDomain.BaseDirectory +
                        "StartCapturenew.xml"))
                        {
                            FileWriter = new System.IO.StreamWriter(System.AppDomain.CurrentDomain.BaseDirectory +
                            "StartCapturenew.xml");
                            FileWriter.WriteLine(Xmlmessage);
                            FileWriter.Flush();
                            Filepath = System.AppDomain.CurrentDomain.BaseDirectory + "StartCapturenew.xml";

                            logstocsv(dsrno, "Request", "Received", "StartCapture request received", DateTime.Now.ToString(), Xmlmessage);
                        }

                    }
                    else if (Xmlmessage.Contains("StopCapture"))
                    {
                        if (!File.Exists(System.AppDomain.CurrentDomain.BaseDirectory +
                       "StopCapturenew.xml"))
                        {
                            FileWriter = new System.IO.StreamWriter(System.AppDomain.CurrentDomain.BaseDirectory +
                          "StopCapturenew.xml");
                            FileWriter.WriteLine(Xmlmessage);
                            FileWriter.Flush();
                            Filepath = System.AppDomain.CurrentDomain.BaseDirectory + "StopCapturenew.xml";

                            logstocsv(dsrno, "Request", "Received", "StopCapture request received", DateTime.Now.ToString(), Xmlmessage);
                        }

                    }
                    else if (Xmlmessage.Contains("ForceCapture"))
                    {
                        if (!File.Exists(System.AppDomain.CurrentDomain.BaseDirectory +
                      "ForceCapturenew.xml"))
                        {
                            FileWriter = new System.IO.StreamWriter(System.AppDomain.CurrentDomain.BaseDirectory +
                         "ForceCapturenew.xml");
                            FileWriter.WriteLine(Xmlmessage);
                            FileWriter.Flush();
                            Filepath = System.AppDomain.CurrentDomain.BaseDirectory + "ForceCapturenew.xml";

                            logstocsv(dsrno, "Request", "Received", "ForceCapture request received", DateTime.Now.ToString(), Xmlmessage);
                        }

                    }
                    else
                    {
                        // Other messages replace the same file on each arrival, so a parse still
                        // queued for it may read a newer message.
                        if (Server)
                        {
                            FileWriter = new System.IO.StreamWriter(System.AppDomain.CurrentDomain.BaseDirectory +
                           "CurrentServerXml.xml");
                            Filepath = System.AppDomain.CurrentDomain.BaseDirectory + "CurrentServerXml.xml";
                        }
                        else
                        {
                            FileWriter = new System.IO.StreamWriter(System.AppDomain.CurrentDomain.BaseDirectory +
                          "CurrentClientXml.xml");
                            Filepath = System.AppDomain.CurrentDomain.BaseDirectory + "CurrentClientXml.xml";
                        }

                        FileWriter.WriteLine(Xmlmessage);
                        FileWriter.Flush();


                    }
                    // The writer is closed before queueing, so the parser thread can open the
                    // finished file.
                    FileWriter.Close();
                    // Parsing runs on the thread pool, in parallel with the receive loops and with
                    // other parses.
                    if (Filepath != "")
                        ThreadPool.QueueUserWorkItem(ReadXmlFromServer, Filepath);
                }
            }
            catch (Exception Ex)
            {
                logstocsv(dsrno, "Request", "Fail", "Failed to read received request", DateTime.Now.ToString(), Ex.Message);
                FileWriter.Close();
                Logs.AddErrorLog("Error in AddMsg() Function : " + Ex.Message);
                DeleteAllxml();
            }
        }

        /// <summary>
        /// Deletes the three request files whose presence blocks AddMsg from saving new ones.
        /// Called at start, on exit and in most error paths; the current server and client XML
        /// files are left alone.
        /// </summary>
        public static void DeleteAllxml()
        {
            try
            {
                if (File.Exists(System.AppDomain.CurrentDomain.BaseDirectory +
                                  "StartCapturenew.xml"))
                {
                    System.IO.FileInfo SourceFile = new System.IO.FileInfo(System.AppDomain.CurrentDomain.BaseDirectory +
                        "StartCapturenew.xml");
                    SourceFile.Delete();
                }

                if (File.Exists(System.AppDomain.CurrentDomain.BaseDirectory +
                                  "StopCapturenew.xml"))
                {
                    System.IO.FileInfo SourceFile = new System.IO.FileInfo(System.AppDomain.CurrentDomain.BaseDirectory +
                        "StopCapturenew.xml");
                    SourceFile.Delete();
                }
                if (File.Exists(System.AppDomain.CurrentDomain.BaseDirectory +
                                  "ForceCapturenew.xml"))
                {
                    System.IO.FileInfo SourceFile = new System.IO.FileInfo(System.AppDomain.CurrentDomain.BaseDirectory +
                        "ForceCapturenew.xml");
                    SourceFile.Delete();
                }
            }
            catch (Exception Ex)
            {
                logstocsv(dsrno, "DeletePresentXml", "Fail", "", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error in DeleteAllxml " + Ex.Message);
            }


        }

        /// <summary>
        /// Walks the elements of one saved message in document order and acts on each known name.
        /// Afterwards it deletes the stop and force files. If a StartCapture had a
        /// biometricPosition, it runs one capture on a new thread and waits for it, so this pool
        /// thread is busy for the whole capture and the start file is deleted only after it.
        /// </summary>
        public static void ReadXmlFromServer(Object path)
        {
            bool CaptureFlg = false;
            // Each request is parsed on its own pool thread, with its own reader.
            XmlTextReader XmlReader = null;
            try
            {
                string Path = (string)path;
                XmlReader = new XmlTextReader(Path);
                // DTDs are skipped and no resolver is set, so no DTD or external entity file is
                // fetched while parsing.
                XmlReader.DtdProcessing = DtdProcessing.Ignore;
                XmlReader.XmlResolver = null;
                while (XmlReader.Read())
                {
                    XmlNodeType nType = XmlReader.NodeType;
                    if (nType == XmlNodeType.Element)
                    {
                        // The Shutdown reply goes to the main-listener client; this method itself
                        // takes no other action on it.
                        if (string.Compare(XmlReader.Name, "Shutdown") == 0)
                        {
                            objXmlOpr.CreateDeviceManagerCommandResponse(RequestID, "Shutdown");
                            ComWithServer(true, System.AppDomain.CurrentDomain.BaseDirectory + "ShutdownResponse.xml");
                        }
                        // Unlike Shutdown, the ResetDevice reply goes over the DM link.
                        if (string.Compare(XmlReader.Name, "ResetDevice") == 0)
                        {
                            objXmlOpr.CreateDeviceManagerCommandResponse(RequestID, "ResetDevice");
                            ComWithServer(false, System.AppDomain.CurrentDomain.BaseDirectory + "ResetDeviceResponse.xml");
                        }
                        if (string.Compare(XmlReader.Name, "DeviceManagerEventResponse") == 0)
                        {
                        }
                        // The action name passed and the file name read have to match what
                        // objXmlOpr writes for a subscription.
                        if (string.Compare(XmlReader.Name, "Subscribe") == 0)
                        {
                            objXmlOpr.CreateDeviceResponse(SvrRequestId, "Subcribe");
                            ComWithServer(false, System.AppDomain.CurrentDomain.BaseDirectory + "SubcribeResponse.xml");
                        }
                        // Each requestId attribute is stored and queued; several
                        // DeviceCommandRequest elements add several ids, but only one capture runs
                        // per parse.
                        if (string.Compare(XmlReader.Name, "DeviceCommandRequest") == 0)
                        {

                            if (XmlReader.HasAttributes)
                            {
                                for (int i = 0; i < XmlReader.AttributeCount; i++)
                                {
                                    XmlReader.MoveToAttribute(i);
                                    if (string.Compare(XmlReader.Name, "requestId") == 0)
                                    {
                                        SvrRequestId = XmlReader.Value;
                                        lstreqid.Add(SvrRequestId);
                                    }
                                }
                            }
                        }
                        // Resetting MissingObjectCount here means only the MissingBiometric
                        // elements that come after the StartCapture element in the same message
                        // are counted.
                        if (string.Compare(XmlReader.Name, "StartCapture") == 0)
                        {
                            StopRequest = false;
                            MissingObjectCount = 0;
                            if (XmlReader.HasAttributes)
                            {
                                for (int i = 0; i < XmlReader.AttributeCount; i++)
                                {
                                    XmlReader.MoveToAttribute(i);
                                    // Only a biometricPosition attribute marks the capture as
                                    // requested; a StartCapture without it starts nothing.
                                    if (string.Compare(XmlReader.Name, "biometricPosition") == 0)
                                    {
                                        AcqStarted = true;
                                        IsAcquisitionInProcess = true;
                                        CaptureFlg = true;
                                        // Maps the position name to a scan code. For example
                                        // RightIndex gives code 7, which ProcessCaptureRequest
                                        // turns into a RIGHT_INDEX capture with finger position 2.
                                        // An unknown name gives code 0, which is captured as a
                                        // right index with position 0.
                                        if (string.Compare("LeftSlap", XmlReader.Value) == 0)
                                        {
                                            ObjectToScan = 1;
                                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                                        }
                                        else if (string.Compare("RightSlap", XmlReader.Value) == 0)
                                        {
                                            ObjectToScan = 2;
                                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                                        }
                                        else if (string.Compare("BothThumbs", XmlReader.Value) == 0)
                                        {
                                            ObjectToScan = 3;
                                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_THUMBS_2;
                                        }
                                        else if (string.Compare("RightThumb", XmlReader.Value) == 0)
                                        {
                                            ObjectToScan = 4;
                                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                                        }
                                        else if (string.Compare("LeftThumb", XmlReader.Value) == 0)
                                        {
                                            ObjectToScan = 5;
                                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                                        }
                                        else if (string.Compare("All", XmlReader.Value) == 0)
                                        {
                                            ObjectToScan = 6;
                                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                                        }
                                        else if (string.Compare("RightIndex", XmlReader.Value) == 0)
                                        {
                                            ObjectToScan = 7;
                                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                                        }
                                        else if (string.Compare("LeftIndex", XmlReader.Value) == 0)
                                        {
                                            ObjectToScan = 8;
                                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                                        }
                                        else if (string.Compare("RightMiddle", XmlReader.Value) == 0)
                                        {
                                            ObjectToScan = 9;
                                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                                        }
                                        else if (string.Compare("RightRing", XmlReader.Value) == 0)
                                        {
                                            ObjectToScan = 10;
                                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                                        }
                                        else if (string.Compare("RightLittle", XmlReader.Value) == 0)
                                        {
                                            ObjectToScan = 11;
                                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                                        }

                                        else if (string.Compare("LeftMiddle", XmlReader.Value) == 0)
                                        {
                                            ObjectToScan = 12;
                                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                                        }

                                        else if (string.Compare("LeftRing", XmlReader.Value) == 0)
                                        {
                                            ObjectToScan = 13;
                                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                                        }

                                        else if (string.Compare("LeftLittle", XmlReader.Value) == 0)
                                        {
                                            ObjectToScan = 14;
                                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                                        }
                                        else
                                        {
                                            ObjectToScan = 0;
                                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_WRITER_PALM;
                                        }
                                    }
                                    // This test sits inside the attribute loop, so HasAttributes
                                    // is true here; only the text "true" changes AutoCapture, and
                                    // any other value leaves it as it was.
                                    if (string.Compare(XmlReader.Name, "allowManualCapture") == 0)
                                    {
                                        if (XmlReader.HasAttributes)
                                        {
                                            AutoCap = XmlReader.Value;
                                            if (string.Compare(AutoCap, "true") == 0)
                                            {
                                                AutoCapture = true;
                                            }

                                        }

                                    }
                                }
                            }

                        }
                        if (string.Compare(XmlReader.Name, "MissingBiometrics") == 0)
                        {

                        }
                        // Each element raises the count, even past 4, but a code is stored only
                        // for the first four. An unknown position leaves the earlier code at that
                        // index. Example: RightIndex then RightRing store 1 and 3 with a count of
                        // 2, which later selects case 13.
                        if (string.Compare(XmlReader.Name, "MissingBiometric") == 0)
                        {

                            if (XmlReader.HasAttributes && MissingObjectCount < MissingObject.Length)
                            {
                                for (int i = 0; i < XmlReader.AttributeCount; i++)
                                {
                                    XmlReader.MoveToAttribute(i);
                                    if (string.Compare(XmlReader.Name, "biometricPosition") == 0)
                                    {
                                        if (string.Compare("RightIndex", XmlReader.Value) == 0)
                                            MissingObject[MissingObjectCount] = 1;
                                        else if (string.Compare("RightMiddle", XmlReader.Value) == 0)
                                            MissingObject[MissingObjectCount] = 2;
                                        else if (string.Compare("RightRing", XmlReader.Value) == 0)
                                            MissingObject[MissingObjectCount] = 3;
                                        else if (string.Compare("RightLittle", XmlReader.Value) == 0)
                                            MissingObject[MissingObjectCount] = 4;
                                        else if (string.Compare("RightThumb", XmlReader.Value) == 0)
                                            MissingObject[MissingObjectCount] = 5;
                                        else if (string.Compare("LeftIndex", XmlReader.Value) == 0)
                                            MissingObject[MissingObjectCount] = 6;
                                        else if (string.Compare("LeftMiddle", XmlReader.Value) == 0)
                                            MissingObject[MissingObjectCount] = 7;
                                        else if (string.Compare("LeftRing", XmlReader.Value) == 0)
                                            MissingObject[MissingObjectCount] = 8;
                                        else if (string.Compare("LeftLittle", XmlReader.Value) == 0)
                                            MissingObject[MissingObjectCount] = 9;
                                        else if (string.Compare("LeftThumb", XmlReader.Value) == 0)
                                            MissingObject[MissingObjectCount] = 10;

                                    }
                                }
                            }
                            MissingObjectCount++;
                        }
                        // ForceCapture sets StopRequest so the running capture routine skips its
                        // own event, stops the acquisition, and sends the force response and then
                        // CaptureComplete to the main-listener client. SendSample is set so the
                        // next sample request gets LastFrame.
                        if (string.Compare(XmlReader.Name, "ForceCapture") == 0)
                        {
                            SendVideo = false;
                            SendSample = true;
                            IsStopped = true;
                            StopRequest = true;
                            Application.DoEvents();
                            StopAcquisitionProcess();

                            objXmlOpr.CreateDeviceResponse(SvrRequestId, "ForceCapture");
                            ComWithServer(true, System.AppDomain.CurrentDomain.BaseDirectory + "ForceCaptureResponse.xml");


                            objXmlOpr.CreateDeviceEventRequest(SvrRequestId, "CaptureComplete");
                            ComWithServer(true, System.AppDomain.CurrentDomain.BaseDirectory + "CaptureCompleteRequest.xml");

                        }


                        // A stop is answered with a response only; no CaptureComplete follows.
                        if (string.Compare(XmlReader.Name, "StopCapture") == 0)
                        {
                            IsStopped = true;
                            StopRequest = true;
                            StopAcquisitionProcess();
                            objXmlOpr.CreateDeviceResponse(SvrRequestId, "StopCapture");
                            ComWithServer(true, System.AppDomain.CurrentDomain.BaseDirectory + "StopCaptureResponse.xml");
                            IsStartCapture = false;
                        }

                        // The streaming counter always resets, but IsStartCapture clears only when
                        // the response carries a requestId attribute.
                        if (string.Compare(XmlReader.Name, "DeviceEventResponse") == 0)
                        {
                            isstreamingon = 0;
                            if (XmlReader.HasAttributes)
                            {
                                for (int i = 0; i < XmlReader.AttributeCount; i++)
                                {
                                    XmlReader.MoveToAttribute(i);
                                    if (string.Compare(XmlReader.Name, "requestId") == 0)
                                    {
                                        IsStartCapture = false;
                                        responceid = XmlReader.Value;
                                    }
                                }
                            }
                        }
                        if (XmlReader.HasAttributes)
                        {
                            for (int i = 0; i < XmlReader.AttributeCount; i++)
                            {
                                XmlReader.MoveToAttribute(i);
                            }
                        }
                    }
                }

                // The reader holds the file open, and on Windows an open file cannot be deleted,
                // so it is closed before the request files are removed.
                XmlReader.Close();
                if (File.Exists(System.AppDomain.CurrentDomain.BaseDirectory +
                                 "StopCapturenew.xml"))
                {
                    System.IO.FileInfo SourceFile = new System.IO.FileInfo(System.AppDomain.CurrentDomain.BaseDirectory +
                        "StopCapturenew.xml");
                    SourceFile.Delete();
                }

                if (File.Exists(System.AppDomain.CurrentDomain.BaseDirectory +
                                  "ForceCapturenew.xml"))
                {
                    System.IO.FileInfo SourceFile = new System.IO.FileInfo(System.AppDomain.CurrentDomain.BaseDirectory +
                        "ForceCapturenew.xml");
                    SourceFile.Delete();
                }
                if (CaptureFlg)
                {
                    #region Status_Code
                    // The loop body always breaks on its first pass, so one capture runs however
                    // many ids were queued, and the list is then cleared.
                    foreach (string Reqstatus in lstreqid)
                    {
                        IsAcquisitionInProcess = true;
                        // The capture runs on its own thread and this thread waits on Join until
                        // it ends, so captures from one parse never overlap.
                        Thread ThrdCapture = new Thread(ProcessCaptureRequest);
                        ThrdCapture.Start();
                        ThrdCapture.Join();
                        if (File.Exists(System.AppDomain.CurrentDomain.BaseDirectory +
                                  "StartCapturenew.xml"))
                        {
                            System.IO.FileInfo SourceFile = new System.IO.FileInfo(System.AppDomain.CurrentDomain.BaseDirectory +
                                "StartCapturenew.xml");
                            SourceFile.Delete();
                        }
                        CaptureFlg = false;
                        break;
                    }
                    lstreqid.Clear();
                    #endregion
                }
                CurrentXMLData = null;
            }
            catch (Exception Ex)
            {

                XmlReader?.Close();
                logstocsv(dsrno, "ReadXmlFromServer", "Fail", "Error in Reading server request", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error in ReadXmlFromServer() Function : " + Ex.Message);
                DeleteAllxml();
            }
        }

        public static void TimerTick(Object source, ElapsedEventArgs e)
        {
        }

        /// <summary>
        /// Waits up to about 4 s for a previous capture flag to clear, marks a capture as begun,
        /// sends the StartCapture response and then picks a routine: by ObjectToScan when no finger
        /// is missing, else by the list of missing fingers. Four or more missing fingers match no
        /// branch, so only the response is sent.
        /// </summary>
        public static void ProcessCaptureRequest()
        {
            try
            {
                int cnt = 0;
                // cnt rises before each 500 ms sleep and the loop ends when it passes 7, so the
                // wait lasts at most 8 sleeps, about 4 s, and then goes on regardless.
                while (IsStartCapture)
                {
                    cnt++;
                    Thread.Sleep(500);
                    if (cnt > 7) break;
                }
                IsStartCapture = true;

                objXmlOpr.CreateDeviceResponse(SvrRequestId, "StartCapture");
                ComWithServer(true, System.AppDomain.CurrentDomain.BaseDirectory + "StartCaptureResponse.xml");



                // FingerPosition becomes the finger position byte of the ISO record built by
                // ClipFrame; the slap cases use 13, 14 and 15.
                if (MissingObjectCount == 0)
                {
                    switch (ObjectToScan)
                    {
                        case 0:
                            FingerPosition = 0;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_INDEX);
                            break;
                        case 1:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap(Aadhaar_SlapNames.LEFT_HAND_FOUR_FINGERS);
                            break;
                        case 2:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap(Aadhaar_SlapNames.RIGHT_HAND_FOUR_FINGERS);
                            break;
                        case 3:
                            FingerPosition = 15;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_THUMBS_2;
                            CaptureSlap(Aadhaar_SlapNames.TWO_THUMBS);
                            break;
                        case 4:
                            FingerPosition = 1;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_THUMB);

                            break;
                        case 5:
                            FingerPosition = 6;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_THUMB);
                            break;
                        // Case 6 comes from the value All: it sets the two-thumb image type and
                        // then runs a single right middle finger capture with position 0.
                        case 6:
                            FingerPosition = 0;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_THUMBS_2;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_MIDDLE);
                            break;
                        case 7:
                            FingerPosition = 2;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_INDEX);

                            break;
                        case 8:
                            FingerPosition = 7;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_INDEX);

                            break;
                        case 9:
                            FingerPosition = 3;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_MIDDLE);

                            break;
                        case 10:
                            FingerPosition = 4;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_RING);

                            break;
                        case 11:
                            FingerPosition = 5;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_LITTLE);
                            break;
                        case 12:
                            FingerPosition = 8;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_MIDDLE);
                            break;
                        case 13:
                            FingerPosition = 9;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_RING);
                            break;
                        case 14:
                            FingerPosition = 10;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_LITTLE);
                            break;
                    }
                }
                // With one missing finger, a missing right finger (codes 1 to 4) gives a
                // three-finger right slap with position 13 and a missing left finger (6 to 9) a
                // three-finger left slap with position 14. A missing thumb gives a capture of the
                // other thumb: code 5, right thumb, leads to LEFT_THUMB with position 6.
                if (MissingObjectCount == 1)
                {
                    switch (MissingObject[0])
                    {
                        case 1:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap3Objects(Aadhaar_SlapNames.AFIS_RIGHT_IRC);
                            break;
                        case 2:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap3Objects(Aadhaar_SlapNames.AFIS_RIGHT_IRM);
                            break;
                        case 3:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap3Objects(Aadhaar_SlapNames.AFIS_RIGHT_IRR);
                            break;
                        case 4:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap3Objects(Aadhaar_SlapNames.AFIS_RIGHT_IRL);
                            break;
                        case 5:
                            FingerPosition = 6;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_THUMB);
                            break;
                        case 6:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap3Objects(Aadhaar_SlapNames.AFIS_LEFT_LII);
                            break;
                        case 7:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap3Objects(Aadhaar_SlapNames.AFIS_LEFT_LIM);
                            break;
                        case 8:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap3Objects(Aadhaar_SlapNames.AFIS_LEFT_LIR);
                            break;
                        case 9:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap3Objects(Aadhaar_SlapNames.AFIS_LEFT_LIL);
                            break;
                        case 10:
                            FingerPosition = 1;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_THUMB);
                            break;
                    }
                }
                if (MissingObjectCount == 2)
                {
                    // The key joins both codes as tens and units and each pair is listed in both
                    // orders. Missing RightIndex then RightMiddle gives 12, the reverse 21, and
                    // both capture the remaining right ring and little fingers. Pairs with a thumb
                    // or from both hands have no case, so nothing is captured for them.
                    switch (MissingObject[0] * 10 + MissingObject[1])
                    {
                        case 67://Left All
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap2Objects(Aadhaar_SlapNames.AFIS_LEFT_LII_LIM);
                            break;
                        case 68://Left AFIS_LEFT_LII_LIR
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap2Objects(Aadhaar_SlapNames.AFIS_LEFT_LII_LIR);
                            break;
                        case 69:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap2Objects(Aadhaar_SlapNames.AFIS_LEFT_LII_LIL);
                            break;
                        case 76:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap2Objects(Aadhaar_SlapNames.AFIS_LEFT_LII_LIM);
                            break;
                        case 78:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap2Objects(Aadhaar_SlapNames.AFIS_LEFT_LIM_LIR);
                            break;
                        case 79:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap2Objects(Aadhaar_SlapNames.AFIS_LEFT_LIM_LIL);
                            break;
                        case 86:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap2Objects(Aadhaar_SlapNames.AFIS_LEFT_LII_LIR);
                            break;
                        case 87:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap2Objects(Aadhaar_SlapNames.AFIS_LEFT_LIM_LIR);
                            break;
                        case 89:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap2Objects(Aadhaar_SlapNames.AFIS_LEFT_LIR_LIL);
                            break;
                        case 96:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap2Objects(Aadhaar_SlapNames.AFIS_LEFT_LII_LIL);
                            break;
                        case 97:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap2Objects(Aadhaar_SlapNames.AFIS_LEFT_LIM_LIL);
                            break;
                        case 98:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap2Objects(Aadhaar_SlapNames.AFIS_LEFT_LIR_LIL);
                            break;
                        case 12://Right All
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap2Objects(Aadhaar_SlapNames.AFIS_RIGHT_IRC_IRM);
                            break;
                        case 13:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap2Objects(Aadhaar_SlapNames.AFIS_RIGHT_IRC_IRR);
                            break;
                        case 14:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap2Objects(Aadhaar_SlapNames.AFIS_RIGHT_IRC_IRL);
                            break;
                        case 21:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap2Objects(Aadhaar_SlapNames.AFIS_RIGHT_IRC_IRM);
                            break;
                        case 23:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap2Objects(Aadhaar_SlapNames.AFIS_RIGHT_IRM_IRR);
                            break;
                        case 24:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap2Objects(Aadhaar_SlapNames.AFIS_RIGHT_IRM_IRL);
                            break;
                        case 31:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap2Objects(Aadhaar_SlapNames.AFIS_RIGHT_IRC_IRR);
                            break;
                        case 32:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap2Objects(Aadhaar_SlapNames.AFIS_RIGHT_IRM_IRR);
                            break;
                        case 34:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap2Objects(Aadhaar_SlapNames.AFIS_RIGHT_IRR_IRL);
                            break;
                        case 41:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap2Objects(Aadhaar_SlapNames.AFIS_RIGHT_IRC_IRL);
                            break;
                        case 42:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap2Objects(Aadhaar_SlapNames.AFIS_RIGHT_IRM_IRL);
                            break;
                        case 43:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap2Objects(Aadhaar_SlapNames.AFIS_RIGHT_IRR_IRL);
                            break;
                    }
                }
                if (MissingObjectCount == 3)
                {
                    // The key joins three codes in hundreds, tens and units, and the one finger
                    // left on that hand is captured. Missing right index, middle and ring, codes
                    // 1, 2, 3, give 123 and a RIGHT_LITTLE capture with position 5. Keys with a
                    // repeated code, such as 133, capture nothing.
                    ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                    switch (MissingObject[0] * 100 + MissingObject[1] * 10 + MissingObject[2])
                    {
                        case 0:
                            break;
                        case 123://All Left
                            FingerPosition = 5;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_LITTLE);
                            break;
                        case 124:
                            FingerPosition = 4;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_RING);
                            break;

                        case 132:
                            FingerPosition = 5;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_LITTLE);
                            break;
                        case 133:
                            break;
                        case 134:
                            FingerPosition = 3;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_MIDDLE);
                            break;

                        case 142:
                            FingerPosition = 4;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_RING);
                            break;
                        case 143:
                            FingerPosition = 3;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_MIDDLE);
                            break;

                        case 213:
                            FingerPosition = 5;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_LITTLE);
                            break;
                        case 214:
                            FingerPosition = 4;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_RING);
                            break;

                        case 231:
                            FingerPosition = 5;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_LITTLE);
                            break;
                        case 234:
                            FingerPosition = 2;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_INDEX);
                            break;

                        case 241:
                            FingerPosition = 4;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_RING);
                            break;
                        case 242:
                            break;
                        case 243:
                            FingerPosition = 2;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_INDEX);
                            break;

                        case 312://All Research
                            FingerPosition = 5;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_LITTLE);
                            break;
                        case 313:
                            break;
                        case 314:
                            FingerPosition = 3;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_MIDDLE);
                            break;

                        case 321:
                            FingerPosition = 5;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_LITTLE);
                            break;
                        case 324:
                            FingerPosition = 2;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_INDEX);
                            break;

                        case 341:
                            FingerPosition = 3;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_MIDDLE);
                            break;
                        case 342:
                            FingerPosition = 2;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_INDEX);
                            break;

                        case 412:
                            FingerPosition = 4;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_RING);
                            break;
                        case 413:
                            FingerPosition = 3;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_MIDDLE);
                            break;

                        case 421:
                            FingerPosition = 4;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_RING);
                            break;
                        case 422:
                            break;
                        case 423:
                            FingerPosition = 2;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_INDEX);
                            break;

                        case 431:
                            FingerPosition = 3;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_MIDDLE);
                            break;
                        case 432:
                            FingerPosition = 2;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.RIGHT_INDEX);
                            break;

                        case 678://All
                            FingerPosition = 10;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_LITTLE);
                            break;
                        case 679:
                            FingerPosition = 9;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_RING);
                            break;
                        case 687:
                            FingerPosition = 10;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_LITTLE);
                            break;
                        case 689:
                            FingerPosition = 8;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_MIDDLE);
                            break;
                        case 688:
                            break;
                        case 697:
                            FingerPosition = 9;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_RING);
                            break;
                        case 698:
                            FingerPosition = 8;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_MIDDLE);
                            break;

                        case 768:
                            FingerPosition = 10;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_LITTLE);
                            break;
                        case 769:
                            FingerPosition = 9;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_RING);
                            break;

                        case 786:
                            FingerPosition = 10;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_LITTLE);
                            break;
                        case 789:
                            FingerPosition = 7;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_INDEX);
                            break;

                        case 798:
                            FingerPosition = 7;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_INDEX);
                            break;
                        case 796:
                            FingerPosition = 9;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_RING);
                            break;
                        case 797:
                            break;
                        case 867:
                            FingerPosition = 10;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_LITTLE);
                            break;
                        case 869:
                            FingerPosition = 8;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_MIDDLE);
                            break;
                        case 868:
                            break;
                        case 876:
                            FingerPosition = 10;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_LITTLE);
                            break;
                        case 879:
                            FingerPosition = 7;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_INDEX);
                            break;


                        case 896:
                            FingerPosition = 8;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_MIDDLE);
                            break;
                        case 897:
                            FingerPosition = 7;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_INDEX);
                            break;

                        case 967:
                            FingerPosition = 9;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_RING);
                            break;
                        case 968:
                            FingerPosition = 8;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_MIDDLE);
                            break;

                        case 976:
                            FingerPosition = 9;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_RING);
                            break;
                        case 978:
                            FingerPosition = 7;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_INDEX);
                            break;

                        case 987:
                            FingerPosition = 7;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_INDEX);
                            break;
                        case 986:
                            FingerPosition = 8;
                            CaptureSlapForSingleFinger(Aadhaar_SlapNames.LEFT_MIDDLE);
                            break;
                        case 977:
                            break;

                    }
                }

            }
            catch (Exception Ex)
            {
                logstocsv(dsrno, "ProcessCaptureRequest", "Fail", "Error in ProcessCaptureRequest", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error in ProcessCaptureRequest() Function : " + Ex.Message);
                DeleteAllxml();
            }
        }

        /// <summary>
        /// Waits 1.2 s, closes any previous client, connects synchronously to the given address and
        /// port and starts a new ReceiveMsg thread. Any failure is printed and logged and leaves
        /// IsConnectedToDM false instead of throwing.
        /// </summary>
        private static void StartClient(string IpAddrs, int Port)
        {
            try
            {
                Thread.Sleep(1200);
                client?.Close();
                client = new TcpClient();
                // An empty address setting makes IPAddress.Parse throw, which lands in the catch
                // like a refused connect.
                serverEndPoint = new IPEndPoint(IPAddress.Parse(IpAddrs), Port);
                // This success row is written before Connect runs, so a failed attempt leaves both
                // this row and the failure row in the CSV log.
                logstocsv(dsrno, "StartClient", "Success", "Connected successfully with the client", DateTime.Now.ToString(), "connected on " + serverEndPoint);

                client.Connect(serverEndPoint);
                clientStream = client.GetStream();
                DeviceUri = client.Client.LocalEndPoint.ToString();
                Logs.AddLog("Connected TO AADHAAR Device Manager on Port : " + Port);

                IsConnectedToDM = true;
                Application.DoEvents();
                // The reader of an earlier connection is not waited for; it ends when its closed
                // client makes its Read fail.
                ThrdReadData = new Thread(ReceiveMsg);
                ThrdReadData.Start();
            }
            catch (Exception Ex)
            {
                Console.WriteLine("Error occured in starting client : " + Ex.Message);
                IsConnectedToDM = false;
                logstocsv(dsrno, "StartClient", "Fail", "Error occured in Starting Client", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error in StartClient() Function : " + Ex.Message);
            }
        }

        #region Start_Server
        /// <summary>
        /// Binds the main listener to the address and port of the VDMServerInfo section and starts
        /// ListenForClients on a new thread; a bad setting or a port in use is logged and no
        /// listener runs.
        /// </summary>
        private static void StartServer(int Port)
        {
            try
            {

                string ipAddress = IniRW.ReadSettingFromINI("VDMServerInfo", "VDMServerIp");
                string portnum = IniRW.ReadSettingFromINI("VDMServerInfo", "VDMServerPort");
                ServertcpListener = new TcpListener(IPAddress.Parse(ipAddress), Convert.ToInt32(portnum));
                ServertcpListener.Start();
                logstocsv(dsrno, "StartServer", "Success", "Main server started", DateTime.Now.ToString(), "Server ip = " + ipAddress + " and port = " + portnum);
                ServerlistenThread = new Thread(new ThreadStart(ListenForClients));
                ServerlistenThread.Start();

            }
            catch (Exception Ex)
            {
                Console.WriteLine("Error occured in starting server : " + Ex.Message);
                logstocsv(dsrno, "StartServer", "Fail", "Error Occured while starting main server", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error Occured in StartServer() Function : " + Ex.Message);
            }

        }

        private static void ListenForClients()
        {
            try
            {

                ServertcpListener.Start();
                while (true)
                {
                    // Each accepted client gets its own HandleClientComm thread, and
                    // ServerclientStream is pointed at the newest client.
                    Serverclient = ServertcpListener.AcceptTcpClient();
                    ServerclientStream = Serverclient.GetStream();
                    Thread clientThread = new Thread(new ParameterizedThreadStart(HandleClientComm));
                    clientThread.Start(Serverclient);
                }
            }
            catch (Exception Ex)
            {
                logstocsv(dsrno, "ListenForClients", "Fail", "Error in connection between client and server", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error Occured in ListenForClients() Function : " + Ex.Message);
            }
        }

        /// <summary>
        /// Reads up to 4096 bytes per Read from one main-listener client and passes each chunk to
        /// AddMsg as a server message. A read error or disconnect stops a running acquisition and
        /// ends the loop; the client is closed in every case.
        /// </summary>
        private static void HandleClientComm(object client)
        {
            byte[] message = new byte[4096];
            try
            {

                while (true)
                {
                    int bytesRead = 0;
                    try
                    {
                        bytesRead = ((TcpClient)client).GetStream().Read(message, 0, 4096);

                    }
                    catch (Exception Ex)
                    {
                        // a socket error has occured
                        logstocsv(dsrno, "HandleClientCommunication", "Fail", "", DateTime.Now.ToString(), Ex.Message);
                        // Stopping here keeps an acquisition from running on after the client that
                        // asked for it has gone.
                        if (!CaptureGlobals.AcquisitionEnded)
                        {
                            JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                            RepeatAcquisition = false;
                        }
                        break;
                    }
                    if (bytesRead == 0)
                    {
                        // the client has disconnected from the server
                        logstocsv(dsrno, "HandleClientCommunication", "Fail", "", DateTime.Now.ToString(), "bytes read on network stream equals to zero");
                        if (!CaptureGlobals.AcquisitionEnded)
                        {
                            JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                            RepeatAcquisition = false;
                        }
                        break;
                    }
                    string receivedmsg = encoder.GetString(message, 0, bytesRead);
                    logstocsv(dsrno, "HandleClientCommunication", "Success", "Message received from server", DateTime.Now.ToString(), receivedmsg);
                    Logs.AddLog(receivedmsg);

                    // The answers go to the client that sent this request.
                    ServerclientStream = ((TcpClient)client).GetStream();
                    UpdateMsg(true, receivedmsg);


                }
            }
            catch (Exception Ex)
            {

                logstocsv(dsrno, "HandleClientCommunication", "Fail", "", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error Occured in HandleClientComm() Function : " + Ex.Message);
            }
            finally
            {
                ((TcpClient)client).Close();
            }

        }
        #endregion

        #region Sample_StartServer
        /// <summary>
        /// Binds the sample listener to the SampleServerInfo address and port and starts
        /// SampleListenForClients; the Port argument is not used.
        /// </summary>
        public static void StartSampleServer(int Port)
        {
            try
            {
                string ipAddress = IniRW.ReadSettingFromINI("SampleServerInfo", "SampleServerIp");
                string portnum = IniRW.ReadSettingFromINI("SampleServerInfo", "SampleServerPort");
                SampletcpListener = new TcpListener(IPAddress.Parse(ipAddress), Convert.ToInt32(portnum));
                logstocsv(dsrno, "StartSampleServer", "Success", "sample server started", DateTime.Now.ToString(), "sample server started on IP " + ipAddress + " and port " + portnum);
                SampletcpListener.Start();
                SamplelistenThread = new Thread(new ThreadStart(SampleListenForClients));
                SamplelistenThread.Start();
                Console.WriteLine("Sample Server Started");
            }
            catch (Exception Ex)
            {
                Console.WriteLine("Error occured in starting sample server : " + Ex.Message);
                logstocsv(dsrno, "StartSampleServer", "Fail", "Error Occured in starting sample server", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error Occured in StartSampleServer() Function : " + Ex.Message);
            }

        }

        private static void SampleListenForClients()
        {
            try
            {

                SampletcpListener.Start();
                while (true)
                {
                    Sampleclient = SampletcpListener.AcceptTcpClient();

                    // The shared SampleclientStream is set on each accept, so the newest
                    // connection's stream is the one every sample handler reads.
                    SampleclientStream = Sampleclient.GetStream();
                    Thread clientThread = new Thread(new ParameterizedThreadStart(SampleHandleClientComm));
                    clientThread.Start(Sampleclient);

                }
            }
            catch (Exception Ex)
            {
                logstocsv(dsrno, "SampleListenForClients", "Fail", "", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error Occured in SampleListenForClients() Function : " + Ex.Message);
            }

        }

        /// <summary>
        /// Copies an 8-bit raw image into a bitmap. When the bitmap stride equals the width the
        /// copy is one block; otherwise each row is copied alone and the row pointer moves by the
        /// stride. Example: width 250 gives a stride of 252, so each row is followed by 2 padding
        /// bytes.
        /// </summary>
        public static void CopyRawImageIntoBitmap(byte[] RawImage, ref Bitmap bmpImage)
        {
            try
            {

                BitmapData BmpData;
                Rectangle rec = new Rectangle(0, 0,
                       bmpImage.Width, bmpImage.Height);
                BmpData = bmpImage.LockBits(rec, ImageLockMode.WriteOnly,
                       PixelFormat.Format8bppIndexed);
                // This value is the padding per row, the stride minus the width, not the stride
                // itself.
                int stride = BmpData.Stride - bmpImage.Width;
                if (stride == 0)
                    System.Runtime.InteropServices.Marshal.Copy
                        (RawImage, 0, BmpData.Scan0, bmpImage.Width * bmpImage.Height);
                else
                {
                    for (int i = 0, iScan0 = (int)BmpData.Scan0, j = 0;
                        j < bmpImage.Height; j++, i += bmpImage.Width)
                    {
                        System.Runtime.InteropServices.Marshal.Copy
                            (RawImage, i, (IntPtr)iScan0, bmpImage.Width);
                        iScan0 += BmpData.Stride;
                    }
                }
                bmpImage.UnlockBits(BmpData);
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message + " in CopyRawImageIntoBitmap",
                      "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Answers each request read from SampleclientStream. It decodes the request, builds a BER
        /// reply with the request id, the return part, the format name and LastFrame, and writes it
        /// only while SendSample is true; otherwise the request is read and left unanswered.
        /// </summary>
        private static void SampleHandleClientComm(object client)
        {
            byte[] message = new byte[4096];
            try
            {

                while (true)
                {

                    int bytesRead = 0;
                    try
                    {

                        bytesRead = SampleclientStream.Read(message, 0, 4096);

                    }
                    catch (Exception Ex)
                    {
                        // a socket error has occured
                        logstocsv(dsrno, "SampleHandleClientComm", "Fail", "Failed to send final sample of image to Aadhaar", DateTime.Now.ToString(), Ex.Message);
                        break;
                    }
                    if (bytesRead == 0)
                    {
                        // the client has disconnected from the server
                        break;
                    }
                    SampleReq.Deserialize(message);
                    SampleResp.RequestId = SampleReq.RequestId;

                    SampleResp.Return = Sampleret;
                    SampleBioSample.Format = "ISO_IEC_19794_4_2005";
                    object[] Valuess = { 1, SampleResp.RequestId, SampleResp.Return.ReturnValue, SampleResp.Return.FailureReason, SampleBioSample.Format, LastFrame };

                    // In this format string braces open and close a sequence, i is an integer, s a
                    // string and o an octet string, so the six values fill the integer 1, the id,
                    // the two return integers and the format with the record bytes.
                    byte[] Cap_Data = BerConverter.Encode("{is{ii}{so}}", Valuess);
                    if (SendSample)
                    {
                        SampleclientStream.Write(Cap_Data, 0, Cap_Data.Length);
                        Console.WriteLine("ImageSample Send To AADHAAR");

                        logstocsv(dsrno, "SampleHandleClientComm", "Success", "final sample of image sent to Aadhaar", DateTime.Now.ToString(), "");
                        SendSample = false;
                        isstreamingon = 0;
                    }
                    // After every request handled, each byte from offset 46 onward is set to 255,
                    // so the record keeps its 46-byte header but its pixels turn white until the
                    // next ClipFrame.
                    for (int i = 0; i <= ((LastFrame?.Length ?? 0) - 1); i++)
                    {
                        if (i >= 46)
                        {
                            LastFrame[i] = 255;
                        }
                    }
                }//while end
            }//try end
            catch (Exception Ex)
            {
                logstocsv(dsrno, "SampleHandleClientComm", "Fail", "Failed to send final sample of image to Aadhaar", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error Occured in SampleHandleClientComm() Function : " + Ex.Message);
            }
        }
        #endregion

        #region Video_Server
        /// <summary>
        /// Binds the video listener to the VideoServerInfo address and port and starts
        /// VideoListenForClients; returns false when the settings or the bind fail.
        /// </summary>
        public static bool StartVideoServer(int Port)
        {
            try
            {
                string ipAddress = IniRW.ReadSettingFromINI("VideoServerInfo", "VideoServerIp");
                string portnum = IniRW.ReadSettingFromINI("VideoServerInfo", "VideoServerPort");
                VideotcpListener = new TcpListener(IPAddress.Parse(ipAddress), Convert.ToInt32(portnum));
                VideotcpListener.Start();
                VideolistenThread = new Thread(new ThreadStart(VideoListenForClients));
                VideolistenThread.Start();
                Console.WriteLine("Video Server Started");
                logstocsv(dsrno, "StartVideoServer", "Success", "video server started", DateTime.Now.ToString(), "video server started on ip =" + ipAddress + " and port = " + portnum);
                return true;
            }
            catch (Exception Ex)
            {
                Console.WriteLine("Error occured in starting video server : " + Ex.Message);
                logstocsv(dsrno, "StartVideoServer", "Fail", "Error Occured in Starting video server", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error Occured in StartVideoServer() Function : " + Ex.Message);
                return false;
            }
        }


        private static void VideoListenForClients()
        {
            try
            {

                while (true)
                {
                    Videoclient = VideotcpListener.AcceptTcpClient();
                    // Each video connection sets the streaming counter to 1 before its handler
                    // starts.
                    isstreamingon = 1;
                    VideoclientStream = Videoclient.GetStream();
                    Thread clientThread = new Thread(new ParameterizedThreadStart(VideoHandleClientComm));
                    clientThread.Start(Videoclient);
                }
            }
            catch (Exception Ex)
            {

                logstocsv(dsrno, "VideoListenForClients", "Fail", "", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error Occured in VideoListenForClients() Function : " + Ex.Message);
            }
        }
        /// <summary>
        /// Answers video requests like the sample handler but writes a frame only while SendVideo
        /// is true. A read error stops a running acquisition and clears the capture flags; a
        /// disconnect while acquiring with no pending data stops it and sets SendSample so the
        /// sample listener hands out the frame.
        /// </summary>
        private static void VideoHandleClientComm(object client)
        {
            byte[] message = new byte[4096];

            try
            {

                while (true)
                {
                    int bytesRead = 0;
                    try
                    {
                        bytesRead = VideoclientStream.Read(message, 0, 4096);
                        isstreamingon++;
                    }
                    catch (Exception Ex)
                    {
                        logstocsv(dsrno, "VideoHandleClientComm", "Fail", "Acquisition Ended", DateTime.Now.ToString(), Ex.Message);
                        if (!CaptureGlobals.AcquisitionEnded)
                        {
                            JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                            RepeatAcquisition = false;
                            IsStartCapture = false;
                        }
                        break;
                    }
                    if (bytesRead == 0)
                    {
                        // the client has disconnected from the server

                        if (!CaptureGlobals.AcquisitionEnded && !VideoclientStream.DataAvailable)
                        {
                            logstocsv(dsrno, "VideoHandleClientComm", "Fail", "Acquisition Ended", DateTime.Now.ToString(), "bytes Read on network stream equal to zero");
                            JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                            RepeatAcquisition = false;
                            SendSample = true;
                        }
                        break;
                    }


                    VideoReq.Deserialize(message);
                    VideoResp.RequestId = VideoReq.RequestId;

                    VideoResp.Return = Videoret;
                    byte[] Cap_Data = null;
                    VideoBioSample.Format = "ISO_IEC_19794_4_2005";
                    object[] Valuess = { 1, VideoResp.RequestId, VideoResp.Return.ReturnValue, VideoResp.Return.FailureReason, VideoBioSample.Format, LastFrame };

                    Cap_Data = BerConverter.Encode("{is{ii}{so}}", Valuess);
                    if (SendVideo)
                    {

                        VideoclientStream.Write(Cap_Data, 0, Cap_Data.Length);
                        Console.WriteLine("Image Send To AADHAAR");
                        logstocsv(dsrno, "VideoHandleClientComm", "Success", "Image Send To AADHAAR", DateTime.Now.ToString(), "");
                        SendVideo = false;
                    }
                }
            }
            catch (Exception Ex)
            {
                logstocsv(dsrno, "VideoHandleClientComm", "Fail", "", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error Occured in VideoHandleClientComm() Function : " + Ex.Message);
            }
        }
        #endregion
        #endregion

        #region Aadhaar_Code
        /// <summary>
        /// Stops its timer, sets the next interval to 30 s, sends Ping.xml from the base directory
        /// to the DM only while connected, and starts the timer again.
        /// </summary>
        private static void PingDM(Object source, ElapsedEventArgs e)
        {
            try
            {
                PingT.Stop();
                PingT.Interval = 30000;

                if (IsConnectedToDM)
                {
                    ComWithServer(false, System.AppDomain.CurrentDomain.BaseDirectory + "Ping.xml");
                    logstocsv(dsrno, "Ping_to_Aadhaar", "Success", "", DateTime.Now.ToString(), "ping sent");
                }
                PingT.Start();
            }
            catch (Exception Ex)
            {
                logstocsv(dsrno, "Ping_to_Aadhaar", "Fail", "", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error Occured in PingDM() Function : " + Ex.Message);
            }
        }
        /// <summary>
        /// Stops the device acquisition; a failure is logged and the pending request files are
        /// cleared.
        /// </summary>
        private static void StopAcquisitionProcess()
        {
            try
            {
                JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                logstocsv(dsrno, "StopAcquisitionProcess", "Success", "Acquisition Ended", DateTime.Now.ToString(), "");
            }
            catch (Exception Ex)
            {
                logstocsv(dsrno, "StopAcquisitionProcess", "Fail", "", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error Occured in StopAcquisitionProcess() : " + Ex.Message);
                DeleteAllxml();
            }
        }
        #endregion

        #region trueSystem_Code
        /// <summary>
        /// Each tick, while the DM runs: reconnects through StartConsole if needed, sends a removal
        /// when no device is left, or an arrival and device setup when exactly one device is
        /// present, and then refreshes the device count unless a capture is running.
        /// </summary>
        private static void PollAttachedDevice(Object source, ElapsedEventArgs e)
        {
            try
            {
                PollDevice.Stop();

                if (IsDMRunning)
                {
                    Console.WriteLine("~~~~3.3_SDK~~~~CurrentAttachedDev:1::" + CurrentAttachedDev + "IsArrivalSent:false::" + IsArrivalSent + "IsConnectedToDM:true::" + IsConnectedToDM);
                    Application.DoEvents();
                    if (IsConnectedToDM == false)
                    {
                        // StartConsole reruns on every tick without a DM link, which also means a
                        // new RequestID for each attempt.
                        StartConsole();
                    }
                    if (CurrentAttachedDev == 0 && IsArrivalSent)
                    {
                        objXmlOpr.CreateRemovalRequest(RequestID);
                        ComWithServer(false, System.AppDomain.CurrentDomain.BaseDirectory + "RemovalRequest.xml");
                        IsArrivalSent = false;
                        logstocsv(dsrno, "RemovalRequest", "Success", "Console closed", DateTime.Now.ToString(), "Removal Request sent");
                    }

                    else if (CurrentAttachedDev == 1 && IsArrivalSent == false && IsConnectedToDM)
                    {
                        // CurrentAttachedDev comes from the query of an earlier tick, so the
                        // arrival follows at least one tick after a device shows up. Two devices
                        // give no arrival. The serial is empty when the first entry has device ID
                        // 0.
                        string SerialNo = "";
                        JALBELIX_DeviceInfoStruct[] DevInfoArr = new JALBELIX_DeviceInfoStruct[JALBELIX_DeviceInfoConstants.JALBELIX_MAX_PLUGGED_DEVICE_NUM];
                        for (int i = 0; i < JALBELIX_DeviceInfoConstants.JALBELIX_MAX_PLUGGED_DEVICE_NUM; i++)
                        {
                            DevInfoArr[i] = new JALBELIX_DeviceInfoStruct();
                        }

                        int AttachedDeviceCount;
                        uint ExtendedRetCode;
                        int retval = JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_DeviceSettingRoutines
                            .JALBELIX_GetAttachedDeviceList(DevInfoArr, out AttachedDeviceCount,
                            out ExtendedRetCode);


                        if (AttachedDeviceCount > 0)
                        {
                            if (DevInfoArr[0].DeviceID != 0)
                            {
                                SerialNo = DevInfoArr[0].DeviceSerialNumber;
                            }
                        }
                        string ipAddress = IniRW.ReadSettingFromINI("VDMServerInfo", "VDMServerIp");
                        string portnum = IniRW.ReadSettingFromINI("VDMServerInfo", "VDMServerPort");
                        objXmlOpr.CreateArrivalRequest(RequestID, ipAddress, portnum, SerialNo);
                        ComWithServer(false, System.AppDomain.CurrentDomain.BaseDirectory + "Arrival.xml");
                        IsArrivalSent = true;
                        logstocsv(dsrno, "ArrivalRequest", "Success", "Arrival Request sent", DateTime.Now.ToString(), "");



                        // Setup runs after the arrival is sent; a failure is only printed, and
                        // IsArrivalSent stays true so setup is not tried again until a removal or
                        // DM loss clears it.
                        if (InitialiseDevice())
                        {

                            Console.WriteLine("@@@@Device Initialised Succesfully..");
                        }
                        else
                        {
                            Console.WriteLine("Device Initialised failed\n PLEASE RESTART SERVICE..");
                        }
                    }

                    if (IsAcquisitionInProcess == false)
                    {
                        // The 1 s sleep comes on top of the 2 s interval, because the timer
                        // restarts only when this callback ends.
                        bool ret = FindAttachedDevices();
                        Thread.Sleep(1000);
                    }

                }
                else
                {
                    // Without the DM process the link is marked down, so the next tick with the DM
                    // back runs StartConsole again.
                    IsConnectedToDM = false;
                }
                PollDevice.Start();
            }
            catch (Exception Ex)
            {
                logstocsv(dsrno, "PollAttachedDevice", "Fail", "", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error Occured in PollAttachedDevice() : " + Ex.Message);
            }
        }

        /// <summary>
        /// Looks through all running processes for either of two DM process names and sets
        /// IsDMRunning; when neither is found it also marks the link down and clears IsArrivalSent.
        /// </summary>
        private static void CheckDMState(Object source, ElapsedEventArgs e)
        {
            try
            {
                PollDM.Stop();
                bool IsProcess = false;
                Process[] Allprocess = Process.GetProcesses();
                foreach (Process p in Allprocess)
                {
                    if (p.ProcessName.Equals("Client.DeviceManagerService") || p.ProcessName.Equals("dm"))
                    {
                        IsProcess = true;
                        break;
                    }
                    else
                    {
                        IsProcess = false;
                    }
                }
                if (IsProcess == false)
                {
                    IsConnectedToDM = false;
                    IsDMRunning = false;
                    Console.WriteLine("AADHAAR Device Manager is not Running..!!");
                    logstocsv(dsrno, "CheckDMState", "Fail", "AADHAAR Device Manager is not Running", DateTime.Now.ToString(), "Failed to coonect to Aadhaar DM(process name not found)");
                    IsArrivalSent = false;
                }
                else
                {
                    IsDMRunning = true;
                }
                PollDM.Start();
            }
            catch (Exception Ex)
            {
                logstocsv(dsrno, "CheckDMState", "Fail", "Failed to connect to Aadhaar DM", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error Occured in CheckDMState() : " + Ex.Message);
            }

        }

        /// <summary>
        /// Tries DM ports from DMServerStartPort through DMServerEndPort in order and keeps the
        /// first that connects. With a live link it sends a connect request, but only while no
        /// arrival has been sent. Every failed port costs the 1.2 s wait in StartClient plus the
        /// connect timeout.
        /// </summary>
        private static void ConnectWithDM()
        {
            try
            {
                string IpAddrs = IniRW.ReadSettingFromINI("DMServerInfo", "DMServerIp");
                string StartPort = IniRW.ReadSettingFromINI("DMServerInfo", "DMServerStartPort");
                string EndPort = IniRW.ReadSettingFromINI("DMServerInfo", "DMServerEndPort");
                int Port = Convert.ToInt32(StartPort);
                while (Port <= Convert.ToInt32(EndPort))
                {

                    try
                    {
                        // An existing connected client is kept as is; IsConnectedToDM is then
                        // checked as it stands.
                        if (client != null)
                        {
                            if (!client.Connected)
                                StartClient(IpAddrs, Port);
                        }
                        else
                        {
                            StartClient(IpAddrs, Port);
                        }
                        // StartClient reports a failed connect in IsConnectedToDM; the next port is
                        // then tried.
                        if (IsConnectedToDM)
                            break;
                    }
                    catch (Exception Ex)
                    {
                        logstocsv(dsrno, "Connect_WithDM", "Fail", "Failed to connect to Aadhaar DM", DateTime.Now.ToString(), Ex.Message + "Unable To Connect DM on Port : " + Port);
                        Logs.AddErrorLog("Unable To Connect DM on Port : " + Port);
                        IsConnectedToDM = false;
                    }
                    Port++;
                }


                // The address and port read here appear only in the log row; the connect request
                // is built from RequestID and two fixed version strings.
                if ((IsArrivalSent == false) && IsConnectedToDM)
                {
                    string ipAddress = IniRW.ReadSettingFromINI("VDMServerInfo", "VDMServerIp");
                    string portnum = IniRW.ReadSettingFromINI("VDMServerInfo", "VDMServerPort");
                    objXmlOpr.CreateConnectRequest(RequestID, "1.0.0", "1.0.60");
                    ComWithServer(false, System.AppDomain.CurrentDomain.BaseDirectory + "Connect.xml");

                    logstocsv(dsrno, "Connect_WithDM", "Success", "connect request sent", DateTime.Now.ToString(), "Connected to Aadhaar on ip " + ipAddress + " and port " + portnum);


                }

            }
            catch (Exception Ex)
            {

                logstocsv(dsrno, "Connect_WithDM", "Fail", "Not connected to DM", DateTime.Now.ToString(), Ex.Message);
                Logs.AddErrorLog("Error Occured in ConnectWithDM() : " + Ex.Message);
            }

        }

        /// <summary>
        /// Makes the first listed device current and reads its serial number. It returns false when
        /// the query fails or finds nothing, or when SetCurrentDevice fails; any exception is
        /// logged and also returns false.
        /// </summary>
        private static bool InitialiseDevice()
        {
            try
            {
                //Device Arrival   
                DeleteAllxml();
                JALBELIX_DeviceInfoStruct[] DevInfoArr = new JALBELIX_DeviceInfoStruct[JALBELIX_DeviceInfoConstants.JALBELIX_MAX_PLUGGED_DEVICE_NUM];
                for (int i = 0; i < JALBELIX_DeviceInfoConstants.JALBELIX_MAX_PLUGGED_DEVICE_NUM; i++)
                {
                    DevInfoArr[i] = new JALBELIX_DeviceInfoStruct();
                }

                int AttachedDeviceCount;
                uint ExtendedRetCode;
                int retval = JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_DeviceSettingRoutines
                    .JALBELIX_GetAttachedDeviceList(DevInfoArr, out AttachedDeviceCount,
                    out ExtendedRetCode);


                if (retval != GBMSAPIReturnCodes.GBMSAPI_RET_NO_ERROR || AttachedDeviceCount <= 0)
                {
                    logstocsv(dsrno, "Initialise Device", "Fail", "Check RetVal value to get more info about failure", DateTime.Now.ToString(), "Retval " + retval);
                    return false;
                }

                if (AttachedDeviceCount > 0)
                {
                    if (DevInfoArr[0].DeviceID != 0)
                    {
                        int retval1 = JALBELIX.JALBELIX_LibraryFunctions.JALBELIX_DeviceSettingRoutines
                        .JALBELIX_SetCurrentDevice(DevInfoArr[0].DeviceID, DevInfoArr[0].DeviceSerialNumber);

                        if (retval1 == GBMSAPIReturnCodes.GBMSAPI_RET_NO_ERROR)
                        {
                            // Five characters from offset 6 of the serial: a serial XXXXXX01234
                            // gives 1234. A serial shorter than 11 characters or with non-digits
                            // there throws, and the catch returns false.
                            DeviceSerialNumber = Convert.ToInt32(DevInfoArr[0].DeviceSerialNumber.Substring(6, 5));
                        }
                        else
                        {
                            return false;
                        }
                    }
                    // dsrno takes the serial even when the first entry has device ID 0 and no
                    // device was set as current.
                    dsrno = DevInfoArr[0].DeviceSerialNumber;
                    logstocsv(dsrno, "Initialise Device", "Success", "Device initialised", DateTime.Now.ToString(), "no. of devices attached = " + AttachedDeviceCount);

                }
                return true;
            }
            catch (Exception Ex)
            {
                logstocsv(dsrno, "Initialise Device", "Fail", "Device not initialised", DateTime.Now.ToString(), Ex.Message);
                Console.WriteLine("Error in InitialiseDevice function: " + Ex.Message);
                Logs.AddErrorLog("Error Occured in InitialiseDevice() : " + Ex.Message);
                return false;
            }
        }

        #endregion
        /// <summary>
        /// Appends one row to CSVLogs\log.csv. On every 26th call it sums the sizes of all files in
        /// CSVLogs and deletes them all when the sum passes 3,000,000 bytes. A log.csv of 100,000
        /// bytes or more is first moved to a name with a timestamp. Every exception is swallowed,
        /// so a missing CSVLogs folder means nothing is logged.
        /// </summary>
        public static void logstocsv(string device_srno, string op_id, string op_result, string Op_Feedback, string datetime, string extrainfo)
        {
            try
            {
                logscount++;
                string location = AppDomain.CurrentDomain.BaseDirectory + @"CSVLogs\log.csv";
                if (logscount > 25)//Instead of 25, you can mention any number based on 1st test you conduct after execution
                {
                    DateTime currentTime = Directory.GetCreationTime(AppDomain.CurrentDomain.BaseDirectory + @"CSVLogs");
                    String[] allFiles = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + @"CSVLogs", "*.*");
                    long filesize = 0;
                    foreach (string files in allFiles)
                    {
                        FileInfo file = new FileInfo(files);
                        filesize += file.Length;
                    }
                    if (filesize > 3000000)
                    {
                        DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + @"CSVLogs");
                        foreach (FileInfo file in dir.GetFiles())
                            file.Delete();
                    }
                    logscount = 0;
                }
                if (File.Exists(location))
                {
                    FileInfo file = new FileInfo(location);
                    long size = file.Length;

                    if (file.Length >= 100000)
                    {
                        // The timestamp uses a 12-hour clock with AM or PM and one-second steps;
                        // two moves in the same second overwrite one file.
                        string MyFile = string.Format("Logs-{0:yyyy-MM-dd_hh-mm-ss-tt}.csv", DateTime.Now);
                        string newPath = AppDomain.CurrentDomain.BaseDirectory + @"CSVLogs\" + MyFile;
                        string sourceFile = location;
                        System.IO.File.Copy(sourceFile, newPath, true);
                        System.IO.File.Delete(sourceFile);

                        string GetValue = IniRW.ReadSettingFromCSVINI("Debug", "DebugValue");
                    }
                }
                // Only Op_Feedback and extrainfo are put in quotes, so commas inside them stay in
                // one column; the other fields are written bare.
                String content = device_srno + "," + op_id + "," + op_result + ",\"" + Op_Feedback + "\"," + datetime + ",\"" + extrainfo + "\"";
                if (File.Exists(location))
                {
                    System.IO.StreamWriter FileWriter = System.IO.File.AppendText(AppDomain.CurrentDomain.BaseDirectory + @"CSVLogs\log.csv");
                    FileWriter.WriteLine(content);
                    FileWriter.Flush();
                    FileWriter.Close();
                }
                else
                {
                    // A new file gets its first row and then WriteCsvHeader puts the header line
                    // in front of it.
                    System.IO.StreamWriter FileWriter = System.IO.File.AppendText(AppDomain.CurrentDomain.BaseDirectory + @"CSVLogs\log.csv");
                    FileWriter.WriteLine(content);
                    FileWriter.Flush();
                    FileWriter.Close();
                    WriteCsvHeader(AppDomain.CurrentDomain.BaseDirectory + @"CSVLogs\log.csv");
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Writes the header line to a temporary file, copies every line of the log after it, then
        /// copies the result over the log and deletes the temporary file.
        /// </summary>
        private static void WriteCsvHeader(string filename)
        {
            try
            {
                string tempfile = Path.GetTempFileName();
                using (StreamWriter sw = new StreamWriter(tempfile))
                using (StreamReader sr = new StreamReader(filename))
                {
                    sw.WriteLine("Device_srno,Op_ID ,Op_result,Op_Feedback,Date_time,Extra_Info");
                    while (!sr.EndOfStream)
                        sw.WriteLine(sr.ReadLine());
                }
                System.IO.File.Copy(tempfile, filename, true);
                System.IO.File.Delete(tempfile);
            }
            catch (Exception Ex)
            {
                Logs.AddErrorLog("Error Occured in logstocsv, WriteCsvHeader function : " + Ex.Message);
            }
        }

        #region Aadhaar_Code
        /// <summary>
        /// Turns a segment box into a clip of the 1600 by 1500 frame. Boxes at least 500 wide and
        /// high are moved back inside the frame and then widened to the left by 0, 50 or 100 pixels
        /// depending on how far right they start; smaller boxes are only moved back inside. The
        /// clip is passed to ClipFrame with the slap group and finger.
        /// </summary>
        public static void calSegmentation(int SegBoundingBoxR, int SegBoundingBoxL,
            int SegBoundingBoxT, int SegBoundingBoxB,
            uint Finger, int slap)
        {
            int adjust = 0;
            uint SizeX = (uint)(SegBoundingBoxR - SegBoundingBoxL);
            uint SizeY = (uint)(SegBoundingBoxB - SegBoundingBoxT);

            if (SizeX > 499 && SizeY > 499)
            {
                if (SegBoundingBoxL > 100)
                {
                    if ((SegBoundingBoxL + SizeX) > 1599)
                    {
                        // Example: L = 1200 and R = 1750 give SizeX 550; 1750 is past 1599, so
                        // adjust is 151 and L becomes 1049. That falls in the 1000 to 1050 range,
                        // so the clip starts at x = 999.
                        adjust = SegBoundingBoxL + (int)SizeX - 1599; ;
                        SegBoundingBoxL = SegBoundingBoxL - adjust;
                    }
                    if ((SegBoundingBoxT + SizeY) > 1499)
                    {
                        adjust = SegBoundingBoxT + (int)SizeY - 1499;
                        SegBoundingBoxT = SegBoundingBoxT - adjust;
                    }
                    if (1050 < SegBoundingBoxL)
                    {
                        ClipFrame(CurrentFrame, 1600, 1500, (uint)(SegBoundingBoxL),
                                (uint)(SegBoundingBoxT), (uint)(SizeX), (uint)(SizeY), slap, (int)Finger);

                    }
                    else if (1000 < SegBoundingBoxL && SegBoundingBoxL <= 1050)
                    {
                        ClipFrame(CurrentFrame, 1600, 1500, (uint)(SegBoundingBoxL - 50),
                                (uint)(SegBoundingBoxT), (uint)(SizeX), (uint)(SizeY), slap, (int)Finger);

                    }
                    else
                    {
                        ClipFrame(CurrentFrame, 1600, 1500, (uint)(SegBoundingBoxL - 100),
                                (uint)(SegBoundingBoxT), (uint)(SizeX), (uint)(SizeY), slap, (int)Finger);

                    }
                }
                else if (SegBoundingBoxL > 50)
                {
                    if ((SegBoundingBoxT + SizeY) > 1499)
                    {
                        adjust = SegBoundingBoxT + (int)SizeY - 1499;
                        SegBoundingBoxT = SegBoundingBoxT - adjust;
                    }

                    ClipFrame(CurrentFrame, 1600, 1500, (uint)(SegBoundingBoxL - 50),
                                (uint)(SegBoundingBoxT), (uint)(SizeX), (uint)(SizeY), slap, (int)Finger);


                }

                else
                {
                    if ((SegBoundingBoxT + SizeY) > 1499)
                    {
                        adjust = SegBoundingBoxT + (int)SizeY - 1499;
                        SegBoundingBoxT = SegBoundingBoxT - adjust;
                    }
                    ClipFrame(CurrentFrame, 1600, 1500, (uint)(SegBoundingBoxL),
                                (uint)(SegBoundingBoxT), (uint)(SizeX), (uint)(SizeY), slap, (int)Finger);
                }

            }
            else
            {

                // Small boxes keep their left edge unless they run past the frame; no margin is
                // added.
                if (((uint)SegBoundingBoxL + SizeX) > 1599)
                {
                    adjust = (int)(SegBoundingBoxL + SizeX) - 1599; ;
                    SegBoundingBoxL = SegBoundingBoxL - adjust;
                }
                if ((SegBoundingBoxT + SizeY) > 1499)
                {
                    adjust = (int)(SegBoundingBoxT + SizeY) - 1499;
                    SegBoundingBoxT = SegBoundingBoxT - adjust;
                }
                ClipFrame(CurrentFrame, 1600, 1500, (uint)(SegBoundingBoxL),
                                 (uint)(SegBoundingBoxT), (uint)(SizeX), (uint)(SizeY), slap, (int)Finger);

            }

        }

        /// <summary>
        /// Copies a rectangle of the frame, rounds its width down to a multiple of 4, builds a grey
        /// bitmap over an unmanaged copy, computes its NFIQ value and stores the pixels in
        /// CurrentFrameforSingleFing. It then builds the ISO record into LastFrame and returns the
        /// NFIQ value, which calSegmentation does not use.
        /// </summary>
        private static int ClipFrame(byte[] FramePtr, uint OrigSizeX, uint OrigSizeY,
            uint ClPosX, uint ClPosY, uint ClSizeX, uint ClSizeY, int slap, int fingPosition)
        {
            FrameSizeXforSingleFing = (int)(ClSizeX);
            FrameSizeYforSingleFing = (int)(ClSizeY);
            // Dropping the low two bits rounds the width down to a multiple of 4: 550 & 3 is 2, so
            // the width becomes 548. The bitmap below uses the width as its stride, and a stride
            // must be a multiple of 4.
            if ((ClSizeX & 0x0003) != 0)
                ClSizeX -= (uint)(ClSizeX & 0x0003);

            byte[] ClippedFrame = new byte[ClSizeX * ClSizeY];

            // A clip that would run past the right or bottom frame edge is cut to end at that
            // edge.
            if ((ClPosX + ClSizeX) > OrigSizeX)
                ClSizeX = (OrigSizeX - ClPosX);


            if ((ClPosY + ClSizeY) > OrigSizeY)
                ClSizeY = (OrigSizeY - ClPosY);


            int ClippedFramePos = 0;
            // Both end positions are inclusive, so a width of 548 covers columns ClPosX to ClPosX
            // + 547.
            uint StartClippingPosX = ClPosX, EndClippingPosX = ClPosX + (ClSizeX - 1);
            uint StartClippingPosY = ClPosY, EndClippingPosY = ClPosY + (ClSizeY - 1);

            for (uint PosY = StartClippingPosY; PosY <= EndClippingPosY; PosY++)
            {
                if (PosY < OrigSizeY)
                {
                    for (uint PosX = StartClippingPosX; PosX <= EndClippingPosX; PosX++)
                    {
                        // A column or row outside the frame ends its loop by jumping the counter
                        // past the end position.
                        if (PosX < OrigSizeX)
                            ClippedFrame[ClippedFramePos++] = FramePtr[(PosY * OrigSizeX) + PosX];
                        else
                            PosX = EndClippingPosX + 1;
                    }
                }
                else
                    PosY = EndClippingPosY + 1;
            }

            // The bitmap is created over this block with stride equal to the width, so the block
            // holds exactly width * height bytes.
            IntPtr phBitmapImage = Marshal.AllocHGlobal((int)(ClSizeX * ClSizeY));

            bmp = new Bitmap((int)(ClSizeX), (int)(ClSizeY),
                         (int)(ClSizeX), PixelFormat.Format8bppIndexed, phBitmapImage);

            if (bmp == null)
            {
                Console.WriteLine("Cannot allocate memory");
            }

            // An 8-bit indexed bitmap needs a palette; entry i is set to grey level i so pixel
            // values show as brightness.
            ColorPalette Palet = bmp.Palette;
            for (int i = 0; i < 256; i++)
                Palet.Entries[i] = Color.FromArgb(i, i, i);
            bmp.Palette = Palet;
            int NFIQ = GetNFIQQuality(ClippedFrame, (int)ClSizeX, (int)ClSizeY);
            System.Windows.Forms.Application.DoEvents();

            CurrentFrameforSingleFing = new byte[ClSizeX * ClSizeY];
            Marshal.Copy(ClippedFrame, 0, phBitmapImage, (int)(ClSizeX * ClSizeY));
            ClippedFrame.CopyTo(CurrentFrameforSingleFing, 0);
            bmp.Dispose();
            Marshal.FreeHGlobal(phBitmapImage);
            // This value is passed as the quality argument of GetISOData, so every record built
            // here carries quality 80.
            int bDPI = 80;
            LastFrame = ImageISOData.GetISOData(CurrentFrameforSingleFing, (int)ClSizeX, (int)ClSizeY, Program.FingerPosition, bDPI);
            // GetISOData returns width * height + 46 bytes, so this test passes and SendSample is
            // set for the next sample request.
            if (LastFrame.Length == (ClSizeX * ClSizeY + 46))
            {
                SendSample = true;
            }
            else
            {
                SendSample = false;
            }

            return NFIQ;
        }

        /// <summary>
        /// Runs the NFIQ quality check on a width by height 8-bit frame and returns its value; any
        /// exception gives 255 instead.
        /// </summary>
        public static int GetNFIQQuality(byte[] Frame, int SizeX, int SizeY)
        {
            try
            {
                NW_GBNFIQ_ImageQuality_Info_InputData objInputImgNFIQ = new NW_GBNFIQ_ImageQuality_Info_InputData();
                objInputImgNFIQ.Frame = Frame;
                objInputImgNFIQ.Width = SizeX;
                objInputImgNFIQ.Height = SizeY;
                NW_GBNFIQ_ImageQuality_Info objisoNFIQ = new NW_GBNFIQ_ImageQuality_Info(objInputImgNFIQ);

                NW_GBNFIQ_ImageQuality_Info_OutputData op = objisoNFIQ.NW_GBNFIQ_GetImageQuality();
                return op.NFIQ_Quality;

            }
            catch (Exception ex)
            {
                return 255;
            }
        }
        #endregion
    }
}
