/*
 * Runs a fingerprint scanner service that links a scanner library to a device manager (DM) and to
 * capture clients over TCP. Two timers drive it: CheckDMState watches for the DM process, and
 * PollAttachedDevice then connects to the DM, announces a scanner's arrival or removal and
 * initialises it. Commands pass through AddMsg into XML files, and ReadXmlFromServer parses them
 * on pool threads into shared static fields before ProcessCaptureRequest picks a capture routine.
 * Clipped frames end up in LastFrame, which the video and sample listeners send.
 */
using System;
using System.Xml;
using System.Threading;
using System.IO;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Drawing;
using System.Security;
using System.Timers;
using JALBELIX;
using JALBELIX_Defines = JALBELIX.JALBELIX_Defines;
using static JALBELIX.JALBELIX_Defines.JALBELIX_DeviceCharacteristicsDefines.JALBELIX_ScannableObjects;
using MelvoTra;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using LANTENIA;
using GBFINIMG_NET_WRAPPER;
using System.ServiceProcess;
using System.DirectoryServices.Protocols;
using System.Text.RegularExpressions;
using System.Configuration.Install;
using System.Windows.Forms;

namespace ZalteRo
{
    public class ZalteRo : ServiceBase
    {
        public static int LastFrameSizeX = 0;
        public static int LastFrameSizeY = 0;
        public static double LastFrameCurrentFrameRate = 0;
        public static double LastFrameNominalFrameRate = 0;
        public static uint LastDiagnosticValue = 0;

        public static string DMIp = "";
        public static string DMPort = "";
        /// <summary>
        /// SvrRequestId is the requestId of the latest DeviceCommandRequest read by
        /// ReadXmlFromServer; the StartCapture, StopCapture, ForceCapture and Subscribe responses
        /// echo it. RequestID is this service's own identifier from CreateRequestID, used in the
        /// Connect, Arrival and Removal messages to the DM and replaced on every StartService call.
        /// </summary>
        public static string SvrRequestId = "";
        public static string RequestID = "";
        /// <summary>
        /// DeviceUri is set by StartClient to the local end point of the DM link;
        /// DeviceSerialNumber is set by InitialiseDevice from five characters of the scanner serial
        /// and stays 1 until then.
        /// </summary>
        public static string DeviceUri = "";
        public static int DeviceSerialNumber = 1;

        /// <summary>
        /// Last block of text ReceiveMsg read from the DM link; HandleClientComm uses a local
        /// variable of the same name, so main-server traffic never lands here.
        /// </summary>
        public static string msgrcvd = "";
        public static Boolean IsStopped = false;
        /// <summary>
        /// IsArrivalSent turns true once an Arrival message for a scanner has gone to the DM.
        /// PollAttachedDevice sends a Removal when it is true and no device is counted, and
        /// CheckDMState clears it whenever the DM process is gone, so a fresh Arrival follows when
        /// the DM returns.
        /// </summary>
        public static Boolean IsArrivalSent = false;
        /// <summary>
        /// Set by StartClient after a successful connect and cleared by its failure path and by
        /// CheckDMState; while it is false every PollAttachedDevice tick calls StartService again.
        /// IsDMRunning mirrors the result of the last CheckDMState process scan.
        /// </summary>
        public static Boolean IsConnectedToDM = false;
        public static bool IsDMRunning = false;
        /// <summary>
        /// requestId of the latest DeviceEventResponse, stored by ReadXmlFromServer.
        /// </summary>
        public static string responceid = "";
        /// <summary>
        /// Copy of SvrRequestId taken when a capture routine starts, so the CaptureComplete event
        /// names the request that began the capture even if another DeviceCommandRequest changes
        /// SvrRequestId meanwhile.
        /// </summary>
        public static string CaptureRequestId = "";
        /// <summary>
        /// Scanner serial used as the first column of every CSV log row; it reads "-" until
        /// InitialiseDevice stores the serial of the first listed device.
        /// </summary>
        public static string dsrno = "-";
        /// <summary>
        /// Each flag records that StartService has already started that listener, so the repeated
        /// StartService calls made while the DM link is down do not bind the same port again.
        /// </summary>
        public static Boolean IsMainServerStarted = false;
        public static Boolean IsVideoServerStarted = false;
        public static Boolean IsSampleServerStarted = false;
        /// <summary>
        /// True from the StartCapture element until a capture routine returns normally; while it is
        /// set PollAttachedDevice skips FindAttachedDevices, so the device list call does not run
        /// alongside a capture.
        /// </summary>
        public static Boolean IsAcquisitionInProcess = false;
        /// <summary>
        /// Set to 1 when a video or sample client connects, raised by one on each video read, and
        /// reset to 0 at capture start, on DeviceEventResponse and after a sample is sent.
        /// </summary>
        public static int isstreamingon = 0;
        /// <summary>
        /// Requested width and height of the last ClipFrame call, stored before the width is
        /// rounded down to a multiple of four.
        /// </summary>
        public static Int32 FrameSizeXforSingleFing = 0;
        public static Int32 FrameSizeYforSingleFing = 0;
        /// <summary>
        /// Finger position handed to ImageISOData.GetISOData by ClipFrame; ProcessCaptureRequest
        /// sets it for the object it chooses before calling a capture routine.
        /// </summary>
        public static int FingerPosition = 0;
        /// <summary>
        /// Set by StopCapture and ForceCapture. While set, a capture routine's start loop is
        /// skipped; a routine that finds it set after its wait clears it and leaves out its success
        /// sound and CaptureComplete event.
        /// </summary>
        public static Boolean StopRequest = false;
        /// <summary>
        /// LED mask of the last two- or three-finger capture, as returned by
        /// CaptureUtils.GetLedMaskFromSlapName.
        /// </summary>
        public static UInt32 CurrentLedMask = 0;
        /// <summary>
        /// Device count from the last FindAttachedDevices call, 0 after an error or when none is
        /// attached; PollAttachedDevice turns changes in it into Arrival and Removal messages, and
        /// StopService stops acquisition only when it is not 0.
        /// </summary>
        public static int CurrentAttachedDev = 0;
        /// <summary>
        /// Replaced in OnStart by the CaptureOption values from the INI file; 100 is kept when
        /// OnStart stops before reading them.
        /// </summary>
        public static int Contrast = 100;
        public static int TargetRange = 100;
        /// <summary>
        /// One-shot gates for the video and sample handlers: each writes LastFrame to its client
        /// only while its flag is set, then clears it. ClipFrame, ForceCapture and a dropped video
        /// client set SendSample.
        /// </summary>
        public static Boolean SendVideo = false;
        public static Boolean SendSample = false;
        public static Boolean AcqStarted = false;
        /// <summary>
        /// Set true at capture start and false by StopService and by the handlers of dropped
        /// main-server or video clients after they stop acquisition.
        /// </summary>
        public static Boolean RepeatAcquisition = true;
        /// <summary>
        /// Marks a capture request as in progress. ProcessCaptureRequest waits up to four seconds
        /// while it is set and then sets it itself; StopCapture, DeviceEventResponse and a failed
        /// video read clear it.
        /// </summary>
        public static bool IsStartCapture = false;
        /// <summary>
        /// requestIds gathered from DeviceCommandRequest elements; ReadXmlFromServer starts at most
        /// one capture when a StartCapture came with them and then empties the list.
        /// </summary>
        public static List<string> lstreqid = new List<string>();

        /// <summary>
        /// Ping timer, created once by StartService; PingDM fires first after 20 seconds and then
        /// every 30 seconds.
        /// </summary>
        private static System.Timers.Timer PingT;

        public static List<NW_GBFINIMG_SEGMENT_IMAGE_EXTERNAL_INFO> objExInfo;
        public static NW_GBFINIMG_InputData objInputImg;
        public static NW_GBFINIMG_ProcessImage objProcessImg;
        /// <summary>
        /// Created in OnStart; GBMSAPI_Util also logs through it when built for this service.
        /// </summary>
        public static ApplicationLogging Logs;

        // ------------Main Server Variables----------------

        public static String Samplemsgrcvd = "";

        /// <summary>
        /// Client link to the DM: client and clientStream are replaced by each StartClient call,
        /// and ThrdReadData runs ReceiveMsg on the newest stream.
        /// </summary>
        static System.Net.Sockets.TcpClient client;
        static System.Net.IPEndPoint serverEndPoint;
        static System.Net.Sockets.NetworkStream clientStream;
        static System.Threading.Thread ThrdReadData;
        /// <summary>
        /// ASCII encoder created by StartService; SendMsg, ReceiveMsg and HandleClientComm use it,
        /// so they need StartService to have run first. Characters outside ASCII go out as '?'.
        /// </summary>
        static System.Text.ASCIIEncoding encoder;

        /// <summary>
        /// Full scanner frame that segmentation and ClipFrame read as 1600 columns by 1500 rows of
        /// one byte each.
        /// </summary>
        public static Byte[] CurrentFrame;
        public static System.Drawing.Bitmap bmp;

        /// <summary>
        /// Copy of the pixels of the last clipped segment, the input to the ISO record.
        /// </summary>
        public static Byte[] CurrentFrameforSingleFing;
        /// <summary>
        /// Encoded record of the last clipped segment, built by ClipFrame; the video and sample
        /// handlers send it as the octet string of their replies.
        /// </summary>
        public static Byte[] LastFrame;

        /// <summary>
        /// PollDevice runs PollAttachedDevice every 2 seconds and PollDM runs CheckDMState every
        /// 300 ms; each handler stops its timer while it works and starts it again at the end, so
        /// the next interval counts from the end of a run.
        /// </summary>
        static System.Timers.Timer PollDevice;
        static System.Timers.Timer PollDM;

        static System.Xml.XmlTextReader XmlReader;
        /// <summary>
        /// Shared file objects: AddMsg writes each received message through FileWriter, and
        /// ComWithServer reads outgoing XML through FileReader.
        /// </summary>
        static System.IO.StreamWriter FileWriter;
        static System.IO.StreamReader FileReader;
        /// <summary>
        /// Builds the outgoing XML; every Create call here is followed by ComWithServer on a file
        /// in the base directory, which sends that file's current text.
        /// </summary>
        public static xmlClintOpr objXmlOpr;

        /// <summary>
        /// Main command server: ServerclientStream is where every Server == true send goes, and it
        /// is reassigned to the stream of each newly accepted client and of each client whose
        /// message is being handled.
        /// </summary>
        static System.Net.Sockets.TcpListener ServertcpListener;
        static System.Threading.Thread ServerlistenThread;
        static System.Text.ASCIIEncoding Serverencoder;
        static System.Net.Sockets.NetworkStream ServerclientStream;
        static System.Net.Sockets.TcpClient Serverclient;

        /// <summary>
        /// Sample server: SampleclientStream is reassigned on each accept, and every sample handler
        /// thread reads and writes through it.
        /// </summary>
        public static System.Net.Sockets.TcpListener SampletcpListener;
        public static System.Threading.Thread SamplelistenThread;
        public static System.Text.ASCIIEncoding Sampleencoder;
        public static System.Net.Sockets.NetworkStream SampleclientStream;
        public static System.Net.Sockets.TcpClient Sampleclient;

        /// <summary>
        /// Video server, laid out like the sample server; VideoclientStream belongs to the most
        /// recently accepted client.
        /// </summary>
        public static System.Net.Sockets.TcpListener VideotcpListener;
        public static System.Threading.Thread VideolistenThread;
        public static System.Text.ASCIIEncoding Videoencoder;
        public static System.Net.Sockets.NetworkStream VideoclientStream;
        public static System.Net.Sockets.TcpClient Videoclient;

        /// <summary>
        /// Request and reply objects reused for every sample request; only RequestId is refreshed
        /// per request, and Return stays the object created here.
        /// </summary>
        static ImageBERRequest SampleReq = new ImageBERRequest();
        static ImageBERResponse SampleResp = new ImageBERResponse();
        static ImageBERReturn Sampleret = new ImageBERReturn();
        static ImageBERBiometricSample SampleBioSample = new ImageBERBiometricSample();

        public static String Videomsgrcvd = "";
        /// <summary>
        /// The same reuse for the video channel.
        /// </summary>
        static ImageBERRequest VideoReq = new ImageBERRequest();
        static ImageBERResponse VideoResp = new ImageBERResponse();
        static ImageBERReturn Videoret = new ImageBERReturn();
        static ImageBERBiometricSample VideoBioSample = new ImageBERBiometricSample();

        //------------------------quality para
        private static int index_finger_incli;
        /// <summary>
        /// Per-finger inclination, quality and size values, filled from the Inclination, Quality
        /// and size INI sections on every StartService call.
        /// </summary>
        private static int middle_finger_incli;
        private static int ring_finger_incli;
        private static int little_finger_incli;

        private static int index_finger_quality;
        private static int middle_finger_quality;
        private static int ring_finger_quality;
        private static int little_finger_quality;

        private static int index_finger_size;
        private static int middle_finger_size;
        private static int ring_finger_size;
        private static int little_finger_size;

        /// <summary>
        /// Reset to 0 at the start of each capture routine.
        /// </summary>
        public static int xcount = 0;

        /// <summary>
        /// Number of logstocsv calls since the last folder size check; the check runs on every 26th
        /// call.
        /// </summary>
        public static int logscount = 0;

        //------------------------ Slap3 cases --------------------

        public static UInt32 ObjectToScan;
        /// <summary>
        /// Codes for missing fingers: 1 to 4 right index to little, 5 right thumb, 6 to 9 left
        /// index to little, 10 left thumb. Only the first four MissingBiometric elements are
        /// stored, while MissingObjectCount counts every one, so it can exceed 4.
        /// </summary>
        public static uint[] MissingObject = new uint[4];
        public static UInt32 MissingObjectCount;
        /// <summary>
        /// AutoCap keeps the raw allowManualCapture text; AutoCapture becomes true when that text
        /// is exactly "true" and is not set false anywhere in this class.
        /// </summary>
        public static string AutoCap = "";
        public static Boolean AutoCapture = true;
        /// <summary>
        /// Image type handed to the segmentation wrapper; set by ReadXmlFromServer and again by
        /// ProcessCaptureRequest before each capture. CaptureSlap2Objects and CaptureSlap3Objects
        /// also compare it with 1 and 2 to pick the palm-in-range object to scan.
        /// </summary>
        public static UInt32 ObjToComp = 0;

        /// <summary>
        /// Releases the designer container along with the base service resources when disposing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Component Designer generated code

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }

        #endregion

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Only runs the designer setup; all service state is static and built in OnStart and
        /// StartService.
        /// </summary>
        public ZalteRo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The base directory has to end in a separator before ServiceBase.Run, because every file
        /// path in this class is BaseDirectory followed directly by a file name.
        /// </summary>
        static void Main()
        {
            EndBaseDirectoryWithSeparator();
            ServiceBase.Run(new ZalteRo());
        }

        /// <summary>
        /// mono-service, the service host here, sets the application base without the closing separator that
        /// Windows gives it and that the paths built on BaseDirectory expect.
        /// </summary>
        internal static void EndBaseDirectoryWithSeparator()
        {
            // The setup object is reached through a non-public AppDomain property; when the
            // runtime has no such property nothing changes, and a base that already ends in '/' is
            // left as it is.
            var setup = typeof(AppDomain).GetProperty("SetupInformationNoCopy", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (setup != null && !AppDomain.CurrentDomain.BaseDirectory.EndsWith("/"))
                ((AppDomainSetup)setup.GetValue(AppDomain.CurrentDomain)).ApplicationBase += "/";
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // Before anything else the service ends every process named MelvoTra and every
                // other process running this same executable; kills that fail are ignored.
                Process[] processes = Process.GetProcesses();
                // A process that cannot be inspected or killed (another account's, or one that has
                // just exited) is left, and the start goes on.
                foreach (Process process in processes)
                {
                    if (process.ProcessName.Equals("MelvoTra"))
                    {
                        try { process.Kill(); } catch (Exception) { }
                    }
                }

                // Processes sharing this name are killed only when their main module path equals
                // this one, so a same-named program installed elsewhere keeps running; reading
                // MainModule of a process that cannot be inspected throws and that process is
                // skipped.
                Process proc = Process.GetCurrentProcess();
                Process[] procs = Process.GetProcessesByName(proc.ProcessName);
                foreach (Process p in procs)
                {
                    try
                    {
                        if (p.Id != proc.Id && p.MainModule.FileName == proc.MainModule.FileName)
                            p.Kill();
                    }
                    catch (Exception) { }
                }
                
                // Logs is created only here, after the process cleanup; everything later logs
                // through it.
                Logs = new ApplicationLogging();
                // Convert.ToInt32 turns a null setting into 0 but throws on non-numeric text,
                // which lands in the catch and leaves the stale-file cleanup and both timers
                // unstarted.
                String con = IniRW.ReadSettingFromINI("CaptureOption", "Contrast");
                Contrast = Convert.ToInt32(con);

                String tr = IniRW.ReadSettingFromINI("CaptureOption", "TargetRange");
                TargetRange = Convert.ToInt32(tr);
                // Leftover request files from an earlier run are removed first, because AddMsg
                // drops a StartCapture, StopCapture or ForceCapture message while its file still
                // exists.
                DeleteAllxml();
                // Polls for the DM process every 300 ms; PollAttachedDevice acts only on the
                // IsDMRunning flag this keeps current.
                PollDM = new System.Timers.Timer();
                PollDM.Elapsed += new ElapsedEventHandler(CheckDMState);
                PollDM.Interval = 300;
                PollDM.Enabled = true;
                PollDM.Start();
                // Device polling every 2 seconds; this tick is what calls StartService, so no
                // listener or DM link exists until CheckDMState has seen the DM process.
                PollDevice = new System.Timers.Timer();
                PollDevice.Elapsed += new ElapsedEventHandler(PollAttachedDevice);
                PollDevice.Interval = 2000;
                PollDevice.Enabled = true;
                PollDevice.Start();
                


            }
            catch (Exception ex)
            {
                Logs.AddErrorLog("Error While Starting VDM Service Occured : " + ex.Message);
            }


        }

        protected override void OnStop()
        {
            // Releases the log, removes pending request files, then tears down links, acquisition
            // and timers through StopService; when that throws, the catch repeats the file cleanup
            // and the log release.
            try
            {
                Logs.dispose();
                DeleteAllxml();
                StopService();

            }
            catch (Exception ex)
            {
                Logs.AddErrorLog("Error While Stoping VDM Service Occured : " + ex.Message);
                GC.Collect();
                DeleteAllxml();
                Logs.dispose();

            }
            
        }
        #region Utility functions

        /// <summary>
        /// Called on every PollAttachedDevice tick while IsConnectedToDM is false, so it can run
        /// many times: the ping timer, frame buffer, XML builder and the three listeners are made
        /// once, while the encoders, RequestID, the DM connection and the INI reads are redone on
        /// every call.
        /// </summary>
        static void StartService()
        {
            try
            {
                // The ping timer is created only once and not reset here, so its schedule carries
                // on across reconnects.
                if (PingT == null)
                {
                    PingT = new System.Timers.Timer();
                    PingT.Elapsed += new ElapsedEventHandler(PingDM);
                    PingT.Interval = 20000;
                    PingT.Enabled = true;
                    PingT.Start();
                }
                

                encoder = new System.Text.ASCIIEncoding();
                Serverencoder = new System.Text.ASCIIEncoding();
                Sampleencoder = new System.Text.ASCIIEncoding();
                Videoencoder = new System.Text.ASCIIEncoding();
                // 2,400,000-byte frame buffer, allocated once and kept; after this allocation the
                // next check always holds.
                if (CaptureGlobals.CurrentScanedObject == null)
                {
                    CaptureGlobals.CurrentScanedObject = new byte[2400000];
                }
                if (CaptureGlobals.CurrentScanedObject != null)
                {
                    // objXmlOpr has to exist before CreateRequestID, which calls
                    // CreateRemovalRequest on it; without it that call throws and the fixed
                    // fallback identifier is returned.
                    if (objXmlOpr == null)
                    {
                        objXmlOpr = new xmlClintOpr();
                    }

                    // A fresh identifier on each call, so each reconnect introduces this service
                    // to the DM under a new ID.
                    RequestID = CreateRequestID();

                    // Tries the configured DM ports in order and sends the Connect message once
                    // linked.
                    ConnectWithDM(); // Connect With Aadhaar Device manager



                    string IpAddrs = IniRW.ReadSettingFromINI("VDMServerInfo", "VDMServerIp");
                    string Port = IniRW.ReadSettingFromINI("VDMServerInfo", "VDMServerPort");

                    //------------read ini to get  inclination for all fingers------------

                    index_finger_incli = Convert.ToInt32(IniRW.ReadSettingFromINI("Inclination", "index_finger_incli"));
                    middle_finger_incli = Convert.ToInt32(IniRW.ReadSettingFromINI("Inclination", "middle_finger_incli"));
                    ring_finger_incli = Convert.ToInt32(IniRW.ReadSettingFromINI("Inclination", "ring_finger_incli"));
                    little_finger_incli = Convert.ToInt32(IniRW.ReadSettingFromINI("Inclination", "little_finger_incli"));
                    //----------------------------read ini to get size of al fingers-------------------
                    index_finger_size = Convert.ToInt32(IniRW.ReadSettingFromINI("size", "index_finger_size"));
                    middle_finger_size = Convert.ToInt32(IniRW.ReadSettingFromINI("size", "middle_finger_size"));
                    ring_finger_size = Convert.ToInt32(IniRW.ReadSettingFromINI("size", "ring_finger_size"));
                    little_finger_size = Convert.ToInt32(IniRW.ReadSettingFromINI("size", "little_finger_size"));

                    //--------------------------read ini to get quality of all fingure------------------------
                    index_finger_quality = Convert.ToInt32(IniRW.ReadSettingFromINI("Quality", "index_finger_quality"));
                    middle_finger_quality = Convert.ToInt32(IniRW.ReadSettingFromINI("Quality", "middle_finger_quality"));
                    ring_finger_quality = Convert.ToInt32(IniRW.ReadSettingFromINI("Quality", "ring_finger_quality"));
                    little_finger_quality = Convert.ToInt32(IniRW.ReadSettingFromINI("Quality", "little_finger_quality"));

                    // The listeners start after the INI reads, so a non-numeric Inclination, size
                    // or Quality value throws into the catch and leaves them unstarted until a
                    // later call gets past the reads.
                    if (IsMainServerStarted != true)
                    {
                        // StartServer binds to the VDMServerIp and VDMServerPort INI settings,
                        // just as the video and sample servers bind to their own INI settings.
                        StartServer(7906);
                        IsMainServerStarted = true;
                    }
                    
                    if (IsVideoServerStarted != true)
                    {
                        StartVideoServer(1234);
                        IsVideoServerStarted = true;
                    }
                    if (IsSampleServerStarted != true)

                    {
                        StartSampleServer(5678);
                        IsSampleServerStarted = true;
                        
                    }
                    
                }

            }
            catch (Exception ex)
            {
                Logs.AddErrorLog("Error Occured While Starting VDM Console : " + ex.Message);
            }
        }
        private static void StopService()
        {
            
            try
            {
                
                RepeatAcquisition = false;
                // Removal goes to the DM only when a DM stream exists, with the current RequestID;
                // the five-second pause sits between that send and the close of the link.
                if (clientStream != null)
                {
                    objXmlOpr.CreateRemovalRequest(RequestID);
                    ComWithServer(false, AppDomain.CurrentDomain.BaseDirectory + "RemovalRequest.xml");
                    logstocsv(dsrno, "RemovalRequest", "Success", "Service stopped", DateTime.Now.ToString(), "Removal Request sent");
                    Thread.Sleep(5000);
                    clientStream.Close();
                    client.Close();
                }
                // The library is told to stop only when an acquisition is still running and a
                // device was counted at the last poll.
                if (!CaptureGlobals.AcquisitionEnded && CurrentAttachedDev != 0)
                    JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();

                #region Video
                // Closing each client stream makes the pending Read in its handler thread fail,
                // and the video handler then stops acquisition if one runs. Stopping a listener
                // makes its AcceptTcpClient throw, which ends that listen loop through its catch.
                if (VideoclientStream != null)
                {
                    VideoclientStream.Close();
                    VideoclientStream.Dispose();
                }
                if (VideotcpListener != null)
                {
                    VideotcpListener.Stop();
                    VideotcpListener = null;
                }
                #endregion

                #region Sample 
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
                #endregion

                #region Server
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
                #endregion

                // The ping timer is only disabled and keeps its instance, while both poll timers
                // are disabled and disposed.
                if (PingT != null)
                {
                    PingT.Enabled = false;
                }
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
                
                GC.Collect();
            }
            catch (Exception ex)
            {
                logstocsv(dsrno, "StopService", "Fail", "Error While Stoping VDM Service", DateTime.Now.ToString(), ex.Message);
                Logs.AddErrorLog("Error While Stoping VDM Service Occured : " + ex.Message);
                GC.Collect();
            }
        }

        /// <summary>
        /// Starts one acquisition for FingersName with no retry and returns the library's code as
        /// it is when the start fails; otherwise it waits for CaptureGlobals.AcquisitionEnded,
        /// calling Application.DoEvents on each pass without sleeping.
        /// </summary>
        static int CaptureSingleFinger(UInt32 FingersName)
        {
            try
            {
                CaptureUtils.ResetCaptureGlobals();
                CaptureGlobals.CurrentFinger = FingersName;

                JALBELIX_LibraryFunctions.JALBELIX_ScanSettingsRoutines.JALBELIX_EnableDrySkinImgEnhance(true);

                // Frames go to CaptureUtils.AcquisitionCallback, with the three display options
                // combined and the startup settings used for the last two arguments.
                int RetVal = JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StartAcquisition(FingersName,
                    (uint)JALBELIX_DisplayImageOptions.JALBELIX_DIOPTION_CHANGE_ON_NEW_OBJECT | (uint)JALBELIX_DisplayImageOptions.JALBELIX_DIOPTION_ENABLE_DISPLAY_IMAGE | (uint)JALBELIX_DisplayImageOptions.JALBELIX_DIOPTION_SEND_LAST_FRAME_ONCE_AFTER_ACQ_END,
                    CaptureUtils.AcquisitionCallback, IntPtr.Zero, 0, JALBELIX_Constants.JALBELIX_USE_STARTUP_SETTINGS, JALBELIX_Constants.JALBELIX_USE_STARTUP_SETTINGS);

                if (RetVal != (int)JALBELIX_ErrorCodes.JALBELIX_RC_OK)
                    return RetVal;

                int OldScanedObject = 0;
                while (!CaptureGlobals.AcquisitionEnded)
                {
                    Application.DoEvents();
                    if (OldScanedObject != CaptureGlobals.FrameNumber)
                    {
                        OldScanedObject = CaptureGlobals.FrameNumber;
                    }
                }
                return (int)JALBELIX_ErrorCodes.JALBELIX_RC_OK;
            }
            catch (Exception ex)
            {
                Logs.AddErrorLog("Error in CaptureSingleFinger() Function Occured : " + ex.Message);
                return (int)JALBELIX_ErrorCodes.JALBELIX_RC_INTERNAL_ERROR2;
            }
        }
        static int CaptureSlap(UInt32 SlapName)
        {
            try
            {
                // CaptureRequestId is fixed here so the CaptureComplete sent at the end carries
                // the request that started this capture.
                CaptureRequestId = SvrRequestId;
                int check = 0;
                isstreamingon = 0;
                xcount = 0;
                RepeatAcquisition = true;
                int RetVal = 1;
                logstocsv(dsrno, "CaptureSlap", "Success", "Starting capture process", DateTime.Now.ToString(), "Capture object = " + SlapName);
                CaptureUtils.ResetCaptureGlobals();

                RetVal = 1;
                JALBELIX_LibraryFunctions.JALBELIX_ScanSettingsRoutines.JALBELIX_EnableDrySkinImgEnhance(true);
                // The loop runs only while RetVal, starting at 1, is neither OK nor DEVICE_IN_USE
                // and no stop is pending; a failed start breaks out with check still 0, and an OK
                // start sets check and ends the loop, so StartAcquisition runs at most once per
                // call.
                while (!(RetVal == (int)JALBELIX_ErrorCodes.JALBELIX_RC_OK || RetVal == (int)JALBELIX_ErrorCodes.JALBELIX_RC_DEVICE_IN_USE) && !StopRequest)
                {
                    RetVal = JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StartAcquisition(SlapName,
                        (uint)JALBELIX_DisplayImageOptions.JALBELIX_DIOPTION_CHANGE_ON_NEW_OBJECT | (uint)JALBELIX_DisplayImageOptions.JALBELIX_DIOPTION_ENABLE_DISPLAY_IMAGE | (uint)JALBELIX_DisplayImageOptions.JALBELIX_DIOPTION_SEND_LAST_FRAME_ONCE_AFTER_ACQ_END,
                        CaptureUtils.AcquisitionCallback, IntPtr.Zero, 0, JALBELIX_Constants.JALBELIX_USE_STARTUP_SETTINGS, JALBELIX_Constants.JALBELIX_USE_STARTUP_SETTINGS);
                    if (RetVal != (int)JALBELIX_ErrorCodes.JALBELIX_RC_OK)
                    {
                        logstocsv(dsrno, "CaptureSlap", "Fail", "Check RetVal value and compare with JALBELIX_ErrorCodes", DateTime.Now.ToString(), "RetVal = " + RetVal);
                        break;
                    }
                    check = 1;
                    logstocsv(dsrno, "CaptureSlap", "Success", "Acquisition Started", DateTime.Now.ToString(), "");
                }

                int OldScanedObject = 0;
                // With check at 0 the acquisition never started, so the wait is left at once
                // instead of waiting for an end that would not come; otherwise it polls
                // AcquisitionEnded, pumping messages on each pass.
                while (!CaptureGlobals.AcquisitionEnded)
                {
                    if (check == 0)
                    {
                        break;
                    }
                    Application.DoEvents();
                    if (OldScanedObject != CaptureGlobals.FrameNumber)
                    {
                        OldScanedObject = CaptureGlobals.FrameNumber;
                    }
                }
                // A pending stop is consumed here and leaves out the success sound and
                // CaptureComplete; ForceCapture sends its own CaptureComplete, while StopCapture
                // sends only its response.
                if (StopRequest)
                {
                    StopRequest = false;
                }
                else
                {
                    JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_Sound((byte)JALBELIX_SoundControl.JALBELIX_SOUND_INDICATE_CAPTURE_OK, (byte)JALBELIX_SoundPlaybackMethod.JALBELIX_SOUND_SYNCHRONOUS_PLAYBACK, 1);
                    logstocsv(dsrno, "CaptureSlap", "Success", "CaptureComplete.Acquisition Ended", DateTime.Now.ToString(), "");
                    objXmlOpr.CreateDeviceEventRequest(CaptureRequestId, "CaptureComplete");
                    ComWithServer(true, AppDomain.CurrentDomain.BaseDirectory + "CaptureCompleteRequest.xml");
                }
                // Clearing the flag lets PollAttachedDevice resume listing devices.
                IsAcquisitionInProcess = false;
                return (int)JALBELIX_ErrorCodes.JALBELIX_RC_OK;
            }
            catch (Exception ex)
            {
                // Even after an exception the server gets a CaptureComplete for CaptureRequestId,
                // and the request files are then removed so new requests are accepted.
                objXmlOpr.CreateDeviceEventRequest(CaptureRequestId, "CaptureComplete");
                ComWithServer(true, AppDomain.CurrentDomain.BaseDirectory + "CaptureCompleteRequest.xml");
                logstocsv(dsrno, "CaptureSlap", "Fail", "Error in CaptureSlap", DateTime.Now.ToString(), ex.Message);
                Logs.AddErrorLog("Error in CaptureSlap() Function Occured : " + ex.Message);
                DeleteAllxml();
                return (int)JALBELIX_ErrorCodes.JALBELIX_RC_INTERNAL_ERROR2;
            }
        }

        static int CaptureSlapForSingleFinger(UInt32 SlapName)
        {
            // Starts and waits like CaptureSlap, with frames going to
            // AcquisitionCallbackSingleFing, then segments CurrentFrame and clips each segment
            // through calSegmentation, whose ClipFrame call leaves the encoded record in LastFrame
            // and sets SendSample when the record has the expected length.
            Console.WriteLine("Enter capture called");
            try
            {
                CaptureRequestId = SvrRequestId;
                int check = 0;
                isstreamingon = 0;
                xcount = 0;
                RepeatAcquisition = true;
                int RetVal = 1;
                logstocsv(dsrno, "CaptureSlap", "Success", "Starting capture process", DateTime.Now.ToString(), "Capture object = " + SlapName);
                CaptureUtils.ResetCaptureGlobals();

                RetVal = 1;
                JALBELIX_LibraryFunctions.JALBELIX_ScanSettingsRoutines.JALBELIX_EnableDrySkinImgEnhance(true);
                // The same single-attempt start loop as in CaptureSlap.
                while (!(RetVal == (int)JALBELIX_ErrorCodes.JALBELIX_RC_OK || RetVal == (int)JALBELIX_ErrorCodes.JALBELIX_RC_DEVICE_IN_USE) && !StopRequest)
                {
                    RetVal = JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StartAcquisition(SlapName,
                        (uint)JALBELIX_DisplayImageOptions.JALBELIX_DIOPTION_CHANGE_ON_NEW_OBJECT | (uint)JALBELIX_DisplayImageOptions.JALBELIX_DIOPTION_ENABLE_DISPLAY_IMAGE | (uint)JALBELIX_DisplayImageOptions.JALBELIX_DIOPTION_SEND_LAST_FRAME_ONCE_AFTER_ACQ_END,
                       CaptureUtils.AcquisitionCallbackSingleFing, IntPtr.Zero, 0, JALBELIX_Constants.JALBELIX_USE_STARTUP_SETTINGS, JALBELIX_Constants.JALBELIX_USE_STARTUP_SETTINGS);
                    if (RetVal != (int)JALBELIX_ErrorCodes.JALBELIX_RC_OK)
                    {
                        logstocsv(dsrno, "CaptureSlap", "Fail", "Check RetVal value and compare with JALBELIX_ErrorCodes", DateTime.Now.ToString(), "RetVal = " + RetVal);
                        break;
                    }
                    check = 1;
                    logstocsv(dsrno, "CaptureSlap", "Success", "Acquisition Started", DateTime.Now.ToString(), "");
                }

                int OldScanedObject = 0;
                while (!CaptureGlobals.AcquisitionEnded)
                {
                    if (check == 0)
                    {
                        break;
                    }
                    Application.DoEvents();
                    if (OldScanedObject != CaptureGlobals.FrameNumber)
                    {
                        OldScanedObject = CaptureGlobals.FrameNumber;
                    }

                }
                NW_GBFINIMG_OutputData objOutputData = null;
               
                int nfiq_Quality = 0;
                int segmentCount = 0;
                int avgquality = 0;
           
                NW_GBFINIMG_InputData objInputImg = null;
                NW_GBFINIMG_ProcessImage objProcessImg;
                // CurrentFrame is read for the console trace, so a null or empty frame throws here
                // and goes to the catch, which still sends CaptureComplete.
                System.Console.WriteLine("**11*****************************" +CurrentFrame[0].ToString()+ "length"+CurrentFrame.Length.ToString()+ "**X" + LastFrameSizeX.ToString()+"**Y"+ LastFrameSizeY.ToString()+ "**OC"+ ObjToComp.ToString());
                // The frame is handed over as 1600 by 1500 with ObjToComp, set by
                // ProcessCaptureRequest, as the image type, for fast preliminary segmentation.
                objInputImg = new NW_GBFINIMG_InputData(CurrentFrame, 1600, 1500,ObjToComp, null,
                                    NW_GBFINIMG_SEGMENTATION_OPTIONS.NW_GBFINIMG_FAST_PROCESSING_PRELIMINARY_SEGMENT_DATA,
                                    1600, 1500);


               
                // A constructor never yields null, so this branch always runs.
                if (objInputImg != null)
                {
                    objProcessImg = new NW_GBFINIMG_ProcessImage(objInputImg);
                    objOutputData = objProcessImg.OutputAfterProcess;

                    // segmentCount is still 0 here, so only the wrapper's no-diagnostic flag
                    // decides. avgquality is the integer mean of the segment qualities: 60, 70 and
                    // 85 give 215 / 3 = 71.
                    if (objOutputData.Diag.NW_GBFINIMG_NET_WRAPPER_NO_DIAG == true && segmentCount == 0)
                    {
                        if (objOutputData.Segment_List != null && objOutputData.Segment_List.Count > 0)
                        {
                            segmentCount = objOutputData.Segment_List.Count;
                            for (int i = 0; i < objOutputData.Segment_List.Count; i++)
                                avgquality += (int)(objOutputData.Segment_List[i].SegQuality);  
                            avgquality = avgquality / objOutputData.Segment_List.Count;
                            
                        }

                    }
                    else
                    {
                       
                        
                    }
                }
                // Each group clips with its own slap constant rather than SlapName, so a flat left
                // index is clipped with the left four-finger constant. When exactly one segment
                // comes back with FingerID 0, SlapName stands in as the finger number, so a flat
                // right index passes JALBELIX_SO_FLAT_RIGHT_INDEX. Other SlapName values match no
                // case and nothing is clipped.
                switch (SlapName)
                {
                    case JALBELIX_SO_SLAP_4_LEFT:
                    case JALBELIX_SO_FLAT_LEFT_INDEX:
                    case JALBELIX_SO_FLAT_LEFT_MIDDLE:
                    case JALBELIX_SO_FLAT_LEFT_RING:
                    case JALBELIX_SO_FLAT_LEFT_LITTLE:
                        // Only a no-diagnostic result is clipped. Each segment's ClipFrame call
                        // replaces LastFrame, so with four segments the record of the last one in
                        // Segment_List is what remains.
                        if (objOutputData.Diag.NW_GBFINIMG_NET_WRAPPER_NO_DIAG == true)
                        {
                            for (int i = 0; i < objOutputData.Segment_List.Count; i++)
                            {
                                int finger = Convert.ToInt32(objOutputData.Segment_List[i].FingerID);
                                if (finger == 0 && objOutputData.Segment_List.Count == 1)
                                    finger = (int)SlapName;
                                calSegmentation((int)objOutputData.Segment_List[i].SegBoundingBoxR, (int)objOutputData.Segment_List[i].SegBoundingBoxL, (int)objOutputData.Segment_List[i].SegBoundingBoxT, (int)objOutputData.Segment_List[i].SegBoundingBoxB, (uint)finger, (int)JALBELIX_SO_SLAP_4_LEFT);
                            }
                        }
                        break;

                    case JALBELIX_SO_SLAP_4_RIGHT:
                    case JALBELIX_SO_FLAT_RIGHT_INDEX:
                    case JALBELIX_SO_FLAT_RIGHT_MIDDLE:
                    case JALBELIX_SO_FLAT_RIGHT_RING:
                    case JALBELIX_SO_FLAT_RIGHT_LITTLE:
                        if (objOutputData.Diag.NW_GBFINIMG_NET_WRAPPER_NO_DIAG == true)
                        {
                            for (int i = 0; i < objOutputData.Segment_List.Count; i++)
                            {
                                int finger = Convert.ToInt32(objOutputData.Segment_List[i].FingerID);
                                if (finger == 0 && objOutputData.Segment_List.Count == 1)
                                    finger = (int)SlapName;
                                calSegmentation((int)objOutputData.Segment_List[i].SegBoundingBoxR, (int)objOutputData.Segment_List[i].SegBoundingBoxL, (int)objOutputData.Segment_List[i].SegBoundingBoxT, (int)objOutputData.Segment_List[i].SegBoundingBoxB, (uint)finger, (int)JALBELIX_SO_SLAP_4_RIGHT);
                            }
                        }
                        break;

                    // The thumb pair and both single thumbs share the two-thumb constant.
                    case JALBELIX_SO_SLAP_2_THUMBS:
                    case JALBELIX_SO_FLAT_RIGHT_THUMB:
                    case JALBELIX_SO_FLAT_LEFT_THUMB:
                        if (objOutputData.Diag.NW_GBFINIMG_NET_WRAPPER_NO_DIAG == true)
                        {
                            for (int i = 0; i < objOutputData.Segment_List.Count; i++)
                            {
                                int finger = Convert.ToInt32(objOutputData.Segment_List[i].FingerID);
                                if (finger == 0 && objOutputData.Segment_List.Count == 1)
                                    finger = (int)SlapName;
                                calSegmentation((int)objOutputData.Segment_List[i].SegBoundingBoxR, (int)objOutputData.Segment_List[i].SegBoundingBoxL, (int)objOutputData.Segment_List[i].SegBoundingBoxT, (int)objOutputData.Segment_List[i].SegBoundingBoxB, (uint)finger, (int)JALBELIX_SO_SLAP_2_THUMBS);
                            }
                        }
                        break;

                };
                // The same stop handling as in CaptureSlap.
                if (StopRequest)
                {
                    StopRequest = false;
                }
                else
                {
                    JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_Sound((byte)JALBELIX_SoundControl.JALBELIX_SOUND_INDICATE_CAPTURE_OK, (byte)JALBELIX_SoundPlaybackMethod.JALBELIX_SOUND_SYNCHRONOUS_PLAYBACK, 1);
                    logstocsv(dsrno, "CaptureSlap", "Success", "CaptureComplete.Acquisition Ended", DateTime.Now.ToString(), "");
                    objXmlOpr.CreateDeviceEventRequest(CaptureRequestId, "CaptureComplete");
                    ComWithServer(true, AppDomain.CurrentDomain.BaseDirectory + "CaptureCompleteRequest.xml");
                }
                IsAcquisitionInProcess = false;
                return (int)JALBELIX_ErrorCodes.JALBELIX_RC_OK;
            }
            catch (Exception ex)
            {
                // As in CaptureSlap, a failure still reports CaptureComplete before clearing the
                // request files.
                objXmlOpr.CreateDeviceEventRequest(CaptureRequestId, "CaptureComplete");
                ComWithServer(true, AppDomain.CurrentDomain.BaseDirectory + "CaptureCompleteRequest.xml");
                logstocsv(dsrno, "CaptureSlap", "Fail", "Error in CaptureSlap", DateTime.Now.ToString(), ex.Message);
                Logs.AddErrorLog("Error in CaptureSlap() Function Occured : " + ex.Message);
                DeleteAllxml();
                return (int)JALBELIX_ErrorCodes.JALBELIX_RC_INTERNAL_ERROR2;
            }
        }

        static int CaptureSlap3Objects(UInt32 Slap3Name)
        {
            try
            {
                CaptureRequestId = SvrRequestId;
                int check = 0;
                isstreamingon = 0;
                xcount = 0;
                CaptureUtils.ResetCaptureGlobals();
                // Marks the capture as a three-finger slap and stores its name for the shared
                // capture code, then takes manual control of the finger LEDs: all off, the
                // hardware action button blinking fast, and the LEDs of the three fingers steady
                // on.
                CaptureGlobals.CurrentObjectIsASlap3 = true;
                CaptureGlobals.Current3Slap = Slap3Name;
                JALBELIX_LibraryFunctions.JALBELIX_ScanSettingsRoutines.JALBELIX_EnableManualLEDControl(true);
                JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_SetFingerIndicatorVUIState(UInt32.MaxValue,
                    (int)JALBELIX_DeviceFingerIndicatorVUIState.JALBELIX_DEVICE_FINGER_INDICATOR_VUI_STATE_OFF,
                    false);

                JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_SetFingerIndicatorVUIState(
                    (uint)JALBELIX_HWButtonMasks.JALBELIX_HWBUTTON_HW_ACTION,
                    (int)JALBELIX_DeviceFingerIndicatorVUIState.JALBELIX_DEVICE_FINGER_INDICATOR_VUI_STATE_BLINKING_FAST,
                    false);

                UInt32 LedMask = CaptureUtils.GetLedMaskFromSlapName(Slap3Name);
                CurrentLedMask = LedMask;
                // A slap name with no LED mask returns INVALID_BIOMETRIC_OPTION before any
                // acquisition starts.
                if (LedMask == 0)
                {
                    return (int)JALBELIX_ErrorCodes.JALBELIX_RC_INVALID_BIOMETRIC_OPTION; /*No LEDs for this option*/
                }
                JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_SetFingerIndicatorVUIState(LedMask,
                    (int)JALBELIX_DeviceFingerIndicatorVUIState.JALBELIX_DEVICE_FINGER_INDICATOR_VUI_STATE_STABLE_ON,
                    false);
                // This local hides the static ObjectToScan. It becomes the left- or right-hand
                // palm-in-range object when ObjToComp, set by ProcessCaptureRequest just before
                // this call, equals 1 or 2; for any other value 0 is passed to StartAcquisition.
                UInt32 ObjectToScan = 0;

                if (ObjToComp == 1)
                {
                    ObjectToScan = (uint)JALBELIX_PlaceOptions.JALBELIX_POBJECT_LEFT_HAND_PALM_IN_RANGE;
                }
                else if (ObjToComp == 2)
                {
                    ObjectToScan = (uint)JALBELIX_PlaceOptions.JALBELIX_POBJECT_RIGHT_HAND_PALM_IN_RANGE;
                }

                RepeatAcquisition = true;
                int RetVal = 1;
                logstocsv(dsrno, "CaptureSlap", "Success", "Starting capture process", DateTime.Now.ToString(), "Capture object = " + Slap3Name);
                CaptureUtils.ResetCaptureGlobals();

                RetVal = 1;
                JALBELIX_LibraryFunctions.JALBELIX_ScanSettingsRoutines.JALBELIX_EnableDrySkinImgEnhance(true);
                // The same single-attempt start loop as in CaptureSlap.
                while (!(RetVal == (int)JALBELIX_ErrorCodes.JALBELIX_RC_OK || RetVal == (int)JALBELIX_ErrorCodes.JALBELIX_RC_DEVICE_IN_USE) && !StopRequest)
                {
                    RetVal = JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StartAcquisition(ObjectToScan,
                        (uint)JALBELIX_DisplayImageOptions.JALBELIX_DIOPTION_CHANGE_ON_NEW_OBJECT | (uint)JALBELIX_DisplayImageOptions.JALBELIX_DIOPTION_ENABLE_DISPLAY_IMAGE | (uint)JALBELIX_DisplayImageOptions.JALBELIX_DIOPTION_SEND_LAST_FRAME_ONCE_AFTER_ACQ_END,
                        CaptureUtils.AcquisitionCallback, IntPtr.Zero, 0, JALBELIX_Constants.JALBELIX_USE_STARTUP_SETTINGS, JALBELIX_Constants.JALBELIX_USE_STARTUP_SETTINGS);
                    if (RetVal != (int)JALBELIX_ErrorCodes.JALBELIX_RC_OK)
                    {
                        logstocsv(dsrno, "CaptureSlap", "Fail", "Check RetVal value and compare with JALBELIX_ErrorCodes", DateTime.Now.ToString(), "RetVal = " + RetVal);
                        break;
                    }
                    check = 1;
                    logstocsv(dsrno, "CaptureSlap", "Success", "Acquisition Started", DateTime.Now.ToString(), "");
                }

                int OldScanedObject = 0;
                while (!CaptureGlobals.AcquisitionEnded)
                {
                    if (check == 0)
                    {
                        break;
                    }
                    Application.DoEvents();
                    if (OldScanedObject != CaptureGlobals.FrameNumber)
                    {
                        OldScanedObject = CaptureGlobals.FrameNumber;
                    }
                }
                if (StopRequest)
                {
                    StopRequest = false;
                }
                else
                {
                    JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_Sound((byte)JALBELIX_SoundControl.JALBELIX_SOUND_INDICATE_CAPTURE_OK, (byte)JALBELIX_SoundPlaybackMethod.JALBELIX_SOUND_SYNCHRONOUS_PLAYBACK, 1);
                    logstocsv(dsrno, "CaptureSlap", "Success", "CaptureComplete.Acquisition Ended", DateTime.Now.ToString(), "");
                    objXmlOpr.CreateDeviceEventRequest(CaptureRequestId, "CaptureComplete");
                    ComWithServer(true, AppDomain.CurrentDomain.BaseDirectory + "CaptureCompleteRequest.xml");
                }
                // After a normal end the LEDs go back to their idle state: all off, the action
                // button blinking fast, manual LED control off.
                JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_SetFingerIndicatorVUIState(UInt32.MaxValue,
                    (int)JALBELIX_DeviceFingerIndicatorVUIState.JALBELIX_DEVICE_FINGER_INDICATOR_VUI_STATE_OFF,
                    false);

                JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_SetFingerIndicatorVUIState(
                    (uint)JALBELIX_HWButtonMasks.JALBELIX_HWBUTTON_HW_ACTION,
                    (int)JALBELIX_DeviceFingerIndicatorVUIState.JALBELIX_DEVICE_FINGER_INDICATOR_VUI_STATE_BLINKING_FAST,
                    false);
                JALBELIX_LibraryFunctions.JALBELIX_ScanSettingsRoutines.JALBELIX_EnableManualLEDControl(false);
                IsAcquisitionInProcess = false;
                return (int)JALBELIX_ErrorCodes.JALBELIX_RC_OK;
            }
            catch (Exception ex)
            {
                // Unlike CaptureSlap, this failure path sends no CaptureComplete.
                Logs.AddErrorLog("Error in CaptureSlap3Objects() Function Occured : " + ex.Message);
                logstocsv(dsrno, "CaptureSlap3Objects", "Fail", "Error in CaptureSlap3Objects", DateTime.Now.ToString(), ex.Message);
                DeleteAllxml();
                return (int)JALBELIX_ErrorCodes.JALBELIX_RC_INTERNAL_ERROR2;
            }
        }

        static int CaptureSlap2Objects(UInt32 Slap2Name)
        {
            try
            {
                CaptureRequestId = SvrRequestId;
                int check = 0;
                isstreamingon = 0;
                xcount = 0;
                CaptureUtils.ResetCaptureGlobals();
                // Two-finger counterpart of CaptureSlap3Objects: the same LED setup, palm-in-range
                // choice from ObjToComp, single-attempt start, wait and LED reset, with the Slap2
                // fields set instead.
                CaptureGlobals.CurrentObjectIsASlap2 = true;
                CaptureGlobals.Current2Slap = Slap2Name;
                JALBELIX_LibraryFunctions.JALBELIX_ScanSettingsRoutines.JALBELIX_EnableManualLEDControl(true);
                JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_SetFingerIndicatorVUIState(UInt32.MaxValue,
                    (int)JALBELIX_DeviceFingerIndicatorVUIState.JALBELIX_DEVICE_FINGER_INDICATOR_VUI_STATE_OFF,
                    false);

                JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_SetFingerIndicatorVUIState(
                    (uint)JALBELIX_HWButtonMasks.JALBELIX_HWBUTTON_HW_ACTION,
                    (int)JALBELIX_DeviceFingerIndicatorVUIState.JALBELIX_DEVICE_FINGER_INDICATOR_VUI_STATE_BLINKING_FAST,
                    false);
                UInt32 LedMask = CaptureUtils.GetLedMaskFromSlapName(Slap2Name);
                CurrentLedMask = LedMask;
                if (LedMask == 0)
                {
                    return (int)JALBELIX_ErrorCodes.JALBELIX_RC_INVALID_BIOMETRIC_OPTION; /*No LEDs for this option*/
                }
                JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_SetFingerIndicatorVUIState(LedMask,
                    (int)JALBELIX_DeviceFingerIndicatorVUIState.JALBELIX_DEVICE_FINGER_INDICATOR_VUI_STATE_STABLE_ON,
                    false);

                RepeatAcquisition = true;
                UInt32 ObjectToScan = 0;

                if (ObjToComp == 1)
                {
                    ObjectToScan = (uint)JALBELIX_PlaceOptions.JALBELIX_POBJECT_LEFT_HAND_PALM_IN_RANGE;
                }
                else if (ObjToComp == 2)
                {
                    ObjectToScan = (uint)JALBELIX_PlaceOptions.JALBELIX_POBJECT_RIGHT_HAND_PALM_IN_RANGE;
                }

                int RetVal = 1;
                logstocsv(dsrno, "CaptureSlap", "Success", "Starting capture process", DateTime.Now.ToString(), "Capture object = " + Slap2Name);
                CaptureUtils.ResetCaptureGlobals();

                RetVal = 1;
                JALBELIX_LibraryFunctions.JALBELIX_ScanSettingsRoutines.JALBELIX_EnableDrySkinImgEnhance(true);
                while (!(RetVal == (int)JALBELIX_ErrorCodes.JALBELIX_RC_OK || RetVal == (int)JALBELIX_ErrorCodes.JALBELIX_RC_DEVICE_IN_USE) && !StopRequest)
                {
                    RetVal = JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StartAcquisition(ObjectToScan,
                        (uint)JALBELIX_DisplayImageOptions.JALBELIX_DIOPTION_CHANGE_ON_NEW_OBJECT | (uint)JALBELIX_DisplayImageOptions.JALBELIX_DIOPTION_ENABLE_DISPLAY_IMAGE | (uint)JALBELIX_DisplayImageOptions.JALBELIX_DIOPTION_SEND_LAST_FRAME_ONCE_AFTER_ACQ_END,
                        CaptureUtils.AcquisitionCallback, IntPtr.Zero, 0, JALBELIX_Constants.JALBELIX_USE_STARTUP_SETTINGS, JALBELIX_Constants.JALBELIX_USE_STARTUP_SETTINGS);
                    if (RetVal != (int)JALBELIX_ErrorCodes.JALBELIX_RC_OK)
                    {
                        logstocsv(dsrno, "CaptureSlap", "Fail", "Check RetVal value and campare with JALBELIX_ErrorCodes", DateTime.Now.ToString(), "RetVal = " + RetVal);
                        break;
                    }
                    check = 1;
                    logstocsv(dsrno, "CaptureSlap", "Success", "Acquisition Started", DateTime.Now.ToString(), "");
                }

                int OldScanedObject = 0;
                while (!CaptureGlobals.AcquisitionEnded)
                {
                    if (check == 0)
                    {
                        break;
                    }
                    Application.DoEvents();
                    if (OldScanedObject != CaptureGlobals.FrameNumber)
                    {
                        OldScanedObject = CaptureGlobals.FrameNumber;
                    }
                }
                if (StopRequest)
                {
                    StopRequest = false;
                }
                else
                {
                    JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_Sound((byte)JALBELIX_SoundControl.JALBELIX_SOUND_INDICATE_CAPTURE_OK, (byte)JALBELIX_SoundPlaybackMethod.JALBELIX_SOUND_SYNCHRONOUS_PLAYBACK, 1);
                    logstocsv(dsrno, "CaptureSlap", "Success", "CaptureComplete.Acquisition Ended", DateTime.Now.ToString(), "");
                    objXmlOpr.CreateDeviceEventRequest(CaptureRequestId, "CaptureComplete");
                    ComWithServer(true, AppDomain.CurrentDomain.BaseDirectory + "CaptureCompleteRequest.xml");
                }
                JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_SetFingerIndicatorVUIState(UInt32.MaxValue,
                    (int)JALBELIX_DeviceFingerIndicatorVUIState.JALBELIX_DEVICE_FINGER_INDICATOR_VUI_STATE_OFF,
                    false);

                JALBELIX_LibraryFunctions.JALBELIX_ExternalDevicesControlRoutines.JALBELIX_SetFingerIndicatorVUIState(
                    (uint)JALBELIX_HWButtonMasks.JALBELIX_HWBUTTON_HW_ACTION,
                    (int)JALBELIX_DeviceFingerIndicatorVUIState.JALBELIX_DEVICE_FINGER_INDICATOR_VUI_STATE_BLINKING_FAST,
                    false);
                JALBELIX_LibraryFunctions.JALBELIX_ScanSettingsRoutines.JALBELIX_EnableManualLEDControl(false);
                IsAcquisitionInProcess = false;
                return (int)JALBELIX_ErrorCodes.JALBELIX_RC_OK;
            }
            catch (Exception ex)
            {
                // Failure path: request files are removed and no CaptureComplete is sent, as in
                // CaptureSlap3Objects.
                DeleteAllxml();
                logstocsv(dsrno, "CaptureSlap2Objects", "Fail", "Error in CaptureSlap2Objects", DateTime.Now.ToString(), ex.Message);
                Logs.AddErrorLog("Error in CaptureSlap2Objects() Function Occured : " + ex.Message);
                return (int)JALBELIX_ErrorCodes.JALBELIX_RC_INTERNAL_ERROR2;
            }
        }

        public static Boolean FindAttachedDevices()
        {
            try
            {
                // The array is sized for the library's maximum device count, and each entry is
                // created before the call fills it.
                JALBELIX_Defines.JALBELIX_DeviceCharacteristicsDefines.JALBELIX_DeviceInfoStruct[] DevStruct = new JALBELIX_Defines.JALBELIX_DeviceCharacteristicsDefines.JALBELIX_DeviceInfoStruct[JALBELIX_Defines.JALBELIX_DeviceCharacteristicsDefines.JALBELIX_DeviceInfoConstants.JALBELIX_MAX_PLUGGED_DEVICE_NUM];
                for (int initStruct = 0; initStruct < JALBELIX_Defines.JALBELIX_DeviceCharacteristicsDefines.JALBELIX_DeviceInfoConstants.JALBELIX_MAX_PLUGGED_DEVICE_NUM; initStruct++)
                    DevStruct[initStruct] = new JALBELIX_Defines.JALBELIX_DeviceCharacteristicsDefines.JALBELIX_DeviceInfoStruct();
                Int32 numberofDevices = 0;
                uint LockState = 0;
                // LockState comes back with the list and is what GBMSAPI_ManageErrors logs as the
                // extended code when the call fails.
                Int32 Retval = JALBELIX_LibraryFunctions.JALBELIX_DeviceSettingRoutines.JALBELIX_GetAttachedDeviceList(DevStruct, out numberofDevices, out LockState);

                // An error and an empty list both leave CurrentAttachedDev at 0 and return false;
                // only the error goes through GBMSAPI_ManageErrors.
                if (Retval != (int)JALBELIX_ErrorCodes.JALBELIX_RC_OK || numberofDevices <= 0)
                {
                    if (Retval != (int)JALBELIX_ErrorCodes.JALBELIX_RC_OK)
                        GBMSAPI_Util.GBMSAPI_ManageErrors(Retval, LockState, "FindAttachedDevices");
                    else
                    {
                        Logs.AddErrorLog("No Device is Attached to System");
                        logstocsv(dsrno, "FindAttachedDevices", "Success", "No Device is Attached to System", DateTime.Now.ToString(), "");
                    }
                    CurrentAttachedDev = 0;
                    return false;
                }
                // The device count is what this method keeps; the loop below builds a name per
                // device from GBMSAPI_GetDevNameFromDevID and its serial.
                CurrentAttachedDev = numberofDevices;
                for (int i = 0; i < numberofDevices; i++)
                {
                    String DevName = GBMSAPI_Util.GBMSAPI_GetDevNameFromDevID(DevStruct[i].DeviceID);
                    DevName += " " + DevStruct[i].DeviceSerialNumber;
                }
                return true;
            }
            catch (Exception ex)
            {
                logstocsv(dsrno, "FindAttachedDevices", "Fail", "", DateTime.Now.ToString(), ex.Message);
                Logs.AddErrorLog("Error in FindAttachedDevices() Function Occured : " + ex.Message);
                return false;
            }
        }
        public static string CreateRequestID()
        {
            try
            {
                // The last eight GUID bytes come from the cryptographic generator and the first
                // three fields from System.Random, whose upper bounds are exclusive: 1111 to 9998,
                // 11 to 98 and 10 to 98. For example 1234, 45 and 67 print as 000004d2-002d-0043
                // ahead of the random bytes.
                byte[] bytes = new byte[8];
                System.Security.Cryptography.RandomNumberGenerator RNG = System.Security.Cryptography.RandomNumberGenerator.Create();
                RNG.GetBytes(bytes);
                Random rnd = new Random();
                Guid guid = new Guid(rnd.Next(1111, 9999), (short)rnd.Next(11, 99), (short)rnd.Next(10, 99), bytes);
                // The field is set and a Removal message prepared with the new ID before
                // returning, so a later Removal names it.
                RequestID = guid.ToString();
                objXmlOpr.CreateRemovalRequest(RequestID);
                return RequestID;
            }
            catch (Exception ex)
            {
                // If anything throws, a fixed identifier is returned, and StartService stores it
                // as RequestID.
                Logs.AddErrorLog("Errror Occured while cretating Requiest ID to communicate with AADHAAR DM : " + ex.Message);
                return "00000952-0022-0025-0e58-d07fcf49f00a";
            }
        }
        public static void ComWithServer(Boolean Server, string ComXmlPath)
        {
            try
            {
                // The whole file is read and sent in one piece: Server true sends to the main
                // server's current client, false to the DM. A missing file throws here and is
                // logged, and nothing is sent.
                using (FileReader = new StreamReader(ComXmlPath))
                {
                    string msg = FileReader.ReadToEnd();
                    SendMsg(Server, msg);
                }
            }
            catch (Exception ex)
            {
                logstocsv(dsrno, "ComWithServer", "Fail", "Error in ComWithServer", DateTime.Now.ToString(), ex.Message);
                Logs.AddErrorLog("Error in reading xml file in ComWithServer() : " + ex.Message);
            }
        }
        static void SendMsg(Boolean Server, string msg)
        {
            // The message is encoded before the try, so a missing encoder throws straight to the
            // caller, ComWithServer, whose catch logs it.
            byte[] buffer = encoder.GetBytes(msg);
            try
            {
                if (Server == true)
                {
                    // Server sends go to whichever client ServerclientStream names at this moment;
                    // a newer accept, or a message on another client, redirects them.
                    ServerclientStream.Write(buffer, 0, buffer.Length);
                    ServerclientStream.Flush();
                    logstocsv(dsrno, "SendMsg", "Success", "message sent", DateTime.Now.ToString(), msg);
                }
                else
                {
                    // A null client throws here and goes to the catch below, which opens a link to
                    // the start port.
                    if (client.Connected != false)
                    {
                        clientStream.Write(buffer, 0, buffer.Length);
                        clientStream.Flush();
                    }
                    else
                    {
                        // With no live link each port from DMServerStartPort to DMServerEndPort is
                        // tried in turn; StartClient catches its own errors, so a failed connect
                        // shows up as the Write throwing and the next port is tried. Every attempt
                        // includes StartClient's 1.2-second pause, so ports 9000 to 9004 can take
                        // six seconds.
                        String Ip = IniRW.ReadSettingFromINI("DMServerInfo", "DMServerIp");
                        String StartPort = IniRW.ReadSettingFromINI("DMServerInfo", "DMServerStartPort");
                        String EndPort = IniRW.ReadSettingFromINI("DMServerInfo", "DMServerEndPort");
                        int PortNo = Convert.ToInt32(StartPort);
                        while (PortNo <= Convert.ToInt32(EndPort))
                        {
                            try
                            {
                                StartClient(Ip, PortNo);
                                clientStream.Write(buffer, 0, buffer.Length);
                                clientStream.Flush();
                                break;
                            }
                            catch (Exception e) { }

                            ++PortNo;
                        }
                    }
                    
                }
                // The message is logged after any of these paths, including when no port accepted
                // it.
                Logs.AddLog(msg);
            }
            catch (Exception e)
            {
                logstocsv(dsrno, "SendMsg", "Fail", "Unable To write data", DateTime.Now.ToString(), e.Message);
                Logs.AddErrorLog("Error in SendMsg() function : " + e.Message);
                // Only a message for the DM is sent again, on a new link to the DM of the settings.
                if (Server == false)
                {
                    StartClient(IniRW.ReadSettingFromINI("DMServerInfo", "DMServerIp"), Convert.ToInt32(IniRW.ReadSettingFromINI("DMServerInfo", "DMServerStartPort")));
                    // The write happens only after StartClient reported success; an exception from
                    // this retry leaves SendMsg and is caught by ComWithServer.
                    if (IsConnectedToDM)
                    {
                        clientStream.Write(buffer, 0, buffer.Length);
                        clientStream.Flush();
                    }
                }
                // Any send failure also clears the pending request files, so those request types
                // are accepted again.
                DeleteAllxml();
            }
        }
        static void ReceiveMsg()
        {
            try
            {
                // Runs on its own thread per DM connection. Each Read of up to 4096 bytes is
                // decoded and handled as one message; a read error, or a zero-byte read meaning
                // the DM closed the link, ends the thread.
                byte[] buffer = new byte[4096];
                while (true)
                {
                    int bytesread = 0;
                    try
                    {
                        bytesread = clientStream.Read(buffer, 0, 4096);
                    }
                    catch { break; }
                    if (bytesread == 0) break;  //Server Disconnected
                    msgrcvd = encoder.GetString(buffer, 0, bytesread);
                    Logs.AddLog(msgrcvd);
                    // false marks the message as coming from the DM, so a non-command message
                    // lands in CurrentClientXml.xml.
                    UpdateMsg(false, msgrcvd);
                }
            }
            catch (Exception e)
            {
                logstocsv(dsrno, "ReceiveMsg", "Fail", "Failed to receive client message", DateTime.Now.ToString(), e.Message);
                Logs.AddErrorLog("Error in ReceiveMsg() Function : " + e.Message);
            }

        }
        static void UpdateMsg(Boolean Server, string MessageForRead)
        {
            AddMsg(Server, MessageForRead);
        }


        public static void AddMsg(Boolean Server, string Xmlmessage)
        {
            try
            {
                string ComXmlPath = "";
                // Messages holding this fixed identifier are only logged as ping replies and never
                // parsed.
                if (Xmlmessage.Contains("B2C0D7A4-8B8C-4F70-BEBE-713B049F5F5B"))
                {
                    logstocsv(dsrno, "Ping_Responce", "Success", "Responce for ping received", DateTime.Now.ToString(), "");
                }
                if (!Xmlmessage.Contains("B2C0D7A4-8B8C-4F70-BEBE-713B049F5F5B"))
                {
                    // Keywords are matched as substrings in this order, so a message containing
                    // both StartCapture and StopCapture is stored as a StartCapture.
                    if (Xmlmessage.Contains("StartCapture"))
                    {
                        // While StartCapturenew.xml exists a further StartCapture is dropped:
                        // ComXmlPath stays empty and nothing is queued. ReadXmlFromServer deletes
                        // the file after the capture it starts, and DeleteAllxml on errors; the
                        // Stop and Force files work the same way.
                        if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + "StartCapturenew.xml"))
                        {
                            FileWriter = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "StartCapturenew.xml");
                            FileWriter.WriteLine(Xmlmessage);
                            FileWriter.Flush();
                            ComXmlPath = AppDomain.CurrentDomain.BaseDirectory + "StartCapturenew.xml";
                            logstocsv(dsrno, "Request", "Received", "StartCapture request received", DateTime.Now.ToString(), Xmlmessage);
                        }
                    }
                    else if (Xmlmessage.Contains("StopCapture"))
                    {
                        if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + "StopCapturenew.xml"))
                        {
                            FileWriter = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "StopCapturenew.xml");
                            FileWriter.WriteLine(Xmlmessage);
                            FileWriter.Flush();
                            ComXmlPath = AppDomain.CurrentDomain.BaseDirectory + "StopCapturenew.xml";
                            logstocsv(dsrno, "Request", "Received", "StopCapture request received", DateTime.Now.ToString(), Xmlmessage);
                        }
                    }
                    else if (Xmlmessage.Contains("ForceCapture"))
                    {
                        if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + "ForceCapturenew.xml"))
                        {
                            FileWriter = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "ForceCapturenew.xml");
                            FileWriter.WriteLine(Xmlmessage);
                            FileWriter.Flush();
                            ComXmlPath = AppDomain.CurrentDomain.BaseDirectory + "ForceCapturenew.xml";
                            logstocsv(dsrno, "Request", "Received", "ForceCapture request received", DateTime.Now.ToString(), Xmlmessage);
                        }
                    }
                    else
                    {
                        // Any other message overwrites CurrentServerXml.xml or
                        // CurrentClientXml.xml depending on where it came from, so each side has
                        // one such file.
                        if (Server == true)
                        {
                            FileWriter = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "CurrentServerXml.xml");
                            ComXmlPath = AppDomain.CurrentDomain.BaseDirectory + "CurrentServerXml.xml";
                        }
                        else
                        {
                            FileWriter = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "CurrentClientXml.xml");

                            ComXmlPath = AppDomain.CurrentDomain.BaseDirectory + "CurrentClientXml.xml";
                        }
                        FileWriter.WriteLine(Xmlmessage);
                        FileWriter.Flush();
                    }
                    // The shared writer is closed before parsing is queued, so the pool thread can
                    // open the file for reading.
                    FileWriter.Close();
                    // Parsing runs on a pool thread, so AddMsg returns at once to its caller's
                    // read loop.
                    if (ComXmlPath!="")
                        ThreadPool.QueueUserWorkItem(new WaitCallback(ReadXmlFromServer), ComXmlPath);
                }
            }
            catch (Exception ex)
            {
                logstocsv(dsrno, "Request", "Fail", "Failed to read received request", DateTime.Now.ToString(), ex.Message);
                FileWriter.Close();
                Logs.AddErrorLog("Error in AddMsg() Function : " + ex.Message);
                DeleteAllxml();
            }
        }

        /// <summary>
        /// Deletes only the three request files that gate new StartCapture, StopCapture and
        /// ForceCapture messages; CurrentServerXml.xml and CurrentClientXml.xml stay.
        /// </summary>
        public static void DeleteAllxml()
        {
            try
            {
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "StartCapturenew.xml"))
                {
                    File.Delete(AppDomain.CurrentDomain.BaseDirectory + "StartCapturenew.xml");
                }
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "StopCapturenew.xml"))
                {
                    File.Delete(AppDomain.CurrentDomain.BaseDirectory + "StopCapturenew.xml");
                }
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "ForceCapturenew.xml"))
                {
                    File.Delete(AppDomain.CurrentDomain.BaseDirectory + "ForceCapturenew.xml");
                }
            }
            catch (Exception ex)
            {
                logstocsv(dsrno, "DeletePresentXml", "Fail", "", DateTime.Now.ToString(), ex.Message);
                Logs.AddErrorLog("Error in DeleteAllxml " + ex.Message);
            }
        }
        public static void ReadXmlFromServer(Object path)
        {
            // Each request is parsed on its own pool thread, with its own reader.
            XmlTextReader XmlReader = null;
            try
            {
                // CaptureFlg records that a StartCapture with biometricPosition was seen, so the
                // capture starts only after the whole document, including its MissingBiometric
                // elements, has been read.
                bool CaptureFlg = false;
                string ComXmlPath = (string)path;
                XmlReader = new XmlTextReader(ComXmlPath);
                // With no resolver, no external DTDs or entities are fetched while reading.
                XmlReader.XmlResolver = null;
                while (XmlReader.Read())
                {
                    XmlNodeType nType = XmlReader.NodeType;
                    switch (nType)
                    {
                        case XmlNodeType.Element:
                            // Element names must match exactly, including case.
                            if (string.Compare(XmlReader.Name, "Shutdown") == 0)
                            {
                                // Shutdown is only answered, on the main server; nothing here
                                // stops the service.
                                objXmlOpr.CreateDeviceManagerCommandResponse(RequestID, "Shutdown");
                                ComWithServer(true, AppDomain.CurrentDomain.BaseDirectory + "ShutdownResponse.xml");
                            }
                            if (string.Compare(XmlReader.Name, "ResetDevice") == 0)
                            {
                                // ResetDevice is only answered, to the DM.
                                objXmlOpr.CreateDeviceManagerCommandResponse(RequestID, "ResetDevice");
                                ComWithServer(false, AppDomain.CurrentDomain.BaseDirectory + "ResetDeviceResponse.xml");
                            }
                            if (string.Compare(XmlReader.Name, "DeviceManagerEventResponse") == 0)
                            {


                            }

                            if (string.Compare(XmlReader.Name, "Subscribe") == 0)
                            {
                                // Subscribe is answered to the DM with the current SvrRequestId.
                                objXmlOpr.CreateDeviceResponse(SvrRequestId, "Subcribe");
                                ComWithServer(false, AppDomain.CurrentDomain.BaseDirectory + "SubcribeResponse.xml");
                            }
                            if (string.Compare(XmlReader.Name, "DeviceCommandRequest") == 0)
                            {
                                if (XmlReader.HasAttributes)
                                {
                                    for (int j = 0; j < XmlReader.AttributeCount; j++)
                                    {
                                        XmlReader.MoveToAttribute(j);
                                        if (string.Compare(XmlReader.Name, "requestId") == 0)
                                        {
                                            // Each DeviceCommandRequest appends its requestId, and
                                            // SvrRequestId keeps the last one.
                                            SvrRequestId = XmlReader.Value;
                                            lstreqid.Add(SvrRequestId);
                                        }
                                    }
                                }

                            }
                            if (string.Compare(XmlReader.Name, "StartCapture") == 0)
                            {
                                
                                // The count restarts at each StartCapture element, so only
                                // MissingBiometric elements that follow it in the document are
                                // used.
                                MissingObjectCount = 0;
                                if (XmlReader.HasAttributes)
                                {
                                    for (int j = 0; j < XmlReader.AttributeCount; j++)
                                    {
                                        XmlReader.MoveToAttribute(j);
                                        if (string.Compare(XmlReader.Name, "biometricPosition") == 0)
                                        {
                                            // The capture flags are set as soon as
                                            // biometricPosition is present, before its value is
                                            // checked. The value becomes an ObjectToScan code for
                                            // ProcessCaptureRequest: RightIndex gives 7, which
                                            // becomes FingerPosition 2 and a flat right index
                                            // capture; an unknown value gives 0, which captures a
                                            // flat right index with FingerPosition 0.
                                            StopRequest = false;
                                            AcqStarted = true;
                                            IsAcquisitionInProcess = true;
                                            CaptureFlg = true;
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
                                            else if (string.Compare("All", XmlReader.Value) == 0)
                                            {
                                                // All gives code 6, which ProcessCaptureRequest
                                                // turns into CaptureSlapForSingleFinger on the flat
                                                // right middle finger with the two-thumb image type.
                                                ObjectToScan = 6;
                                                ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                                            }
                                            else
                                            { ObjectToScan = 0; ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_WRITER_PALM; }
                                        }
                                        // Only the exact text true sets AutoCapture; any other
                                        // value leaves it unchanged.
                                        if (string.Compare(XmlReader.Name, "allowManualCapture") == 0)
                                        {
                                            if (XmlReader.HasAttributes)
                                            {
                                                AutoCap = XmlReader.Value;
                                                if (string.Compare(AutoCap, "true") == 0)
                                                { AutoCapture = true; }
                                            }
                                        }



                                    }


                                }
                            }

                            if (string.Compare(XmlReader.Name, "MissingBiometrics") == 0)
                            {
                                
                            }
                            if (string.Compare(XmlReader.Name, "MissingBiometric") == 0)
                            {
                                
                                // The bound check keeps writes inside the four-entry array, but
                                // the count below rises for every MissingBiometric element.
                                // LeftIndex then LeftRing store 6 and 8 with count 2; a value not
                                // in the list leaves its slot unchanged but is still counted.
                                if (XmlReader.HasAttributes && MissingObjectCount < MissingObject.Length)
                                {
                                    for (int j = 0; j < XmlReader.AttributeCount; j++)
                                    {
                                        XmlReader.MoveToAttribute(j);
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
                            if (string.Compare(XmlReader.Name, "ForceCapture") == 0)
                            {
                                // ForceCapture arms SendSample so the next sample request gets
                                // LastFrame, stops the acquisition with StopRequest set so the
                                // capture routine leaves out its own CaptureComplete, then answers
                                // and sends CaptureComplete itself for SvrRequestId.
                                SendVideo = false;
                                SendSample = true;
                                IsStopped = true;
                                StopRequest = true;
                                StopAcquisitionProcess();
                                objXmlOpr.CreateDeviceResponse(SvrRequestId, "ForceCapture");
                                ComWithServer(true, AppDomain.CurrentDomain.BaseDirectory + "ForceCaptureResponse.xml");
                                objXmlOpr.CreateDeviceEventRequest(SvrRequestId, "CaptureComplete");                               
                                ComWithServer(true, AppDomain.CurrentDomain.BaseDirectory + "CaptureCompleteRequest.xml");
                                
                            }
                            if (string.Compare(XmlReader.Name, "StopCapture") == 0)
                            {
                                // StopCapture clears IsStartCapture so the next
                                // ProcessCaptureRequest does not wait, stops the acquisition and
                                // answers; no CaptureComplete follows.
                                IsStartCapture = false;
                                IsStopped = true;
                                StopRequest = true;
                                StopAcquisitionProcess();
                                objXmlOpr.CreateDeviceResponse(SvrRequestId, "StopCapture");
                                ComWithServer(true, AppDomain.CurrentDomain.BaseDirectory + "StopCaptureResponse.xml");
                                
                            }
                            if (string.Compare(XmlReader.Name, "DeviceEventResponse") == 0)
                            {
                                // The server's answer to an event resets the streaming counter,
                                // and a requestId attribute on it also clears IsStartCapture.
                                isstreamingon = 0;
                                if (XmlReader.HasAttributes)
                                {
                                    for (int j = 0; j < XmlReader.AttributeCount; j++)
                                    {
                                        XmlReader.MoveToAttribute(j);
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
                                for (int j = 0; j < XmlReader.AttributeCount; j++)
                                {
                                    XmlReader.MoveToAttribute(j);
                                }
                            }
                            break;

                    }
                }

                // The reader is closed before any file is deleted, so the parsed file is no longer
                // open.
                XmlReader.Close();

                // Stop and Force files are removed after parsing, reopening AddMsg for the next
                // such message; StartCapturenew.xml stays until the capture below finishes, so no
                // second StartCapture is taken during it.
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "StopCapturenew.xml"))
                {
                    File.Delete(AppDomain.CurrentDomain.BaseDirectory + "StopCapturenew.xml");
                }
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "ForceCapturenew.xml"))
                {
                    File.Delete(AppDomain.CurrentDomain.BaseDirectory + "ForceCapturenew.xml");
                }
                
                // A capture runs only when at least one requestId was collected; the loop breaks
                // after its first pass, so two collected IDs still give one capture, and then all
                // IDs are dropped. The Join keeps this pool thread blocked for the whole capture.
                if (CaptureFlg == true)
                {
                    
                    foreach (string reqid in lstreqid)
                    {
                        IsAcquisitionInProcess = true;
                        Thread threadDocProcessing;
                        threadDocProcessing = new Thread(new ThreadStart(ProcessCaptureRequest));
                        threadDocProcessing.Start();
                        threadDocProcessing.Join();
                        if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "StartCapturenew.xml"))
                        {
                            File.Delete(AppDomain.CurrentDomain.BaseDirectory + "StartCapturenew.xml");
                        }
                        
                        CaptureFlg = false;
                        break;
                    }
                    lstreqid.Clear();
                    
                }
            }
            catch (Exception ex)
            {
                // The reader is null here when its constructor threw.
                XmlReader?.Close();
                logstocsv(dsrno, "ReadXmlFromServer", "Fail", "Error in Reading server request", DateTime.Now.ToString(), ex.Message);
                Logs.AddErrorLog("Error in ReadXmlFromServer() Function : " + ex.Message);
                DeleteAllxml();
            }
        }

        public static void ProcessCaptureRequest( )
        {
            try
            {
                // Waits while another capture request is marked active: each pass sleeps 500 ms
                // and the loop gives up after the eighth pass, so at most four seconds; then this
                // request takes the mark regardless.
                int retries = 0;
                while (IsStartCapture)
                {
                    ++retries;
                    Thread.Sleep(500);
                    if (retries > 7)
                        break;
                }
                IsStartCapture = true;
                // The StartCapture response goes to the main server before the capture starts.
                objXmlOpr.CreateDeviceResponse(SvrRequestId, "StartCapture");
                ComWithServer(true, AppDomain.CurrentDomain.BaseDirectory + "StartCaptureResponse.xml");
                UInt32 ObjToScan;
                // Dispatch depends on how many missing fingers were listed; counts above 3 match
                // none of the blocks and capture nothing.
                if (MissingObjectCount == 0)
                {
                    ObjToScan = ObjectToScan;
                    // Codes from ReadXmlFromServer: 1 to 3 are the four-finger slaps and the two
                    // thumbs, the others single flat fingers, each with the FingerPosition used in
                    // its ISO record.
                    switch (ObjToScan)
                    {
                        case 0:
                            FingerPosition = 0;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_INDEX);
                            break;
                        case 1:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap(JALBELIX_SO_SLAP_4_LEFT);
                            break;
                        case 2:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap(JALBELIX_SO_SLAP_4_RIGHT);
                            break;
                        case 3:
                            FingerPosition = 15;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_THUMBS_2;
                            CaptureSlap(JALBELIX_SO_SLAP_2_THUMBS);
                            break;
                        case 4:
                            FingerPosition = 1;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_THUMB);
                            break;
                        case 5:
                            FingerPosition = 6;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_THUMB);
                            break;
                        case 6:
                            FingerPosition = 0;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_THUMBS_2;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_MIDDLE);
                            break;
                        case 7:
                            FingerPosition = 2;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_INDEX);
                            break;
                        case 8:
                            FingerPosition = 7;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_INDEX);
                            break;
                        case 9:
                            FingerPosition = 3;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_MIDDLE);
                            break;
                        case 10:
                            FingerPosition = 4;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_RING);
                            break;
                        case 11:
                            FingerPosition = 5;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_LITTLE);
                            break;
                        case 12:
                            FingerPosition = 8;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_MIDDLE);
                            break;
                        case 13:
                            FingerPosition = 9;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_RING);
                            break;
                        case 14:
                            FingerPosition = 10;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_LITTLE);
                            break;
                    }
                }
                // One missing finger: on that hand the other three fingers are taken as a
                // three-finger slap, so code 1 (RightIndex) gives SLAP3_RIGHT_MRL; a missing
                // thumb, code 5 or 10, captures the other thumb flat.
                if(MissingObjectCount == 1)
                {
                    ObjToScan = MissingObject[0];
                    switch (ObjToScan)
                    {
                        case 1:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap3Objects(CaptureGlobals.SLAP3_RIGHT_MRL);
                            break;
                        case 2:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap3Objects(CaptureGlobals.SLAP3_RIGHT_IRL);
                            break;
                        case 3:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap3Objects(CaptureGlobals.SLAP3_RIGHT_IML);
                            break;
                        case 4:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap3Objects(CaptureGlobals.SLAP3_RIGHT_IMR);
                            break;
                        case 5:
                            FingerPosition = 6;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_THUMB);
                            break;
                        case 6:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap3Objects(CaptureGlobals.SLAP3_LEFT_MRL);
                            break;
                        case 7:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap3Objects(CaptureGlobals.SLAP3_LEFT_IRL);
                            break;
                        case 8:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap3Objects(CaptureGlobals.SLAP3_LEFT_IML);
                            break;
                        case 9:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap3Objects(CaptureGlobals.SLAP3_LEFT_IMR);
                            break;
                        case 10:
                            FingerPosition = 1;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_THUMB);
                            break;
                    }
                }
                // Two missing fingers are combined as first * 10 + second, and both orders map to
                // the same slap: LeftIndex and LeftMiddle give 67 or 76, both capturing
                // SLAP2_LEFT_RL. Pairs with a thumb or across hands have no case and capture
                // nothing.
                if(MissingObjectCount == 2)
                {
                    ObjToScan = MissingObject[0] * 10 + MissingObject[1];
                    switch (ObjToScan)
                    {
                        case 67:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap2Objects(CaptureGlobals.SLAP2_LEFT_RL);
                            break;
                        case 68:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap2Objects(CaptureGlobals.SLAP2_LEFT_ML);
                            break;
                        case 69:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap2Objects(CaptureGlobals.SLAP2_LEFT_MR);
                            break;
                        case 76:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap2Objects(CaptureGlobals.SLAP2_LEFT_RL);
                            break;
                        case 78:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap2Objects(CaptureGlobals.SLAP2_LEFT_IL);
                            break;
                        case 79:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap2Objects(CaptureGlobals.SLAP2_LEFT_IR);
                            break;
                        case 86:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap2Objects(CaptureGlobals.SLAP2_LEFT_ML);
                            break;
                        case 87:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap2Objects(CaptureGlobals.SLAP2_LEFT_IL);
                            break;
                        case 89:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap2Objects(CaptureGlobals.SLAP2_LEFT_IM);
                            break;
                        case 96:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap2Objects(CaptureGlobals.SLAP2_LEFT_MR);
                            break;
                        case 97:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap2Objects(CaptureGlobals.SLAP2_LEFT_IR);
                            break;
                        case 98:
                            FingerPosition = 14;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4;
                            CaptureSlap2Objects(CaptureGlobals.SLAP2_LEFT_IM);
                            break;
                        case 12:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap2Objects(CaptureGlobals.SLAP2_RIGHT_RL);
                            break;
                        case 13:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap2Objects(CaptureGlobals.SLAP2_RIGHT_ML);
                            break;
                        case 14:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap2Objects(CaptureGlobals.SLAP2_RIGHT_MR);
                            break;
                        case 21:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap2Objects(CaptureGlobals.SLAP2_RIGHT_RL);
                            break;
                        case 23:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap2Objects(CaptureGlobals.SLAP2_RIGHT_IL);
                            break;
                        case 24:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap2Objects(CaptureGlobals.SLAP2_RIGHT_IR);
                            break;
                        case 31:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap2Objects(CaptureGlobals.SLAP2_RIGHT_ML);
                            break;
                        case 32:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap2Objects(CaptureGlobals.SLAP2_RIGHT_IL);
                            break;
                        case 34:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap2Objects(CaptureGlobals.SLAP2_RIGHT_IM);
                            break;
                        case 41:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap2Objects(CaptureGlobals.SLAP2_RIGHT_MR);
                            break;
                        case 42:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap2Objects(CaptureGlobals.SLAP2_RIGHT_IR);
                            break;
                        case 43:
                            FingerPosition = 13;
                            ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4;
                            CaptureSlap2Objects(CaptureGlobals.SLAP2_RIGHT_IM);
                            break;


                    }
                }
                // Three missing fingers are combined as a * 100 + b * 10 + c and the remaining
                // finger of that hand is captured flat: LeftIndex, LeftMiddle and LeftRing give
                // 678 and the flat left little finger with FingerPosition 10. Codes listed without
                // a call, such as 688, capture nothing.
                if (MissingObjectCount == 3)
                {
                    ObjToComp = NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT;
                    ObjToScan = MissingObject[0] * 100 + MissingObject[1] * 10 + MissingObject[2];
                    switch (ObjToScan)
                    {
                        case 0:
                            break;

                        case 678:
                            FingerPosition = 10;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_LITTLE);
                            break;

                        case 687:
                            FingerPosition = 10;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_LITTLE);
                            break;

                        case 688:
                            break;

                        case 689:
                            FingerPosition = 8;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_MIDDLE);
                            break;

                        case 698:
                            FingerPosition = 8;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_MIDDLE);
                            break;

                        case 679:
                            FingerPosition = 9;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_RING);
                            break;

                        case 697:
                            FingerPosition = 9;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_RING);
                            break;

                        case 768:
                            FingerPosition = 10;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_LITTLE);
                            break;

                        case 769:
                            FingerPosition = 9;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_RING);
                            break;

                        case 786:
                            FingerPosition = 10;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_LITTLE);
                            break;

                        case 789:
                            FingerPosition = 7;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_INDEX);
                            break;

                        case 798:
                            FingerPosition = 7;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_INDEX);
                            break;

                        case 796:
                            FingerPosition = 9;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_RING);
                            break;

                        case 797:
                            break;

                        case 867:
                            FingerPosition = 10;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_LITTLE);
                            break;

                        case 868:
                            break;

                        case 869:
                            FingerPosition = 8;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_MIDDLE);
                            break;

                        case 876:
                            FingerPosition = 10;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_LITTLE);
                            break;

                        case 879:
                            FingerPosition = 7;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_INDEX);
                            break;

                        case 897:
                            FingerPosition = 7;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_INDEX);
                            break;

                        case 896:
                            FingerPosition = 8;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_MIDDLE);
                            break;

                        case 967:
                            FingerPosition = 9;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_RING);
                            break;

                        case 968:
                            FingerPosition = 8;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_MIDDLE);
                            break;

                        case 976:
                            FingerPosition = 9;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_RING);
                            break;

                        case 978:
                            FingerPosition = 7;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_INDEX);
                            break;

                        case 987:
                            FingerPosition = 7;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_INDEX);
                            break;

                        case 986:
                            FingerPosition = 8;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_LEFT_MIDDLE);
                            break;

                        case 977:
                            break;

                        case 213:
                            FingerPosition = 5;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_LITTLE);
                            break;

                        case 214:
                            FingerPosition = 4;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_RING);
                            break;

                        case 241:
                            FingerPosition = 4;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_RING);
                            break;

                        case 242:
                            break;

                        case 142:
                            FingerPosition = 4;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_RING);
                            break;

                        case 123:
                            FingerPosition = 5;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_LITTLE);
                            break;

                        case 132:
                            FingerPosition = 5;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_LITTLE);
                            break;

                        case 133:
                            break;

                        case 124:
                            FingerPosition = 4;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_RING);
                            break;

                        case 134:
                            FingerPosition = 3;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_MIDDLE);
                            break;

                        case 143:
                            FingerPosition = 3;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_MIDDLE);
                            break;

                        case 313:
                            break;

                        case 231:
                            FingerPosition = 5;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_LITTLE);
                            break;

                        case 321:
                            FingerPosition = 5;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_LITTLE);
                            break;

                        case 312:
                            FingerPosition = 5;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_LITTLE);
                            break;

                        case 243:
                            FingerPosition = 2;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_INDEX);
                            break;

                        case 234:
                            FingerPosition = 2;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_INDEX);
                            break;

                        case 314:
                            FingerPosition = 3;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_MIDDLE);
                            break;

                        case 341:
                            FingerPosition = 3;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_MIDDLE);
                            break;

                        case 324:
                            FingerPosition = 2;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_INDEX);
                            break;

                        case 342:
                            FingerPosition = 2;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_INDEX);
                            break;

                        case 421:
                            FingerPosition = 4;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_RING);
                            break;

                        case 422:
                            break;

                        case 431:
                            FingerPosition = 3;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_MIDDLE);
                            break;

                        case 432:
                            FingerPosition = 2;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_INDEX);
                            break;
                        case 412:
                            FingerPosition = 4;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_RING);
                            break;

                        case 413:
                            FingerPosition = 3;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_MIDDLE);
                            break;

                        case 423:
                            FingerPosition = 2;
                            CaptureSlapForSingleFinger(JALBELIX_SO_FLAT_RIGHT_INDEX);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                logstocsv(dsrno, "ProcessCaptureRequest", "Fail", "Error in ProcessCaptureRequest", DateTime.Now.ToString(), ex.Message);
                Logs.AddErrorLog("Error in ProcessCaptureRequest() Function : " + ex.Message);
                DeleteAllxml();
            }
        }

        static void StartClient(string IpAddrs, int Port)
        {
            try
            {
                // Each call pauses 1.2 seconds and closes the previous client, which makes its
                // ReceiveMsg thread's Read fail and end, before connecting.
                System.Threading.Thread.Sleep(1200);
                client?.Close();
                client = new TcpClient();
                serverEndPoint = new IPEndPoint(IPAddress.Parse(IpAddrs), Port);
                logstocsv(dsrno, "StartClient", "Success", "Connected successfully with the client", DateTime.Now.ToString(), "connected on " + serverEndPoint);
                client.Connect(serverEndPoint);
                clientStream = client.GetStream();
                // DeviceUri records the local end point of the new link.
                DeviceUri = client.Client.LocalEndPoint.ToString();
                Logs.AddLog("Connected TO AADHAAR Device Manager on Port : " + Port);
                // ConnectWithDM reads this flag to stop scanning ports.
                IsConnectedToDM = true;
                Application.DoEvents();

                // A new reader thread per successful connection handles everything the DM sends on
                // it.
                ThrdReadData = new Thread(new ThreadStart(ReceiveMsg));
                ThrdReadData.Start();
            }
            catch (Exception ex)
            {
                logstocsv(dsrno, "StartClient", "Fail", "Error occured in Starting Client", DateTime.Now.ToString(), ex.Message);
                Logs.AddErrorLog("Error in StartClient() Function : " + ex.Message);
                IsConnectedToDM = false;
            }
        }
        static void StartServer(int Port)
        {
            try
            {
                // The listener binds to the VDMServerIp and VDMServerPort INI settings;
                // IPAddress.Parse throws on a missing or malformed address and Convert.ToInt32 on
                // a non-numeric port, and the catch only logs, leaving no main server.
                string VdmServerIp = IniRW.ReadSettingFromINI("VDMServerInfo", "VDMServerIp");
                string VdmServerPort = IniRW.ReadSettingFromINI("VDMServerInfo", "VDMServerPort");
                ServertcpListener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Parse(VdmServerIp),
                    Convert.ToInt32(VdmServerPort));
                ServertcpListener.Start();
                logstocsv(dsrno, "StartServer", "Success", "Main server started", DateTime.Now.ToString(), "Server ip = " + VdmServerIp + " and port = " + VdmServerPort);
                ServerlistenThread = new Thread(new ThreadStart(ListenForClients));
                ServerlistenThread.Start();
            }
            catch (Exception ex)
            {
                logstocsv(dsrno, "StartServer", "Fail", "Error Occured while starting main server", DateTime.Now.ToString(), ex.Message);
                Logs.AddErrorLog("Error Occured in StartServer() Function : " + ex.Message); ;
            }
        }
        static void ListenForClients()
        {
            try
            {
                // The accept loop gives each client its own HandleClientComm thread and makes its
                // stream the reply target; when the listener is stopped AcceptTcpClient throws and
                // the loop ends through the catch.
                ServertcpListener.Start();
                while (true)
                {
                    Serverclient = ServertcpListener.AcceptTcpClient();
                    ServerclientStream = Serverclient.GetStream();
                    Thread clientThread = new Thread(new ParameterizedThreadStart(HandleClientComm));
                    clientThread.Start(Serverclient);
                }

            }
            catch (Exception ex)
            {
                logstocsv(dsrno, "ListenForClients", "Fail", "Error in connection between client and server", DateTime.Now.ToString(), ex.Message);
                Logs.AddErrorLog("Error Occured in ListenForClients() Function : " + ex.Message);
            }
        }
        static void HandleClientComm(object client)
        {
            byte[] buffer = new byte[4096];
            int bytesread;
            try
            {
                // Reads up to 4096 bytes at a time until the client fails or closes; the finally
                // closes the client either way.
                while (true)
                {
                    bytesread = 0;

                    try
                    {
                        bytesread = ((TcpClient)client).GetStream().Read(buffer, 0, 4096);
                    }
                    catch (Exception ex)
                    {
                        logstocsv(dsrno, "HandleClientCommunication", "Fail", "", DateTime.Now.ToString(), ex.Message);
                        // A main-server client that fails or disconnects during an acquisition
                        // stops it.
                        if (!CaptureGlobals.AcquisitionEnded)
                        {
                            JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                            RepeatAcquisition = false;
                        }
                        break;
                    }
                    if (bytesread == 0)
                    {
                        logstocsv(dsrno, "HandleClientCommunication", "Fail", "", DateTime.Now.ToString(), "bytes read on network stream equals to zero");
                        if (!CaptureGlobals.AcquisitionEnded)
                        {
                            JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                            RepeatAcquisition = false;
                        }
                        break;
                    }
                    string msgrcvd = encoder.GetString(buffer, 0, bytesread);
                    logstocsv(dsrno, "HandleClientCommunication", "Success", "Message received from server", DateTime.Now.ToString(), msgrcvd);
                    Logs.AddLog(msgrcvd);
                    // The answers go to the client that sent this request.
                    ServerclientStream = ((TcpClient)client).GetStream();
                    // true marks main-server origin, so a non-command message lands in
                    // CurrentServerXml.xml.
                    UpdateMsg(true, msgrcvd);
                }
            }
            catch (Exception ex)
            {
                logstocsv(dsrno, "HandleClientCommunication", "Fail", "", DateTime.Now.ToString(), ex.Message);
                Logs.AddErrorLog("Error Occured in HandleClientComm() Function : " + ex.Message);
            }
            finally
            {
                ((TcpClient)client).Close();
            }
        }
        public static void StartSampleServer(int Port)
        {
            try
            {
                // Binds to SampleServerIp and SampleServerPort from the INI file; a bad address or
                // port is logged and leaves no sample server.
                string SampleServerIp = IniRW.ReadSettingFromINI("SampleServerInfo", "SampleServerIp");
                string SampleServerPort = IniRW.ReadSettingFromINI("SampleServerInfo", "SampleServerPort");
                SampletcpListener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Parse(SampleServerIp),
                    Convert.ToInt32(SampleServerPort));
                SampletcpListener.Start();
                logstocsv(dsrno, "StartSampleServer", "Success", "sample server started", DateTime.Now.ToString(), "sample server started on IP " + SampleServerIp + " and port " + SampleServerPort);
                SamplelistenThread = new Thread(new ThreadStart(SampleListenForClients));
                SamplelistenThread.Start();
            }
            catch (Exception ex)
            {
                logstocsv(dsrno, "StartSampleServer", "Fail", "Error Occured in starting sample server", DateTime.Now.ToString(), ex.Message);
                Logs.AddErrorLog("Error Occured in StartSampleServer() Function : " + ex.Message);
            }
        }
        static void SampleListenForClients()
        {
            try
            {
                SampletcpListener.Start();
                while (true)
                {
                    // Each accept sets the streaming counter and makes the new client's stream the
                    // one all sample handlers use.
                    Sampleclient = SampletcpListener.AcceptTcpClient();
                    isstreamingon = 1;
                    SampleclientStream = Sampleclient.GetStream();
                    Thread SampleclientThread = new Thread(new ParameterizedThreadStart(SampleHandleClientComm));
                    SampleclientThread.Start(Sampleclient);
                }

            }
            catch (Exception ex)
            {
                logstocsv(dsrno, "SampleListenForClients", "Fail", "", DateTime.Now.ToString(), ex.Message);
                Logs.AddErrorLog("Error Occured in SampleListenForClients() Function : " + ex.Message);
            }
        }
        static void SampleHandleClientComm(object client)
        {
            byte[] buffer = new byte[4096];
            int bytesread;
            try
            {
                while (true)
                {
                    bytesread = 0;
                    try
                    {
                        // The handler reads from the shared SampleclientStream; a read error or
                        // zero bytes ends it.
                        bytesread = SampleclientStream.Read(buffer, 0, 4096);
                    }
                    catch (Exception ex)
                    {
                        break;
                    }
                    if (bytesread == 0)
                    {
                        break;
                    }
                    // The incoming bytes are decoded as a request only to copy its RequestId into
                    // the reply.
                    SampleReq.Deserialize(buffer);
                    SampleResp.RequestId = SampleReq.RequestId;
                    SampleResp.Return = Sampleret;
                    SampleBioSample.Format = "ISO_IEC_19794_4_2005";

                        // Reply layout for BerConverter's {is{ii}{so}}: the integer 1, the request
                        // id, a sequence of return value and failure reason, and a sequence of the
                        // format name and LastFrame as an octet string.
                        object[] SampleValuesForSend = new object[]
						{
						    1,
                            SampleResp.RequestId,
							SampleResp.Return.ReturnValue,
							SampleResp.Return.FailureReason,
							SampleBioSample.Format,
						    LastFrame
						};
                        Byte[] Samplebuffer = System.DirectoryServices.Protocols.BerConverter.Encode("{is{ii}{so}}", SampleValuesForSend);
                        // Nothing is written when SendSample is clear, so a request that comes
                        // before a clipped frame gets no reply; one reply clears the flag until
                        // ClipFrame or ForceCapture sets it again.
                        if (SendSample)
                        {
                            SampleclientStream.Write(Samplebuffer, 0, Samplebuffer.Length);
                            SendSample = false;
                            isstreamingon = 0;
                            logstocsv(dsrno, "SampleHandleClientComm", "Success", "final sample of image sent to Aadhaar", DateTime.Now.ToString(), "");
                        }
                    
                    // After each request every byte of LastFrame from index 46 on is set to 255,
                    // so a later send without a new ClipFrame carries the first 46 bytes unchanged
                    // and all the rest as 255.
                    for(int i = 0; i < (LastFrame?.Length ?? 0) ; i++)
                    {
                        if(i >= 46)
                        {
                            LastFrame[i] = 255;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                logstocsv(dsrno, "SampleHandleClientComm", "Fail", "Failed to send final sample of image to Aadhaar", DateTime.Now.ToString(), ex.Message);
                Logs.AddErrorLog("Error Occured in SampleHandleClientComm() Function : " + ex.Message);
            }
        }
        public static Boolean StartVideoServer(int Port)
        {
            try
            {
                // Binds to VideoServerIp and VideoServerPort in the same way; the return value
                // reports whether the listener started.
                string videoServerIp = IniRW.ReadSettingFromINI("VideoServerInfo", "VideoServerIp");
                string videoServerPort = IniRW.ReadSettingFromINI("VideoServerInfo", "VideoServerPort");
                VideotcpListener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Parse(videoServerIp),
                    Convert.ToInt32(videoServerPort));
                VideotcpListener.Start();
                VideolistenThread = new Thread(new ThreadStart(VideoListenForClients));
                VideolistenThread.Start();
                logstocsv(dsrno, "StartVideoServer", "Success", "video server started", DateTime.Now.ToString(), "video server started on ip =" + videoServerIp + " and port = " + videoServerPort);
                return true;
            }
            catch (Exception ex)
            {
                logstocsv(dsrno, "StartVideoServer", "Fail", "Error Occured in Starting video server", DateTime.Now.ToString(), ex.Message);
                Logs.AddErrorLog("Error Occured in StartVideoServer() Function : " + ex.Message);
                return false;
            }
        }
        static void VideoListenForClients()
        {
            try
            {
                VideotcpListener.Start();
                while (true)
                {
                    // Each accept points VideoclientStream at the newest client and gives it a
                    // handler thread.
                    Videoclient = VideotcpListener.AcceptTcpClient();
                    isstreamingon = 1;
                    VideoclientStream = Videoclient.GetStream();
                    Logs.AddLog("Viodeo Server-Client Connected : " + Videoclient.Client.LocalEndPoint.ToString());
                    Thread VideclientThread = new Thread(new ParameterizedThreadStart(VideoHandleClientComm));
                    VideclientThread.Start(Videoclient);
                }

            }
            catch (Exception ex)
            {
                logstocsv(dsrno, "VideoListenForClients", "Fail", "", DateTime.Now.ToString(), ex.Message);
                Logs.AddErrorLog("Error Occured in VideoListenForClients() Function : " + ex.Message);
            }
        }
        static void VideoHandleClientComm(object client)
        {
            byte[] buffer = new byte[4096];
            int bytesread;
            try
            {
                while (true)
                {
                    bytesread = 0;
                    try
                    {
                        // Every read raises the streaming counter by one; a read error stops a
                        // running acquisition and clears the capture flags.
                        bytesread = VideoclientStream.Read(buffer, 0, 4096);
                        isstreamingon += 1;
                    }
                    catch (Exception ex)
                    {
                        logstocsv(dsrno, "VideoHandleClientComm", "Fail", "Acquisition Ended", DateTime.Now.ToString(), ex.Message);
                        if (!CaptureGlobals.AcquisitionEnded)
                        {
                            JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                            RepeatAcquisition = false;
                            IsStartCapture = false;
                        }
                        break;
                    }
                    if (bytesread == 0)
                    {

                        // A zero-byte read while acquisition runs and nothing is waiting stops it
                        // and arms SendSample, so the sample channel still hands out LastFrame.
                        if (!CaptureGlobals.AcquisitionEnded && !VideoclientStream.DataAvailable)
                        {
                            logstocsv(dsrno, "VideoHandleClientComm", "Fail", "Acquisition Ended", DateTime.Now.ToString(), "bytes Read on network stream equal to zero");

                            JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                            RepeatAcquisition = false;
                            SendSample = true;
                        }
                        break;
                    }
                    // The video reply has the same BER layout as the sample reply and is written
                    // only while SendVideo is set, once per setting.
                    VideoReq.Deserialize(buffer);
                    VideoResp.RequestId = VideoReq.RequestId;
                    VideoResp.Return = Videoret;
                    Byte[] buffer1 = null;
                    VideoBioSample.Format = "ISO_IEC_19794_4_2005";

                    object[] VideoValuesForSend = new object[]
						{
						    1,
                            VideoResp.RequestId,
							VideoResp.Return.ReturnValue,
							VideoResp.Return.FailureReason,
							VideoBioSample.Format,
						    LastFrame
						};
                    buffer1 = System.DirectoryServices.Protocols.BerConverter.Encode("{is{ii}{so}}", VideoValuesForSend);
                    if (SendVideo)
                    {
                        VideoclientStream.Write(buffer1, 0, buffer1.Length);
                        logstocsv(dsrno, "VideoHandleClientComm", "Success", "Image Send To AADHAAR", DateTime.Now.ToString(), "");
                        SendVideo = false;
                    }
                }
            }
            catch (Exception ex)
            {
                logstocsv(dsrno, "VideoHandleClientComm", "Fail", "", DateTime.Now.ToString(), ex.Message);
                Logs.AddErrorLog("Error Occured in VideoHandleClientComm() Function : " + ex.Message);
            }
        }

        private static void PingDM(object source, ElapsedEventArgs e)
        {
            Logs.AddErrorLog("pinging");
            try
            {
                // The timer is stopped during the send and restarted afterwards with a 30-second
                // interval, so only the first ping follows the 20-second start interval. The ping
                // goes out only while IsConnectedToDM is true.
                PingT.Stop();
                PingT.Interval = 30000;

                if (IsConnectedToDM == true)
                {
                    // Sends whatever Ping.xml holds to the DM.
                    ComWithServer(false, AppDomain.CurrentDomain.BaseDirectory + "Ping.xml");
                    logstocsv(dsrno, "Ping_to_Aadhaar", "Success", "", DateTime.Now.ToString(), "ping sent");
                }
                PingT.Start();
            }
            catch (Exception ex)
            {
                logstocsv(dsrno, "Ping_to_Aadhaar", "Fail", "", DateTime.Now.ToString(), ex.Message);
                Logs.AddErrorLog("Error Occured in PingDM() Function : " + ex.Message);
            }
        }

        private static void StopAcquisitionProcess()
        {
            try
            {
                // The running capture routine's wait loop ends once
                // CaptureGlobals.AcquisitionEnded is set; a failure here is logged and clears the
                // request files.
                JALBELIX_LibraryFunctions.JALBELIX_ScanningRoutines.JALBELIX_StopAcquisition();
                logstocsv(dsrno, "StopAcquisitionProcess", "Success", "Acquisition Ended", DateTime.Now.ToString(),"");
            }
            catch (Exception ex)
            {
                logstocsv(dsrno, "StopAcquisitionProcess", "Fail", "", DateTime.Now.ToString(), ex.Message);
                Logs.AddErrorLog("Error Occured in StopAcquisitionProcess() : " + ex.Message);
                DeleteAllxml();
            }
        }
        private static void PollAttachedDevice(object source, ElapsedEventArgs e)
        {
            try
            {
                // The handler keeps its timer stopped while it works, including the one-second
                // pause at the end, so when the device list is refreshed ticks start at least
                // three seconds apart.
                PollDevice.Stop();
                if (IsDMRunning == true)
                {
                    Application.DoEvents();
                    // A missing DM link makes every tick call StartService, which reconnects and
                    // then sends Connect.
                    if (IsConnectedToDM == false)
                    {
                        StartService();
                    }
                    // Arrival and Removal use the device count from the previous tick, since
                    // FindAttachedDevices runs at the end: a scanner plugged in is counted on one
                    // tick and announced on the next, and one unplugged is counted as 0 and
                    // removed the tick after.
                    if (CurrentAttachedDev == 0 && IsArrivalSent == true)
                    {
                        objXmlOpr.CreateRemovalRequest(RequestID);
                        ComWithServer(false, AppDomain.CurrentDomain.BaseDirectory + "RemovalRequest.xml");
                        IsArrivalSent = false;
                        logstocsv(dsrno, "RemovalRequest", "Success", "Console closed", DateTime.Now.ToString(), "Removal Request sent");
                    }
                    else if (CurrentAttachedDev >= 1 && IsArrivalSent == false && IsConnectedToDM == true)
                    {
                        string DevSerialNum = "";
                        JALBELIX_Defines.JALBELIX_DeviceCharacteristicsDefines.JALBELIX_DeviceInfoStruct[] DevStruct = new JALBELIX_Defines.JALBELIX_DeviceCharacteristicsDefines.JALBELIX_DeviceInfoStruct[JALBELIX_Defines.JALBELIX_DeviceCharacteristicsDefines.JALBELIX_DeviceInfoConstants.JALBELIX_MAX_PLUGGED_DEVICE_NUM];
                        for (int initStruct = 0; initStruct < JALBELIX_Defines.JALBELIX_DeviceCharacteristicsDefines.JALBELIX_DeviceInfoConstants.JALBELIX_MAX_PLUGGED_DEVICE_NUM; initStruct++)
                            DevStruct[initStruct] = new JALBELIX_Defines.JALBELIX_DeviceCharacteristicsDefines.JALBELIX_DeviceInfoStruct();
                        Int32 numberofDevices = 0;
                        uint LockState = 0;
                        Int32 Retval = JALBELIX_LibraryFunctions.JALBELIX_DeviceSettingRoutines.JALBELIX_GetAttachedDeviceList(DevStruct, out numberofDevices, out LockState);
                        if (numberofDevices > 0)
                        {
                            // Only the first listed device's serial goes into the Arrival message,
                            // and only when its DeviceID is not 0; otherwise the serial is empty.
                            if (DevStruct[0].DeviceID != 0)
                            {
                                DevSerialNum = DevStruct[0].DeviceSerialNumber;
                            }
                        }
                        string IpAddrs = IniRW.ReadSettingFromINI("VDMServerInfo", "VDMServerIp");
                        string Port = IniRW.ReadSettingFromINI("VDMServerInfo", "VDMServerPort");
                        objXmlOpr.CreateArrivalRequest(RequestID, IpAddrs, Port, DevSerialNum);
                        ComWithServer(false, AppDomain.CurrentDomain.BaseDirectory + "Arrival.xml");
                        logstocsv(dsrno, "ArrivalRequest", "Success", "Arrival Request sent", DateTime.Now.ToString(), "");
                        // IsArrivalSent is set before initialising, so a failed InitialiseDevice
                        // only prints a message and is not tried again until a removal or
                        // CheckDMState clears the flag.
                        IsArrivalSent = true;
                        if (InitialiseDevice() == true)
                        {
                            Console.WriteLine("Device Initialised Succesfully..");
                        }
                        else
                        {
                            Console.WriteLine("Device Initialised failed\n PLEASE RESTART SERVICE..");
                        }
                    }
                    
                    // The device list is refreshed only when no capture is running.
                    if (IsAcquisitionInProcess == false)
                    {

                        FindAttachedDevices();
                        Thread.Sleep(1000);
                    }
                }
                else
                {
                    // With the DM process gone the link counts as down, so the first tick after it
                    // returns calls StartService.
                    IsConnectedToDM = false;
                }
                 PollDevice.Start();
            }
            catch (Exception ex)
            {
                logstocsv(dsrno, "PollAttachedDevice", "Fail", "", DateTime.Now.ToString(), ex.Message);
                Logs.AddErrorLog("Error Occured in PollAttachedDevice() : " + ex.Message);
            }
        }
        private static void CheckDMState(object source, ElapsedEventArgs e)
        {
            try
            {
                
                PollDM.Stop();
                bool isDMRunning = false;
                // Scans every process name each 300 ms for either DM name; a missing DM clears the
                // link and Arrival flags, so Connect and Arrival are sent again when it comes
                // back. Each scan that misses writes a CSV row, up to about 200 a minute.
                Process[] processes = Process.GetProcesses();
                foreach (Process process in processes)
                {
                    if (process.ProcessName.Equals("Client.DeviceManagerService") || process.ProcessName.Equals("dm"))
                    {
                        isDMRunning = true;
                        break;
                    }
                    else
                    {
                        isDMRunning = false;
                    }
                }
                if (!isDMRunning)
                {
                    IsConnectedToDM = false;
                    IsDMRunning = false;
                    Console.WriteLine("AADHAAR Device Manager is not Running..!!");
                    IsArrivalSent = false;
                    logstocsv(dsrno, "CheckDMState", "Fail", "AADHAAR Device Manager is not Running", DateTime.Now.ToString(), "Failed to connect to Aadhaar DM(process name not found)");
                }
                else
                {
                    IsDMRunning = true;
                }
                PollDM.Start();
            }
            catch (Exception ex)
            {
                logstocsv(dsrno, "CheckDMState", "Fail", "Failed to connect to Aadhaar DM", DateTime.Now.ToString(),ex.Message);
                Logs.AddErrorLog("Error Occured in CheckDMState() : " + ex.Message);
            }
        }

        private static void ConnectWithDM()
        {
            try
            {
                String IpAddrs = IniRW.ReadSettingFromINI("DMServerInfo", "DMServerIp");
                String StartPort = IniRW.ReadSettingFromINI("DMServerInfo", "DMServerStartPort");
                String EndPort = IniRW.ReadSettingFromINI("DMServerInfo", "DMServerEndPort");
                int PortNo = Convert.ToInt32(StartPort);
                // Ports are tried from start to end inclusive; StartClient is called only when
                // there is no client or it is not connected, and the loop stops at the first port
                // where IsConnectedToDM turns true.
                while (PortNo <= Convert.ToInt32(EndPort))
                {
                    try
                    {
                        if (client != null)
                        {
                            if (client.Connected == false)
                                StartClient(IpAddrs, PortNo);
                        }
                        else
                        {
                            StartClient(IpAddrs, PortNo);
                        }
                        // StartClient reports a failed connect in IsConnectedToDM; the next port is
                        // then tried.
                        if (IsConnectedToDM)
                            break;
                    }
                    catch (Exception X)
                    {
                        logstocsv(dsrno, "Connect_WithDM", "Fail", "Failed to connect to Aadhaar DM", DateTime.Now.ToString(),X.Message + "Unable To Connect DM on Port : " + PortNo);
                        Logs.AddErrorLog("Unable To Connect DM on Port : " + PortNo);
                        IsConnectedToDM = false;
                    }
                    ++PortNo;
                }

                // Connect is sent only on a live link with no Arrival sent yet; the VDM address
                // read here goes only into the log row.
                if (IsArrivalSent == false && IsConnectedToDM == true)
                {
                    String IpAddrs2 = IniRW.ReadSettingFromINI("VDMServerInfo", "VDMServerIp");
                    String Port2 = IniRW.ReadSettingFromINI("VDMServerInfo", "VDMServerPort");
                    objXmlOpr.CreateConnectRequest(RequestID, "1.0.0", "1.0.60");
                    ComWithServer(false, AppDomain.CurrentDomain.BaseDirectory + "Connect.xml");
                    logstocsv(dsrno, "Connect_WithDM", "Success", "connect request sent", DateTime.Now.ToString(),"Connected to Aadhaar on ip "+ IpAddrs2 + " and port "+ Port2);
                }
            }
            catch (Exception ex)
            {
                logstocsv(dsrno, "Connect_WithDM", "Fail", "Not connected to DM", DateTime.Now.ToString(), ex.Message);
                Logs.AddErrorLog("Error in ConnectWithDM() Function : " + ex.Message);
            }
        }

        private static Boolean InitialiseDevice()
        {
            try
            {
                DeleteAllxml();
                JALBELIX_Defines.JALBELIX_DeviceCharacteristicsDefines.JALBELIX_DeviceInfoStruct[] DevStruct = new JALBELIX_Defines.JALBELIX_DeviceCharacteristicsDefines.JALBELIX_DeviceInfoStruct[JALBELIX_Defines.JALBELIX_DeviceCharacteristicsDefines.JALBELIX_DeviceInfoConstants.JALBELIX_MAX_PLUGGED_DEVICE_NUM];
                for (int initStruct = 0; initStruct < JALBELIX_Defines.JALBELIX_DeviceCharacteristicsDefines.JALBELIX_DeviceInfoConstants.JALBELIX_MAX_PLUGGED_DEVICE_NUM; initStruct++)
                    DevStruct[initStruct] = new JALBELIX_Defines.JALBELIX_DeviceCharacteristicsDefines.JALBELIX_DeviceInfoStruct();
                Int32 numberofDevices = 0;
                uint LockState = 0;
                // Lists the devices again rather than relying on CurrentAttachedDev; an error or
                // an empty list is logged with the library code and returns false.
                Int32 Retval = JALBELIX_LibraryFunctions.JALBELIX_DeviceSettingRoutines.JALBELIX_GetAttachedDeviceList(DevStruct, out numberofDevices, out LockState);
                if (Retval != (int)JALBELIX_ErrorCodes.JALBELIX_RC_OK || numberofDevices <= 0)
                {
                    if (Retval != (int)JALBELIX_ErrorCodes.JALBELIX_RC_OK)
                    {
                    }
                    
                    logstocsv(dsrno, "Initialise Device", "Fail", "Check RetVal value to get more info about failure", DateTime.Now.ToString(), "Retval " + Retval);
                    return false;
                }
                int i = 0;
                while (i < numberofDevices)
                {
                    ++i;
                }
                if (numberofDevices > 0)
                {
                    if (DevStruct[0].DeviceID != 0)
                    {
                        // The first listed device becomes the current one. Characters 6 to 10 of
                        // its serial are parsed as DeviceSerialNumber: for a serial ABCDEF12345XY
                        // that is 12345; a shorter serial or non-digits there throw to the catch
                        // and return false.
                        int retval = JALBELIX_LibraryFunctions.JALBELIX_DeviceSettingRoutines.JALBELIX_SetCurrentDevice(DevStruct[0].DeviceID, DevStruct[0].DeviceSerialNumber);
                        if (retval == (int)JALBELIX_ErrorCodes.JALBELIX_RC_OK)
                        {
                            DeviceSerialNumber = Convert.ToInt32(DevStruct[0].DeviceSerialNumber.Substring(6, 5));
                        }
                        else { return false; }
                    }
                    // dsrno takes the full serial even when DeviceID is 0 and SetCurrentDevice was
                    // skipped; that case also returns true.
                    dsrno = DevStruct[0].DeviceSerialNumber;
                    logstocsv(dsrno, "Initialise Device", "Success", "Device initialised", DateTime.Now.ToString(), "no. of devices attached = " + numberofDevices);
                }
                return true;
            }
            catch (Exception ex)
            {
                logstocsv(dsrno, "Initialise Device", "Fail", "Device not initialised", DateTime.Now.ToString(), ex.Message);
                Logs.AddErrorLog("Error in InitialiseDevice() Function : " + ex.Message);
                return false;
            }
        }

        public static void logstocsv(string device_srno, string op_id, string op_result, string Op_Feedback, string datetime, string extrainfo)
        {
            // Any failure, including a missing CSVLogs folder, is swallowed, so logging never
            // throws into its callers.
            try
            {
                // Every 26th call adds up the sizes of all files in CSVLogs and, above 10,240,000
                // bytes, deletes them all, current log included.
                logscount += 1;
                string MYFilePath = AppDomain.CurrentDomain.BaseDirectory + "CSVLogs\\log.csv";
                if (logscount > 25)
                {
                    var files = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "CSVLogs", "*.*");
                    long sizecount = 0;
                    foreach (string file in files)
                    {
                        var info = new System.IO.FileInfo(file);
                        sizecount += info.Length;
                    }
                    if (sizecount > 10240 * 1000)
                    {
                        System.IO.DirectoryInfo di = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + "CSVLogs");
                        foreach (FileInfo file in di.GetFiles())
                        {
                            file.Delete();
                        }
                    }
                    logscount = 0;
                }
                // A log.csv of 100,000 bytes or more is copied to a file named by the current time
                // in 12-hour form with AM or PM, overwriting one from the same second, and then
                // deleted, so this row starts a new log.csv.
                if (File.Exists(MYFilePath))
                {
                    System.IO.FileInfo filee = new System.IO.FileInfo(MYFilePath);
                    if (filee.Length < 100 * 1000)
                    {

                    }
                    else
                    {
                        string DestName = string.Format("Logs-{0:yyyy-MM-dd_hh-mm-ss-tt}.csv", DateTime.Now);
                        string DestFile = AppDomain.CurrentDomain.BaseDirectory + "CSVLogs\\" + DestName;
                        string SourceFile = MYFilePath;
                        File.Copy(SourceFile, DestFile, true);
                        File.Delete(SourceFile);
                        String LogValue = IniRW.ReadSettingFromCSVINI("Debug", "DebugValue");
                        if (string.Compare(LogValue, "TRUE") == 0)
                        {
                        }

                    }
                    
                }
                // Row layout: serial, operation, result, quoted feedback, time text, quoted extra
                // info.
                string deltaString = device_srno + "," + op_id + "," + op_result + ",\"" + Op_Feedback + "\"," + datetime + ",\"" + extrainfo + "\"";
                if (File.Exists(MYFilePath))
                {
                    StreamWriter fileWriter = File.AppendText(MYFilePath);
                    fileWriter.WriteLine(deltaString);
                    fileWriter.Flush();
                    fileWriter.Close();
                }
                else
                {
                    // A new file gets the row first, and WriteCsvHeader then puts the header line
                    // above it.
                    StreamWriter fileWriter = File.AppendText(MYFilePath);
                    fileWriter.WriteLine(deltaString);
                    fileWriter.Flush();
                    fileWriter.Close();
                    WriteCsvHeader(MYFilePath);
                }
            }
            catch (Exception ex)
            {
            }
        }

        private static void WriteCsvHeader(String filename)
        {
            try
            {
                // The header goes into a temporary file followed by every existing line, and that
                // file then replaces the log; any error is ignored and leaves the log without a
                // header.
                string tempfile = Path.GetTempFileName();
                using (var streamWriter = new StreamWriter(tempfile))
                using (var streamReader = new StreamReader(filename))
                {
                    streamWriter.WriteLine("Device_srno,Op_ID ,Op_result,Op_Feedback,Date_time,Extra_Info");

                    while (!streamReader.EndOfStream)
                        streamWriter.WriteLine(streamReader.ReadLine());
                }
                File.Copy(tempfile, filename, true);
                File.Delete(tempfile);
            }
            catch (Exception ex)
            { }
        }

        public static void calSegmentation(int SegBoundingBoxR, int SegBoundingBoxL, int SegBoundingBoxT, int SegBoundingBoxB, uint Finger,  int slap)
        {
            int adjust = 0;
            // Width and height come from the bounding box as unsigned values. Boxes of at least
            // 500 by 500 are pulled back inside the frame limits of 1599 and 1499 and, when their
            // left edge lies beyond 50, get a left margin: 100 pixels up to x 1000, 50 up to 1050,
            // none beyond.
            uint SegmentedImageWidth = (uint)(SegBoundingBoxR - SegBoundingBoxL);
            uint SegmentedImageHeight = (uint)(SegBoundingBoxB - SegBoundingBoxT);
            if (SegmentedImageWidth > 499 && SegmentedImageHeight > 499)
            {
                // Worked example: L 300, R 850, T 200, B 900 gives 550 by 700; nothing crosses the
                // limits and L is at most 1000, so ClipFrame starts at x 200, y 200.
                if (SegBoundingBoxL > 100)
                {
                    // For L 1200 and width 500 the right edge 1700 is 101 past 1599, so L moves to
                    // 1099, which is beyond 1050 and is used with no margin.
                    if ((SegBoundingBoxL + SegmentedImageWidth) > 1599)
                    {
                        adjust = (SegBoundingBoxL + (int)SegmentedImageWidth) - 1599;
                        SegBoundingBoxL = SegBoundingBoxL - adjust;
                    }
                    if (SegBoundingBoxT + SegmentedImageHeight > 1499)
                    {
                        adjust = (SegBoundingBoxT + (int)SegmentedImageHeight) - 1499;
                        SegBoundingBoxT = SegBoundingBoxT - adjust;
                    }
                    if (SegBoundingBoxL > 1050)
                    {
                        ClipFrame(CurrentFrame, 1600, 1500, (uint)(SegBoundingBoxL), (uint)SegBoundingBoxT,
                                SegmentedImageWidth, SegmentedImageHeight, slap, (int)Finger);
                    }
                    else if (SegBoundingBoxL > 1000)
                    {
                        ClipFrame(CurrentFrame, 1600, 1500, (uint)(SegBoundingBoxL - 50), (uint)SegBoundingBoxT,
                                SegmentedImageWidth, SegmentedImageHeight, slap, (int)Finger);
                    }
                    else
                    {
                        ClipFrame(CurrentFrame, 1600, 1500, (uint)(SegBoundingBoxL - 100), (uint)SegBoundingBoxT,
                                SegmentedImageWidth, SegmentedImageHeight, slap, (int)Finger);
                    }
                }
                else if (SegBoundingBoxL > 50)
                {
                    // For a left edge of 51 to 100 only the bottom edge is pulled inside 1499, and
                    // the clip starts 50 pixels to the left.
                    if (SegBoundingBoxT + SegmentedImageHeight > 1499)
                    {
                        adjust = (SegBoundingBoxT + (int)SegmentedImageHeight) - 1499;
                        SegBoundingBoxT = SegBoundingBoxT - adjust;
                    }
                    ClipFrame(CurrentFrame, 1600, 1500, (uint)(SegBoundingBoxL - 50), (uint)SegBoundingBoxT,
                               SegmentedImageWidth, SegmentedImageHeight, slap, (int)Finger);

                }
                else
                {
                    // At 50 or less the box keeps its left edge and only the bottom is pulled in.
                    if (SegBoundingBoxT + SegmentedImageHeight > 1499)
                    {
                        adjust = (SegBoundingBoxT + (int)SegmentedImageHeight) - 1499;
                        SegBoundingBoxT = SegBoundingBoxT - adjust;
                    }
                    ClipFrame(CurrentFrame, 1600, 1500, (uint)SegBoundingBoxL, (uint)SegBoundingBoxT,
                               SegmentedImageWidth, SegmentedImageHeight, slap, (int)Finger);
                }
            }
            else
            {
                // Smaller boxes get no margin; both edges are pulled inside the limits and the box
                // is clipped where it lies.
                if ((uint)(SegBoundingBoxL + SegmentedImageWidth) > 1599)
                {
                    adjust = (SegBoundingBoxL + (int)SegmentedImageWidth) - 1599;
                    SegBoundingBoxL = SegBoundingBoxL - adjust;
                }
                if (SegBoundingBoxT + SegmentedImageHeight > 1499)
                {
                    adjust = (SegBoundingBoxT + (int)SegmentedImageHeight) - 1499;
                    SegBoundingBoxT = SegBoundingBoxT - adjust;
                }
                ClipFrame(CurrentFrame, 1600, 1500, (uint)SegBoundingBoxL, (uint)SegBoundingBoxT,
                          SegmentedImageWidth, SegmentedImageHeight , slap, (int)Finger);
            }
        }
        private static int ClipFrame(byte[] FramePtr, uint OrigSizeX, uint OrigSizeY, uint ClPosX, uint ClPosY, uint ClSizeX, uint ClSizeY,int slap,int fingPosition)
        {
            // The requested size is recorded before the width is rounded down to a multiple of
            // four, which the bitmap below needs since its stride equals the width; 550 becomes
            // 548 because 550 & 3 is 2.
            FrameSizeXforSingleFing = (int)ClSizeX;
            FrameSizeYforSingleFing = (int)ClSizeY;
            if ((ClSizeX & 0x3) != 0)
            {
                ClSizeX -= (ClSizeX & 0x3);
            }

            // The buffer is sized from the rounded width and the requested height, before either
            // is trimmed to the frame.
            Byte[] ClippedFrame = new Byte[ClSizeX * ClSizeY];

            // A clip running past the frame is shortened: x 1200 with width 500 becomes width 400
            // on a 1600-wide frame.
            if (ClPosX + ClSizeX > OrigSizeX)
                ClSizeX = OrigSizeX - ClPosX;

            if (ClPosY + ClSizeY > OrigSizeY)
                ClSizeY = OrigSizeY - ClPosY;
            int k = 0;
            uint ClipedPosMinX = ClPosX;
            uint ClipedPosMaxX = ClPosX + ClSizeX - 1;
            uint ClipedPosMinY = ClPosY;
            uint ClipedPosMaxY = ClPosY + ClSizeY - 1;
            // Rows are copied one at a time starting at offset i * OrigSizeX; the bounds checks
            // end the loops by pushing the index past its maximum.
            for (uint i = ClipedPosMinY; i <= ClipedPosMaxY; i++)
            {
                if (i < OrigSizeY)
                {
                    for (uint j = ClipedPosMinX; j <= ClipedPosMaxX; j++)
                    {
                        if (j < OrigSizeX)
                        {
                            ClippedFrame[k++] = FramePtr[(i * OrigSizeX) + j];
                        }
                        else
                            j = ClipedPosMaxX + 1;
                    }
                }
                else
                    i = ClipedPosMaxY + 1;
            }

            // The bitmap wraps unmanaged memory with a gray palette and is disposed before that
            // memory is freed, so it never points at freed memory.
            IntPtr imgPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)(ClSizeX * ClSizeY));
            bmp = new System.Drawing.Bitmap((int)ClSizeX, (int)ClSizeY, (int)ClSizeX,
                System.Drawing.Imaging.PixelFormat.Format8bppIndexed, imgPtr);
            if (bmp == null)
            {
                Console.WriteLine("Cannot allocate memory");
            }

            System.Drawing.Imaging.ColorPalette imgPlt = bmp.Palette;
            for (int i = 0; i < 256; i++)
            {
                // init palette to gray
                imgPlt.Entries[i] = Color.FromArgb(i, i, i);
            }
            bmp.Palette = imgPlt;
            // The NFIQ quality is taken from the clipped pixels and is what ClipFrame returns;
            // calSegmentation does not use it.
            int nfiq_Quality = GetNFIQQuality(ClippedFrame, (int)ClSizeX, (int)ClSizeY);
            Application.DoEvents();
            CurrentFrameforSingleFing = new Byte[ClSizeX * ClSizeY];
            System.Runtime.InteropServices.Marshal.Copy(ClippedFrame, 0,
            imgPtr, (int)(ClSizeX * ClSizeY));
            ClippedFrame.CopyTo(CurrentFrameforSingleFing, 0);
            bmp.Dispose();
            System.Runtime.InteropServices.Marshal.FreeHGlobal(imgPtr);
            int isoQuality = 80;
            // The ISO record is built from the clipped pixels with the FingerPosition set by
            // ProcessCaptureRequest and the quality value 80, and it replaces LastFrame.
            LastFrame = ImageISOData.GetISOData(CurrentFrameforSingleFing, (int)ClSizeX, (int)ClSizeY, FingerPosition, isoQuality);
            // SendSample is armed only when the record is exactly 46 bytes longer than the clipped
            // pixels: 548 by 700 pixels give 383,600, so 383,646 bytes are expected.
            if (LastFrame.Length == ((int)(ClSizeX * ClSizeY) + 46))
            {
                SendSample = true;
            }
            else
            {
                SendSample = false;
            }
            return nfiq_Quality;
        }

        /// <summary>
        /// Computes Image Quality Using NFIQ Algorithm
        /// </summary>
        /// <param name="Frame"></param>
        /// <returns></returns>
        #region Image Quality NFIQ
        public static int GetNFIQQuality(Byte[] Frame, int SizeX, int SizeY)
        {
            // Runs the NFIQ wrapper on the pixels with the given size; any exception returns 255.
            try
            {
                NW_GBNFIQ_ImageQuality_Info_InputData nwinput = new NW_GBNFIQ_ImageQuality_Info_InputData();
                nwinput.Frame = Frame;
                nwinput.Width = SizeX;
                nwinput.Height = SizeY;
                NW_GBNFIQ_ImageQuality_Info obj = new NW_GBNFIQ_ImageQuality_Info(nwinput);
                NW_GBNFIQ_ImageQuality_Info_OutputData Out = obj.NW_GBNFIQ_GetImageQuality();
                return Out.NFIQ_Quality;
            }
            catch (Exception ex)
            {
                return 255;
            }
        }
        #endregion
        #endregion
    }
}
