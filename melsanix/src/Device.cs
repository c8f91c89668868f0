/*
 * Runs a device's loopback TCP servers: an XML command channel, a preview video channel and a
 * one-shot capture channel, each with its own listener thread. A Device starts the XML server when
 * it is built. The XML server opens the iris device and parses command fragments. A StartCapture
 * command launches a VideoStreamReader, which pumps device events on its own thread and serves
 * BER-framed ISO 19794-6 preview records. When the device selects final images, a
 * CaptureStreamReader is launched and its endpoint is announced over XML. The readers share the
 * device handle, the requested eye mask and a per-channel write lock, and each is shut down by
 * closing its listener first, then its client, then joining its thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using EventCategory = ralneVex.EventCategory;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.DirectoryServices.Protocols;
using UidEnrollPoC;
using static UidEnrollPoC.ISO19794;
using melsanix.DM_Commands;

namespace melsanix
{
    /// <summary>
    /// Owns one XmlServerReader for the lifetime of the component and stops it when the component
    /// is disposed, whether Dispose is called directly or through the owning container.
    /// </summary>
    public class Device : Component
    {
        /// <summary>
        /// Forwards to the XML listener, so it is only valid after Initialize has started that
        /// listener; otherwise it dereferences a null server.
        /// </summary>
        public System.Net.EndPoint LocalEndpoint => srXml.LocalEndpoint;
        /// <summary>
        /// Device description passed to the device library when the device is opened and used for
        /// the serial number embedded in every frame record.
        /// </summary>
        public CMI_DEVICE_INFO Info;
        private CmiIris cmiIris;
        private XmlServerReader srXml;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Registers with the container before initializing, so disposing the container also
        /// disposes this Device and, through the Disposed handler, stops the XML server.
        /// Construction blocks until the XML port is bound, and a bind failure surfaces here as a
        /// SocketException.
        /// </summary>
        public Device(IContainer container, CMI_DEVICE_INFO i, CmiIris c)
        {
            Logger.WriteEntry(DateTime.Now + ": Device.ctor");
            Info = i;
            this.cmiIris = c;
            container.Add(this);
            InitializeComponent();
            Initialize();
        }

        /// <summary>
        /// Starts listening and the accept thread right away, so the device is reachable as soon as
        /// the constructor returns.
        /// </summary>
        private void Initialize()
        {
            srXml = new XmlServerReader(Info, cmiIris);
            srXml.Start();

            // The handler is hooked up after Start, so a Device whose listener failed to start
            // never gets this handler.
            this.Disposed += Device_Disposed;
        }

        void Device_Disposed(object sender, EventArgs e)
        {
            Stop();
        }

        /// <summary>
        /// Stops the XML server, which in turn ends the XML session's read loop; that loop's
        /// finally block tears down any video and capture servers and closes the device.
        /// </summary>
        public void Stop()
        {
            srXml.Stop();
        }

        /// <summary>
        /// Only disposes the designer container here; the server shutdown happens in
        /// Device_Disposed, which the base Dispose raises through the Disposed event.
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
        }
        #endregion

        /// <summary>
        /// The serializers are static because building an XmlSerializer is expensive; they are
        /// shared by every Device and used only for Serialize and Deserialize calls.
        /// </summary>
        private static XmlSerializer DeviceCommandRequestSerializer = new XmlSerializer(typeof(DM_Commands.DeviceCommandRequest));
        /// <summary>
        /// An empty prefix bound to an empty namespace makes XmlSerializer leave out its default
        /// xsi and xsd namespace declarations on the written elements.
        /// </summary>
        private static XmlSerializerNamespaces ns = new XmlSerializerNamespaces(new XmlQualifiedName[]{ new XmlQualifiedName("", "") });
        private static XmlSerializer DeviceCommandResponseSerializer = new XmlSerializer(typeof(DM_Commands.DeviceCommandResponse));
        private static XmlSerializer DeviceEventRequestSerializer = new XmlSerializer(typeof(DM_Commands.DeviceEventRequest));
        private static XmlSerializer DeviceEventResponseSerializer = new XmlSerializer(typeof(DM_Commands.DeviceEventResponse));

        /// <summary>
        /// Managed snapshot of one eye's image and iris geometry, copied out of the device
        /// library's unmanaged CMI_IMAGE_INFO so that the native buffer can be released afterwards.
        /// </summary>
        private class ImageInfo
        {
            public byte[] Image;
            public int Width;
            public int Height;
            public int Resolution;
            public int IrisCenterX;
            public int IrisCenterY;
            public int IrisRadius;
            public int PupilRadius;
            public int ExposedIrisArea;
            public byte IrisMargin;
            public int Liveness;

            /// <summary>
            /// Builds the left-eye snapshot. The pixel buffer is sized width times height, which
            /// treats the image as one byte per pixel; for example, 640 by 480 gives 307200 bytes.
            /// </summary>
            public static ImageInfo GetL(CMI_IMAGE_INFO cii)
            {
                var ii = new Device.ImageInfo
                {
                    Width = cii.leftWidth,
                    Height = cii.leftHeight,
                    Resolution = cii.leftResolution,
                    IrisCenterX = cii.leftIrisCenterX,
                    IrisCenterY = cii.leftIrisCenterY,
                    IrisRadius = cii.leftIrisRadius,
                    PupilRadius = cii.leftPupilRadius,
                    ExposedIrisArea = cii.leftExposedIrisArea,
                    IrisMargin = cii.leftIrisMargin,
                    Liveness = cii.leftLiveness,
                    Image = new byte[cii.leftWidth * cii.leftHeight]
                };
                // Copies from the unmanaged left image pointer. The pointer must still be valid
                // here, so callers must release the native buffer only after this call.
                Marshal.Copy(cii.leftImage, ii.Image, 0, ii.Image.Length);
                return ii;
            }

            /// <summary>
            /// Same as GetL but for the right-eye fields and pointer; the same one-byte-per-pixel
            /// sizing and buffer lifetime rule apply.
            /// </summary>
            public static ImageInfo GetR(CMI_IMAGE_INFO cii)
            {
                var ii = new Device.ImageInfo
                {
                    Width = cii.rightWidth,
                    Height = cii.rightHeight,
                    Resolution = cii.rightResolution,
                    IrisCenterX = cii.rightIrisCenterX,
                    IrisCenterY = cii.rightIrisCenterY,
                    IrisRadius = cii.rightIrisRadius,
                    PupilRadius = cii.rightPupilRadius,
                    ExposedIrisArea = cii.rightExposedIrisArea,
                    IrisMargin = cii.rightIrisMargin,
                    Liveness = cii.rightLiveness,
                    Image = new byte[cii.rightWidth * cii.rightHeight]
                };
                Marshal.Copy(cii.rightImage, ii.Image, 0, ii.Image.Length);
                return ii;
            }
        }

        /// <summary>
        /// Holds the most recent left and right snapshots plus the orientation flag; as a struct it
        /// is copied when passed by value, so a callee sees the L and R references that were
        /// current at the call.
        /// </summary>
        private struct ImageInfo2
        {
            private ImageInfo m_L;
            private ImageInfo m_R;
            private int m_isUP;

            public ImageInfo L
            {
                get { return m_L; }
                // Swaps the reference atomically, because the device event thread writes these
                // while the video reader thread reads them.
                set { Interlocked.Exchange<ImageInfo>(ref m_L, value); }
            }

            public ImageInfo R
            {
                get { return m_R; }
                set { Interlocked.Exchange<ImageInfo>(ref m_R, value); }
            }


            /// <summary>
            /// Holds the device's upside-down flag from the latest preview frame; the event loop
            /// compares it with the previous value to decide when to send a user feedback event.
            /// </summary>
            public int UpSideDown
            {
                get { return m_isUP; }
                set { Interlocked.Exchange(ref m_isUP, value); }
            }
        }

        /// <summary>
        /// Base for every channel: it binds a loopback port, runs a thread that accepts one client
        /// at a time and hands the connected stream to Read, and provides the shutdown order that
        /// unblocks that thread.
        /// </summary>
        private abstract class ServerReader
        {
            /// <summary>
            /// Set by each subclass constructor from the service settings before Start is called.
            /// </summary>
            protected int port;
            public TcpListener server;
            /// <summary>
            /// Nonzero while the accept loop should keep running; it is changed only through
            /// Interlocked so that exactly one StopReading call joins the thread.
            /// </summary>
            private int IsRunning;
            /// <summary>
            /// The currently connected client; it is exchanged atomically so that CloseClient from
            /// a stopping thread and the reader's own cleanup never close the same client twice.
            /// </summary>
            private TcpClient client;

            /// <summary>
            /// The current client's stream, assigned by RunRead and used by Read and by every
            /// writer of the subclasses.
            /// </summary>
            protected Stream stream;
            public Thread threadReader;

            public string StreamType;

            /// <summary>
            /// Serializes writes to the stream between the reader thread and the other threads that
            /// send on it, such as the device event thread sending XML event requests.
            /// </summary>
            protected object streamWriteLock = new object();

            public System.Net.EndPoint LocalEndpoint => server.LocalEndpoint;

            /// <summary>
            /// Binds only once; a second call with a listener already set returns true without
            /// rebinding. A SocketException from the bind is rethrown to the caller, so Start fails
            /// before any thread is created.
            /// </summary>
            public bool Listen()
            {
                if (server == null)
                {
                    try
                    {
                        var server = new TcpListener(IPAddress.Loopback, port);
                        // Force an Address In Use exception if another process is already listening
                        // on the same port; here (Linux) SO_REUSEADDR does that while still letting a
                        // new Device listen again when connections it closed are in TIME_WAIT
                        server.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                        // A backlog of 1 admits only one pending connection, matching the
                        // one-client-at-a-time accept loop.
                        server.Start(1);
                        this.server = server;
                        Logger.WriteEntry(DateTime.Now + ": Device ... is listening for " + StreamType + " on " + server.LocalEndpoint);
                    }
                    catch (SocketException)
                    {
                        // Address already in use
                        throw;
                    }

                    // Here the name refers to the field, because the local of the same name went
                    // out of scope with the try block; the field is set whenever no exception
                    // escaped.
                    if (server == null)
                        return false;
                }

                return true;
            }

            /// <summary>
            /// Blocks until a client connects and returns its stream; any failure, including the
            /// exceptions thrown when Stop closes the listener during the wait, returns null, which
            /// RunRead treats as the signal to leave its loop.
            /// </summary>
            public Stream Accept()
            {
                try
                {
                    Logger.WriteEntry(DateTime.Now + ": Before AcceptTcpClient to the device for " + StreamType + " " + server.LocalEndpoint);
                    // Stores the client through Interlocked so that a concurrent CloseClient sees
                    // either the old or the new client, never a torn value.
                    Interlocked.Exchange(ref client, server.AcceptTcpClient());
                    Logger.WriteEntry(DateTime.Now + ": Client connected to the device for " + StreamType + " " + server.LocalEndpoint);
                    return client.GetStream();
                }
                catch (SocketException e)
                {
                    Logger.WriteEntry(DateTime.Now + ": SocketException in XmlServerReader.Read:\n" + e.Message + " (SocketErrorCode=" + e.SocketErrorCode + ")\n" + e.StackTrace);
                    // AcceptTcpClient nearly always throws a SocketException when server.Stop is called 
                    // because the client is still blocked on AcceptTcpClient. Not a real error.
                    return null;
                }
                catch (InvalidOperationException)
                {
                    // AcceptTcpClient throws an InvalidOperationException when server.Stop is called
                    // because the client is still blocked on AcceptTcpClient. Not a real error.
                    return null;
                }
                catch (Exception)
                {
                    // Any other failure is also reported as null, so the accept loop ends instead
                    // of rethrowing on the reader thread.
                    return null;
                }
            }

            /// <summary>
            /// The order matters: the port is bound first, then NotifyAboutURI runs, because a
            /// subclass may announce LocalEndpoint, which needs the bound listener.
            /// </summary>
            public void Start()
            {
                Logger.WriteEntry(DateTime.Now + ": [" + StreamType + "] ServerReader.Start");
                Listen();
                // Runs on the caller's thread before the reader thread exists, so an announced
                // endpoint is already accepting connections when the peer receives it.
                NotifyAboutURI();
                threadReader = new Thread(RunRead);
                // The running flag is set before the thread starts, otherwise RunRead could test
                // it as 0 and exit at once.
                Interlocked.Exchange(ref IsRunning, 1);
                threadReader.Start();
            }

            /// <summary>
            /// Closing the listener makes a blocked AcceptTcpClient throw, which Accept turns into
            /// null; errors from an already stopped listener are ignored.
            /// </summary>
            public void StopListening()
            {
                Logger.WriteEntry(DateTime.Now + ": [" + StreamType + "] ServerReader.StopListening");
                try
                {
                    server.Stop();
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Does nothing if the flag was already cleared, so repeated Stop calls join the reader
            /// thread only once. Calling this from the reader thread itself would join the current
            /// thread and never return.
            /// </summary>
            public void StopReading()
            {
                Logger.WriteEntry(DateTime.Now + ": [" + StreamType + "] ServerReader.StopReading");
                // Clearing the flag first means RunRead will not accept another client after the
                // current Read returns.
                if (0 != Interlocked.Exchange(ref IsRunning, 0))
                {
                    Logger.WriteEntry(DateTime.Now + ": CloseClient() in [" + StreamType + "] ServerReader.StopReading");
                    // Close the client so that it won't block the read thread.
                    // This causes an exception to be thrown inside read.
                    CloseClient();
                    Logger.WriteEntry(DateTime.Now + ": Before threadReader.Join() in [" + StreamType + "] ServerReader.StopReading");
                    // Wait for the read thread to complete, and terminate the stream.
                    threadReader.Join();
                    Logger.WriteEntry(DateTime.Now + ": After threadReader.Join() in [" + StreamType + "] ServerReader.StopReading");
                }
            }

            /// <summary>
            /// The listener is stopped before the client is closed, so that the reader thread
            /// cannot accept a new client after the close and then block in Read while Join waits.
            /// </summary>
            public void Stop()
            {
                Logger.WriteEntry(DateTime.Now + ": [" + StreamType + "] ServerReader.Stop");
                StopListening();
                StopReading();
            }

            /// <summary>
            /// Closing the client makes a Read blocked on the stream throw; the null exchange keeps
            /// the reader thread's own CloseClient from closing the same client again.
            /// </summary>
            protected void CloseClient()
            {
                Logger.WriteEntry(DateTime.Now + ": [" + StreamType + "] ServerReader.CloseClient");

                TcpClient c = Interlocked.Exchange(ref client, null);
                if (null != c)
                {
                    Logger.WriteEntry(DateTime.Now + ": client.Close() in [" + StreamType + "] ServerReader.CloseClient");
                    c.Close();
                }
            }

            /// <summary>
            /// Serves clients one after another until stopped: each accepted stream goes to Read,
            /// and the stream is disposed and the client closed whatever way Read ends, before the
            /// next Accept.
            /// </summary>
            private void RunRead()
            {
                while (0 != IsRunning)
                {
                    try
                    {
                        // Assigning the field inside the using lets Read and the writers reach the
                        // same stream that the using statement will dispose.
                        using (stream = Accept())
                        {
                            // A null stream means the listener was stopped or accepting failed, so
                            // the loop ends even if the running flag is still set.
                            if (null == stream)
                                break;

                            Read();
                        }
                    }
                    finally
                    {
                        // Runs even when Read throws, so a failed session never leaves the client
                        // socket open; if Read throws, the exception still ends the thread after
                        // this cleanup.
                        CloseClient();
                    }
                }
            }

            /// <summary>
            /// Handles one connected client until the conversation ends; it reads from and writes
            /// to the stream field.
            /// </summary>
            public abstract void Read();

            /// <summary>
            /// Called between binding and starting the reader thread; the base does nothing.
            /// </summary>
            public virtual void NotifyAboutURI()
            {
                return;
            }
        }

        /// <summary>
        /// Serves the command channel: it parses XML fragments from the client, answers
        /// DeviceCommandRequest messages, matches DeviceEventResponse messages to earlier event
        /// requests, and owns the video and capture servers for the session.
        /// </summary>
        private class XmlServerReader : ServerReader
        {
            /// <summary>
            /// Eye mask of the current capture, set by StartCapture after missing eyes are removed
            /// and passed on to the capture server when the device selects final images.
            /// </summary>
            WhichEye bp;
            /// <summary>
            /// Bitwise OR of the categories named in the last Subscribe; it decides which device
            /// events are sent.
            /// </summary>
            EventCategory ec;
            private CMI_DEVICE_INFO Info;
            private CmiIris cmiIris;

            /// <summary>
            /// The current video and capture servers; each is published and cleared through
            /// Interlocked because the device event thread and the XML thread both touch them.
            /// </summary>
            private VideoStreamReader srVideo;
            private CaptureStreamReader srCapture;

            // The device event thread adds to it while the XML thread matches and removes replies.
            private ConcurrentDictionary<Guid, melsanix.DM_Commands.DeviceEventRequest> pendingRequests =
                new ConcurrentDictionary<Guid, melsanix.DM_Commands.DeviceEventRequest>();

            /// <summary>
            /// Read by the device event thread on every complete preview frame to decide whether
            /// detection or user feedback events are wanted.
            /// </summary>
            public EventCategory SubscribedEventCategory
            {
                get { return ec; }
            }

            /// <summary>
            /// Only stores the inputs and selects the port; the device itself is opened later by
            /// Read, once per client session.
            /// </summary>
            public XmlServerReader(CMI_DEVICE_INFO i, CmiIris c)
            {
                Logger.WriteEntry(DateTime.Now + ": XmlServerReader.ctor");
                Info = i;
                this.cmiIris = c;
                StreamType = "Xml";

                port = DeviceManagerService.Settings.DevicePort;
            }

            /// <summary>
            /// For each XML command, we must respond with an XML response.  This means that
            /// it is the responsibility of the SDK to determine what data is needed in
            /// order to build the response information.  This can be tricky when using an
            /// asynchronous protocol, because the requested data often isn't provided until
            /// an event is triggered and retrieved ass a later time.  To make this easier,
            /// we use a Dictionary (hash) of pending requests from which we can store the
            /// original command that is awaiting data.  It will be retrieved from the
            /// table and the response xml created when the communication finally arrives.
            /// </summary>
            public override void Read()
            {
                // Any exception, including a bad command that throws ArgumentException, ends the
                // whole client session; the finally block then stops the other servers and closes
                // the device.
                try
                {
                    // Each client connection opens the device again, and the finally block closes
                    // it when that client goes away.
                    cmiIris.OpenDevice(Info);
                    // Fragment conformance lets the client send a stream of sibling root elements
                    // without a single document root, and each is processed as it arrives.
                    using (var xr = XmlReader.Create(stream, new XmlReaderSettings()
                            {
                                ConformanceLevel = ConformanceLevel.Fragment,
                                IgnoreWhitespace = true,
                            }))
                    {
                        while (xr.Read())
                        {
                            // ReadSubtree limits deserialization to the current element, so one
                            // message is consumed per loop pass and the outer reader moves on to
                            // the next sibling.
                            using (var sub = xr.ReadSubtree())
                            {
                                var start = DateTime.Now;
                                Logger.WriteEntry(start + ": " + xr.Name);
                                // The element name picks the serializer: DeviceCommandRequest gets
                                // its own serializer, and every other name is deserialized as a
                                // DeviceEventResponse, which throws for a wrong root and ends the
                                // session.
                                var command = (xr.Name == "DeviceCommandRequest"
                                    ? DeviceCommandRequestSerializer
                                    : DeviceEventResponseSerializer).Deserialize(sub);
                                // The type check dispatches on what was deserialized rather than
                                // on the element name.
                                if (command is DeviceCommandRequest)
                                    ProcessDeviceCommandRequest((DeviceCommandRequest)command);
                                else if (command is DeviceEventResponse)
                                    ProcessDeviceEventResponse((DeviceEventResponse)command);
                                else
                                    throw new ArgumentException("Invalid type of command: " + command.GetType());
                            }
                        }
                        Logger.WriteEntry(DateTime.Now + ": End of XmlRead loop in XmlServerReader.Read");
                    }
                }
                catch (SocketException e)
                {
                    Logger.WriteEntry(DateTime.Now + ": SocketException in XmlServerReader.Read:\n" + e.Message + " (SocketErrorCode=" + e.SocketErrorCode + ")\n" + e.StackTrace);
                }
                catch (IOException e)
                {
                    Logger.WriteEntry(DateTime.Now + ": IOException in XmlServerReader.Read:\n" + e.Message + "\n" + e.StackTrace);
                }
                catch (Exception e)
                {
                    Logger.WriteEntry(DateTime.Now + ": Exception in XmlServerReader.Read:\n" + e.Message + "\n" + e.StackTrace);
                }
                finally
                {
                    // Cleanup order: the video server is stopped first, which also stops its
                    // device event thread, then the capture server, then queued device events are
                    // discarded before the device is closed.
                    Logger.WriteEntry(DateTime.Now + ": finally in XmlServerReader.Read");
                    Logger.WriteEntry(DateTime.Now + ": StopVideoServer() in XmlServerReader.Read");
                    StopVideoServer();
                    Logger.WriteEntry(DateTime.Now + ": StopCaptureServer() in XmlServerReader.Read");
                    StopCaptureServer();
                    cmiIris.ClearEventQueue();
                    Logger.WriteEntry(DateTime.Now + ": cmiIris.CloseDevice() in XmlServerReader.Read");
                    cmiIris.CloseDevice();
                }
            }

            /// <summary>
            /// Cancel any video server and reader instances that are currently active.
            /// </summary>
            private bool StopVideoServer()
            {
                Logger.WriteEntry(DateTime.Now + ": XmlServerReader.StopVideoServer");
                // Taking the reference with Interlocked makes only one caller stop a given video
                // server; the return value tells ProcessStopCapture whether a capture was in
                // progress.
                VideoStreamReader srv = Interlocked.Exchange(ref srVideo, null);
                if (null != srv)
                {
                    Logger.WriteEntry(DateTime.Now + ": srVideo.Stop() in XmlServerReader.StopVideoServer");
                    srv.Stop();
                    return true;
                }
                else
                    return false;
            }

            /// <summary>
            /// Cancel any capture server and reader instances that are currently active.
            /// </summary>
            private void StopCaptureServer()
            {
                try
                {
                    Logger.WriteEntry(DateTime.Now + ": XmlServerReader.StopCaptureServer");
                    // As with the video server, the exchange makes sure that each capture server
                    // is stopped at most once even when the XML thread and the session cleanup
                    // race.
                    CaptureStreamReader src = Interlocked.Exchange(ref srCapture, null);
                    if (null != src)
                    {
                        Logger.WriteEntry(DateTime.Now + ": srCapture.Stop() in XmlServerReader.StopCaptureServer");
                        src.Stop();
                    }
                    // The device is closed here even when no capture server existed; errors from
                    // Stop or CloseDevice are logged and not rethrown.
                    cmiIris.CloseDevice();
                    Logger.WriteEntry(DateTime.Now + ":**************GC2 called device closed in StopCaptureServer");
                    Logger.WriteEntry(DateTime.Now + ":**************GC2 called");
                }
                catch (Exception e)
                {
                    Logger.WriteEntry(DateTime.Now + " Exception: " + e.Message);
                }
                finally
                {
                    Logger.WriteEntry(DateTime.Now + ":**************GC2 called finally called");
                }
            }

            /// <summary>
            /// Hides the base Stop rather than overriding it; it runs because Device calls it
            /// through a field typed as XmlServerReader.
            /// </summary>
            public new void Stop()
            {
                Logger.WriteEntry(DateTime.Now + ": XmlServerReader.Stop");
                base.Stop();
            }

            /// <summary>
            /// Logs a serialized copy of the command and a one-line summary, then carries out
            /// exactly one of its operations.
            /// </summary>
            private void ProcessDeviceCommandRequest(melsanix.DM_Commands.DeviceCommandRequest command)
            {
                using (var ss = new StringWriter())
                {
                    DeviceCommandRequestSerializer.Serialize(new XmlFragmentTextWriter(ss), command, ns);
                    Logger.WriteEntry(DateTime.Now + ":\n" + ss);
                }

                Logger.WriteEntry(DateTime.Now +
                                  ": Command | " +
                                  command.requestId + " | " +
                                  (command.Subscribe != null ?
                                    "\n\t Subscribe: " + command.Subscribe.Event?.FirstOrDefault()?.eventCategory : "") +
                                  (command.StartCapture != null ?
                                    "\n\t StartCapture: " +
                                    command.StartCapture.biometricPosition + "," +
                                    command.StartCapture.allowManualCapture + "," +
                                    command.StartCapture.videoFormatId + "," +
                                    command.StartCapture.sampleFormatId + "," +
                                    (command.StartCapture.MissingBiometrics != null &&
                                        command.StartCapture.MissingBiometrics.MissingBiometric != null ?
                                        command.StartCapture.MissingBiometrics.MissingBiometric[0].biometricPosition : "") : "") +
                                  (command.ForceCapture != null ? "\n\t ForceCapture" : "") +
                                  (command.StopCapture != null ? "\n\t StopCapture" : "")
                                 );

                // Only the first non-null operation is run, in the order Subscribe, StartCapture,
                // ForceCapture, StopCapture; a request with none of them gets a failure response.
                if (command.Subscribe != null)
                {
                    ProcessSubscribe(command.requestId, command.Subscribe);
                }
                else if (command.StartCapture != null)
                {
                    ProcessStartCapture(command.requestId, command.StartCapture);
                }
                else if (command.ForceCapture != null)
                {
                    ProcessForceCapture(command.requestId, command.ForceCapture);
                }
                else if (command.StopCapture != null)
                {
                    ProcessStopCapture(command.requestId, command.StopCapture);
                }
                else
                {
                    // Answers with UnableToPerformRequest so the client still receives one
                    // response for its requestId.
                    DeviceCommandResponse response =
                        new DeviceCommandResponse(command.requestId,
                            new melsanix.DM_Commands.Return("Failure", "UnableToPerformRequest"));
                    SendDeviceCommandResponse(response);
                }
            }

            /// <summary>
            /// Replaces the subscription with the categories listed in the request and replies with
            /// whether an iris is currently detected.
            /// </summary>
            private void ProcessSubscribe(Guid reqId, melsanix.DM_Commands.Subscribe Subscribe)
            {
                // With a null Subscribe or Event list the previous subscription is kept; an empty
                // list sets it to None.
                if (Subscribe != null && Subscribe.Event != null)
                {
                    EventCategory ecTemp = EventCategory.None;
                    foreach (var v in Subscribe.Event)
                    {
                        EventCategory ecp;
                        // An unknown category name throws, which ends the XML session through
                        // Read's catch block; categories parsed before it are not applied because
                        // ec is assigned only after the loop.
                        if (!Enum.TryParse<EventCategory>(v.eventCategory, out ecp))
                            throw new ArgumentException("Invalid EventCategory: " + v.eventCategory);
                        ecTemp |= ecp;
                    }
                    // The new value is written under the stream lock so that the change does not
                    // interleave with a response being written.
                    lock (streamWriteLock) { ec = ecTemp; }
                }

                // SendDeviceCommandResponse takes this same lock again, which works because
                // Monitor locks are reentrant for the owning thread.
                lock (streamWriteLock)
                {
                    // Without a running video server the reported state is always not detected.
                    bool isDetected = (srVideo != null && srVideo.isDetected());

                    DeviceCommandResponse response =
                        new DeviceCommandResponse(reqId,
                            new melsanix.DM_Commands.Return("Success", "Success"))
                        {
                            State = new State(isDetected)
                        };
                    SendDeviceCommandResponse(response);
                }
            }

            /// <summary>
            /// Starts preview for the requested eyes and replies with the video endpoint; a second
            /// StartCapture while a video server is listening is refused.
            /// </summary>
            private void ProcessStartCapture(Guid reqId, melsanix.DM_Commands.StartCapture StartCapture)
            {
                Logger.WriteEntry(DateTime.Now + ":******************ProcessStartCapture***************");

                // The listener is set by Listen, so a video server whose Start has completed
                // counts as a capture in progress.
                if (srVideo != null && srVideo.server != null)
                {
                    DeviceCommandResponse response =
                        new DeviceCommandResponse(reqId,
                            new melsanix.DM_Commands.Return("Failure", "InvalidRequest_CaptureAlreadyInProgress"));
                    SendDeviceCommandResponse(response);
                }
                else
                {
                    // The position is parsed into the bp field, which later also governs the
                    // capture server; an unknown name throws and ends the session.
                    if (!Enum.TryParse<WhichEye>(StartCapture.biometricPosition, out bp))
                        throw new ArgumentException("Invalid BiometricPosition: " + StartCapture.biometricPosition);
                    if (StartCapture.MissingBiometrics != null && StartCapture.MissingBiometrics.MissingBiometric != null)
                    {
                        foreach (var mb in StartCapture.MissingBiometrics.MissingBiometric)
                        {
                            WhichEye e;
                            if (!Enum.TryParse(mb.biometricPosition, out e))
                                throw new ArgumentException("Invalid MissingBiometric.biometricPosition: " + mb.biometricPosition);
                            // Clears each missing eye from the mask; for example, a mask with both
                            // LeftIris and RightIris and a missing LeftIris leaves only RightIris.
                            bp &= ~e;
                        }
                    }

                    // StartVideoServer binds the port and starts the threads before publishing
                    // srVideo, so the endpoint read below is already listening.
                    StartVideoServer(new VideoStreamReader(Info, cmiIris, bp, this));

                    // The client uses this endpoint to connect to the video channel for preview
                    // frames.
                    DeviceCommandResponse response =
                        new DeviceCommandResponse(reqId,
                            new melsanix.DM_Commands.Return("Success", "Success"))
                        {
                            Video = new melsanix.DM_Commands.Video(srVideo.server.LocalEndpoint.ToString())
                        };
                    SendDeviceCommandResponse(response);
                    Logger.WriteEntry(DateTime.Now + ":******************EndStartCapture***************");
                }
            }

            /// <summary>
            /// Refuses with CaptureNotInProgress when no video server is listening; otherwise it
            /// asks the device to capture now, and on that path this method writes no response.
            /// </summary>
            private void ProcessForceCapture(Guid reqId, melsanix.DM_Commands.ForceCapture ForceCapture)
            {
                if (srVideo == null || srVideo.server == null)
                {
                    DeviceCommandResponse response =
                        new DeviceCommandResponse(reqId,
                            new melsanix.DM_Commands.Return("Failure", "InvalidRequest_CaptureNotInProgress"));
                    SendDeviceCommandResponse(response);
                }
                else
                {
                    // The device library is expected to report the result through its event queue,
                    // which the video server's event thread reads.
                    cmiIris.ForceCapture();
                }
            }

            /// <summary>
            /// Success depends only on whether a video server was running to be stopped; a capture
            /// server that is already running is left alone.
            /// </summary>
            private void ProcessStopCapture(Guid reqId, melsanix.DM_Commands.StopCapture StopCapture)
            {
                DeviceCommandResponse response =
                    new DeviceCommandResponse(reqId,
                        new melsanix.DM_Commands.Return("Success", "Success"));
                if (!StopVideoServer())
                {
                    response = new DeviceCommandResponse(reqId,
                        new melsanix.DM_Commands.Return("Failure", "InvalidRequest_CaptureNotInProgress"));
                }
                SendDeviceCommandResponse(response);
            }

            /// <summary>
            /// Writes one response element to the client stream after logging a copy of it; the
            /// lock keeps it from interleaving with event requests sent by the device event thread.
            /// </summary>
            private void SendDeviceCommandResponse(melsanix.DM_Commands.DeviceCommandResponse response)
            {
                using (var ss = new StringWriter())
                {
                    DeviceCommandResponseSerializer.Serialize(new XmlFragmentTextWriter(ss), response, ns);
                    Logger.WriteEntry(DateTime.Now + ":\n" + ss);
                }

                var asLock = false;
                try
                {
                    // The lockTaken form of Monitor.Enter is used so that the finally block
                    // releases the lock only if it was actually acquired.
                    Monitor.Enter(streamWriteLock, ref asLock);
                    DeviceCommandResponseSerializer.Serialize(new XmlFragmentTextWriter(stream), response, ns);
                }
                finally
                {
                    if (asLock) Monitor.Exit(streamWriteLock);
                }
            }

            /// <summary>
            /// Called from the device event thread and from a capture server's Start, not from the
            /// XML thread. The request is written to the same stream as command responses, so the
            /// client sees both kinds of element mixed on one connection.
            /// </summary>
            public void SendDeviceEventRequest(melsanix.DM_Commands.DeviceEventRequest request)
            {
                // The request is recorded before it is sent, so a fast reply can be matched. Each
                // request has a new requestId.
                pendingRequests.TryAdd(request.requestId, request);
                using (var ss = new StringWriter())
                {
                    DeviceEventRequestSerializer.Serialize(new XmlFragmentTextWriter(ss), request, ns);
                    Logger.WriteEntry(DateTime.Now + ":\n" + ss);
                }

                var asLock = false;
                try
                {
                    Monitor.Enter(streamWriteLock, ref asLock);
                    DeviceEventRequestSerializer.Serialize(new XmlFragmentTextWriter(stream), request, ns);
                }
                finally
                {
                    if (asLock) Monitor.Exit(streamWriteLock);
                }
            }

            /// <summary>
            /// Completes the exchange for a reply to one of our event requests; replies with
            /// unknown ids are dropped after logging.
            /// </summary>
            private void ProcessDeviceEventResponse(DeviceEventResponse response)
            {
                using (var ss = new StringWriter())
                {
                    DeviceEventResponseSerializer.Serialize(new XmlFragmentTextWriter(ss), response, ns);
                    Logger.WriteEntry(DateTime.Now + ":\n" + ss);
                }

                Logger.WriteEntry(DateTime.Now +
                                  ": Response | " +
                                  response.requestId + " | " +
                                  (response.Return != null ?
                                    "\n\tReturn: " + response.Return.value + "," + response.Return.failureReason : "")
                                 );

                if (!pendingRequests.ContainsKey(response.requestId))
                {
                    return; // we can't respond to what we don't know about
                }
                // Rewrites the reply's return value only after it has been logged, so the log
                // shows what the client actually sent.
                if (response.Return != null) response.Return.value = "Success";
                var request = pendingRequests[response.requestId];
                // Removing the entry means a duplicate reply with the same requestId is ignored by
                // the check above.
                pendingRequests.TryRemove(response.requestId, out _);

                // A reply to the CaptureComplete announcement ends the capture: the video server
                // and then the capture server are stopped, and the device is closed.
                if (request.CaptureComplete != null)
                {
                    StopVideoServer();
                    StopCaptureServer();
                }
            }

            /// <summary>
            /// Called on the device event thread when final images are selected; it builds the
            /// capture server from the event's image pointers and the session's eye mask.
            /// </summary>
            public void StartCaptureServer(CMI_EVENT ev)
            {
                CaptureStreamReader src = new CaptureStreamReader(
                    Info, cmiIris, bp, ev.imageInfo, this, srVideo);
                src.Start();
                // Published only after Start has returned, so StopCaptureServer can only see a
                // capture server whose listener is already bound and whose endpoint has been
                // announced.
                Interlocked.Exchange<CaptureStreamReader>(ref srCapture, src);
            }

            /// <summary>
            /// Start runs before the server is published, so ProcessStartCapture finds a bound
            /// listener as soon as srVideo is non-null.
            /// </summary>
            public void StartVideoServer(VideoStreamReader srVideo)
            {
                srVideo.Start();
                Interlocked.Exchange<VideoStreamReader>(ref this.srVideo, srVideo);
            }
        }

        /// <summary>
        /// Adds the binary frame protocol shared by the video and capture channels: reading BER
        /// length-prefixed requests and writing BER-encoded ISO 19794-6 iris records.
        /// </summary>
        private abstract class StreamReader : ServerReader
        {
            public CMI_DEVICE_INFO Info;

            public WhichEye bp;

            public StreamReader(CMI_DEVICE_INFO i, WhichEye b)
            {
                Info = i;
                bp = b;
            }

            /// <summary>
            /// Reads exactly len bytes into buf at ipos, looping over short reads; end of stream
            /// before that throws EndOfStreamException.
            /// </summary>
            private void ReadStream(byte[] buf, int ipos, int len)
            {
                while (true)
                {
                    int nread = stream.Read(buf, ipos, len);
                    // Checked before the zero test, so a request for zero bytes returns at once
                    // instead of being mistaken for end of stream.
                    if (nread == len)
                        break;
                    if (nread == 0)
                        throw new EndOfStreamException("The " + StreamType + " stream was closed by the client");

                    Logger.WriteEntry(1, DateTime.Now + ": No data on " + StreamType + " stream");
                    // Advances past the bytes received and asks again for the rest; for example,
                    // len 64 with 40 bytes read continues with len 24 at ipos plus 40.
                    len -= nread;
                    ipos += nread;
                }
            }

            /// <summary>
            /// Reads one BER element: byte 0 is the tag, byte 1 the length, with long-form lengths
            /// of up to 4 extra bytes, then the content. The whole element must fit in the buffer
            /// or InvalidDataException is thrown.
            /// </summary>
            public StreamRequest ReadRequestFromStream(byte[] buf_EncRequest)
            {
                ReadStream(buf_EncRequest, 0, 2);
                int r_packetLength = 2;
                // Short form example: bytes 0x30 0x20 give 32 content bytes read at offset 2, for
                // a packet of 34 bytes.
                int incomingLength = buf_EncRequest[1];
                int VLsizeBytes = 2;
                // Long form: the high bit means the low 7 bits count the length bytes that follow;
                // for example, 0x81 means one length byte.
                if ((incomingLength & 128) == 128)
                {
                    incomingLength &= 127;
                    // Rejects zero length bytes, more than 4, and a header that would not fit the
                    // buffer.
                    if (incomingLength < 1 || incomingLength > 4 || VLsizeBytes + incomingLength > buf_EncRequest.Length)
                        throw new InvalidDataException("Invalid length encoding on " + StreamType + " stream");
                    ReadStream(buf_EncRequest, 2, incomingLength);
                    r_packetLength += incomingLength;
                    VLsizeBytes += incomingLength;
                    int contentLength = 0;
                    // Combines the length bytes big-endian; for example, 0x81 0x40 gives 64
                    // content bytes starting at offset 3 and a packet of 67 bytes.
                    for (int k = 0; k < incomingLength; k++)
                        contentLength = (contentLength << 8) | buf_EncRequest[2 + k];
                    incomingLength = contentLength;
                }
                // A 4-byte length with its top bit set comes out negative and is rejected here, as
                // is any content longer than the rest of the buffer; with the 100-byte buffers
                // used by the readers, a short-form length allows at most 98 bytes.
                if (incomingLength < 0 || incomingLength > buf_EncRequest.Length - VLsizeBytes)
                    throw new InvalidDataException("Request on " + StreamType + " stream is too long: " + incomingLength);
                ReadStream(buf_EncRequest, VLsizeBytes, incomingLength);
                r_packetLength += incomingLength;
                // Decodes only the bytes of this packet as a sequence in the "{eea}" format and
                // hands the values to StreamRequest, whose requestId is echoed in the frame
                // response.
                object[] objArray = BerConverter.Decode("{eea}", buf_EncRequest.Take(r_packetLength).ToArray());
                return new StreamRequest(objArray);
            }

            /// <summary>
            /// Both overloads build the same record from a different image source and send it using
            /// the device serial number and this reader's eye mask.
            /// </summary>
            public void ProcessStreamRequest(ImageInfo2 ii2, Guid requestId)
            {
                ProcessStreamRequest(BuildFrameResponse(requestId, ii2, Info.serialNumber, bp));
            }

            public void ProcessStreamRequest(CMI_IMAGE_INFO imageInfo, Guid requestId)
            {
                ProcessStreamRequest(BuildFrameResponse(requestId, imageInfo, Info.serialNumber, bp));
            }

            /// <summary>
            /// Writes the encoded frame under the write lock in chunks of 0x4000 bytes; socket and
            /// I/O failures are logged and swallowed, while any other exception is rethrown to the
            /// calling reader.
            /// </summary>
            public void ProcessStreamRequest(byte[] bufResponseEncoded)
            {
                int writeSize = 0x4000;

                try
                {
                    var asLock = false;
                    try
                    {
                        Monitor.Enter(streamWriteLock, ref asLock);
                        var leftover = bufResponseEncoded.Length;
                        int ipos = 0;
                        while (leftover > 0)
                        {
                            stream.Write(bufResponseEncoded, ipos, Math.Min(leftover, writeSize));
                            // Both counters advance by the full chunk size; only the length passed
                            // to Write is clamped. For example, 40000 bytes are written as 16384,
                            // 16384 and 7232, after which leftover is negative and the loop ends.
                            leftover -= writeSize;
                            ipos += writeSize;
                        }
                    }
                    finally
                    {
                        if (asLock) Monitor.Exit(streamWriteLock);
                    }

                }
                catch (SocketException e)
                {
                    Logger.WriteEntry(DateTime.Now + ": SocketException [" + StreamType + "] in StreamReader.ProcessStreamRequest:\n" + e.Message + " (SocketErrorCode=" + e.SocketErrorCode + ")\n" + e.StackTrace);
                }
                catch (IOException e)
                {
                    Logger.WriteEntry(DateTime.Now + ": IOException in [" + StreamType + "] StreamReader.ProcessStreamRequest:\n" + e.Message + "\n" + e.StackTrace);
                }
                catch (Exception e)
                {
                    Logger.WriteEntry(DateTime.Now + ": Exception in [" + StreamType + "] StreamReader.ProcessStreamRequest:\n" + e.Message + "\n" + e.StackTrace);
                    // Rethrown so that the calling reader's own catch block ends that client
                    // session.
                    throw;//giving this exception to VideoStreamReader.Read()
                }
            }

            /// <summary>
            /// Copies whichever eyes the device supplied out of unmanaged memory, then delegates to
            /// the snapshot overload.
            /// </summary>
            private static byte[] BuildFrameResponse(Guid requestId, CMI_IMAGE_INFO imageInfo, String serialNumber, WhichEye bp)
            {
                ImageInfo2 ii2 = new ImageInfo2();
                // A zero pointer means the device did not supply that eye, so that side stays
                // null.
                if (imageInfo.leftImage != IntPtr.Zero)
                    ii2.L = ImageInfo.GetL(imageInfo);
                if (imageInfo.rightImage != IntPtr.Zero)
                    ii2.R = ImageInfo.GetR(imageInfo);
                return BuildFrameResponse(requestId, ii2, serialNumber, bp);
            }

            /// <summary>
            /// Builds the ISO 19794-6 record: a record header, then for each eye that is both
            /// present and requested a subtype header, an image header and the raw pixels, all
            /// wrapped in a BER sequence that carries the request id.
            /// </summary>
            private static byte[] BuildFrameResponse(Guid requestId, ImageInfo2 ii2, String serialNumber, WhichEye bp)
            {
                var hasImgL = ii2.L != null;
                var hasImgR = ii2.R != null;
                // An image is emitted only if it exists and its eye is in bp, so an image of an
                // unrequested eye is never sent.
                var hasImg = (hasImgL ? WhichEye.LeftIris : WhichEye.None) | (hasImgR ? WhichEye.RightIris : WhichEye.None);
                hasImg &= bp;

                // The lookup counts the set bits of a two-bit bp: 0 gives 0 eyes, 1 or 2 give 1,
                // and 3 gives 2; any other value throws IndexOutOfRangeException.
                var nEyes = (byte)new[] { 0, 1, 1, 2 }[(int)bp];
                // Dimensions come from the left image if present, otherwise from the right, and
                // the same size is used for both eyes' image blocks.
                var irisWidth = (ushort)(hasImgL ? ii2.L.Width : hasImgR ? ii2.R.Width : 0);
                var irisHeight = (ushort)(hasImgL ? ii2.L.Height : hasImgR ? ii2.R.Height : 0);
                var irisRadius = (ushort)(hasImgL ? ii2.L.IrisRadius : hasImgR ? ii2.R.IrisRadius : 0);
                // The record header carries a diameter, so the radius is doubled; both values are
                // truncated to ushort.
                irisRadius *= 2;
                var imageSize = irisWidth * irisHeight;
                // The record length is based on the eye count of bp. For example, two eyes at 640
                // by 480 give imageSize 307200 and a length of the record header plus twice the
                // sum of both eye headers and 307200.
                var len = sizeIirRecordHeader + (sizeIirSubtypeHeader + sizeIirImageHeader + imageSize) * nEyes;

                // Each eye holds one image; both image headers share the same length and fixed
                // quality and rotation settings.
                var lsh = new IirSubtypeHeader { Subtype = EYE_LEFT, NumberOfImages = 1 };

                var lih = new IirImageHeader
                {
                    ImageLength = imageSize,
                    ImageNumber = 1,
                    Quality = 99,
                    Rotation = ROT_ANGLE_UNDEF,
                    RotationUncertainty = ROT_UNCERTAIN_UNDEF,
                };

                var rsh = new IirSubtypeHeader { Subtype = EYE_RIGHT, NumberOfImages = 1 };

                var rih = new IirImageHeader
                {
                    ImageLength = imageSize,
                    ImageNumber = 1,
                    Quality = 99,
                    Rotation = ROT_ANGLE_UNDEF,
                    RotationUncertainty = ROT_UNCERTAIN_UNDEF,
                };

                var hdr = new IirRecordHeader
                {
                    FormatId = "IIR",
                    FormatVersion = "010",
                    RecordLength = len,
                    CaptureDeviceId = CAPTURE_DEVICE_UNDEF,

                    NumEyes = nEyes,
                    IrisProperties = SCAN_TYPE_PROGRESSIVE,
                    IrisDiameter = irisRadius,
                    ImageFormat = IMAGEFORMAT_MONO_RAW,
                    Width = irisWidth,
                    Height = irisHeight,
                    IntensityDepth = 8,
                    ImageTranform = TRANS_UNDEF,
                    UniqueDeviceID = "D" + serialNumber
                };

                byte[] irh = hdr.GetBytes();
                byte[] lshBytes = lsh.GetBytes();
                byte[] lihBytes = lih.GetBytes();
                byte[] rshBytes = rsh.GetBytes();
                byte[] rihBytes = rih.GetBytes();

                // The buffer is sized from RecordLength, and the offset i advances by each block's
                // fixed size as blocks are copied in, left eye before right.
                byte[] iir = new byte[hdr.RecordLength];
                int i = 0;
                irh.CopyTo(iir, i); i += sizeIirRecordHeader;

                // The left eye block always precedes the right one when both are present.
                if ((hasImg & WhichEye.LeftIris) != 0)
                {
                    lshBytes.CopyTo(iir, i); i += sizeIirSubtypeHeader;
                    lihBytes.CopyTo(iir, i); i += sizeIirImageHeader;
                    // Copies the whole managed pixel array, whose length is that eye's width times
                    // height.
                    ii2.L.Image.CopyTo(iir, i); i += imageSize;
                }

                if ((hasImg & WhichEye.RightIris) != 0)
                {
                    rshBytes.CopyTo(iir, i); i += sizeIirSubtypeHeader;
                    rihBytes.CopyTo(iir, i); i += sizeIirImageHeader;
                    ii2.R.Image.CopyTo(iir, i); i += imageSize;
                }

                // Fixed identifier of the ISO/IEC 19794-6:2005 format, placed next to the record
                // in the response.
                String entityID = "ISO_IEC_19794_6_2005";
                String handle = requestId.ToString();

                // Encodes a sequence holding the integer 1, the request id as a string, a nested
                // pair of integers 1 and 0, and a nested pair of the format identifier string and
                // the record octets.
                return BerConverter.Encode("{is{ii}{so}}",
                        new object[]{
                                        1,
                                        handle,
                                        1,
                                        0,
                                        entityID,
                                        iir
                    });
            }
        }

        /// <summary>
        /// Serves preview frames: a device event thread keeps the latest left and right snapshots,
        /// and the reader thread answers each client request with the next frame after the request
        /// arrives, until capture completes or the server is stopped.
        /// </summary>
        private class VideoStreamReader : StreamReader
        {
            private XmlServerReader srXml;
            /// <summary>
            /// Index 0 is the auto-reset preview frame signal and index 1 the manual-reset capture
            /// complete signal; WaitAny depends on this order.
            /// </summary>
            private WaitHandle[] Events = new WaitHandle[] { new AutoResetEvent(false), new ManualResetEvent(false) };
            private AutoResetEvent EventCmiPreviewFrameReady { get { return (AutoResetEvent)Events[0]; } }
            private ManualResetEvent EventCaptureComplete { get { return (ManualResetEvent)Events[1]; } }
            private CmiIris cmiIris;
            private Thread threadCmi;
            /// <summary>
            /// Shared between the device event thread, which writes L and R, and the reader thread,
            /// which reads them; the struct is a field, so the setters update it in place.
            /// </summary>
            private ImageInfo2 ii2 = new ImageInfo2();

            public VideoStreamReader(CMI_DEVICE_INFO i, CmiIris c, WhichEye b, XmlServerReader srXml) :
                base(i, b)
            {
                Logger.WriteEntry(DateTime.Now + ": VideoStreamReader.ctor");
                this.cmiIris = c;
                this.srXml = srXml;
                StreamType = "Video";
                port = DeviceManagerService.Settings.VideoPort;
            }

            /// <summary>
            /// Loops over client requests: each request waits for a preview frame or for capture
            /// completion, so the client sets the frame rate by how often it asks.
            /// </summary>
            public override void Read()
            {
                // The buffer caps one BER request at 100 bytes; longer requests throw
                // InvalidDataException and end this client session.
                byte[] bufRequestEncoded = new byte[100];
                try
                {
                    while (true)
                    {
                        // Blocks until a full request arrives; a closed client throws, which ends
                        // the loop through the catch blocks.
                        var request = ReadRequestFromStream(bufRequestEncoded); //read subscribe request from the app
                        // When both events are set, WaitAny returns the lower index, so a pending
                        // preview frame is served before the completion signal is seen.
                        int waitResult = WaitHandle.WaitAny(Events); //during init, ocupy the thread until the event comes up

                        // The capture complete event stays set because it is manual-reset, so once
                        // Stop sets it every later wait ends at once.
                        if (waitResult == 1)
                            break;
                        else
                        {
                            // Drops the request unless every requested eye already has a snapshot;
                            // the client receives no frame for that request and must ask again.
                            if (((bp & WhichEye.LeftIris) != 0 && ii2.L == null) || ((bp & WhichEye.RightIris) != 0 && ii2.R == null))
                            {
                                // Cannot deliver our request because the capture is not ready yet.. a common occurrence...
                                // We'll just drop the request, and the application can request that we stay in
                                // preview mode.
                            }
                            else
                            {
                                // Passes a copy of the struct, so the frame uses the snapshot
                                // references that are current at this moment even if the device
                                // thread replaces them.
                                ProcessStreamRequest(ii2, request.requestId);
                            }
                        }
                    }
                    Logger.WriteEntry(DateTime.Now + ": End of ReadRequestFromStream loop in VideoStreamReader.StartRead");
                }
                catch (SocketException e)
                {
                    Logger.WriteEntry(DateTime.Now + ": SocketException in VideoStreamReader.Read:\n" + e.Message + " (SocketErrorCode=" + e.SocketErrorCode + ")\n" + e.StackTrace);
                }
                catch (IOException e)
                {
                    Logger.WriteEntry(DateTime.Now + ": IOException in VideoStreamReader.Read:\n" + e.Message + "\n" + e.StackTrace);
                }
                catch (Exception e)
                {
                    Logger.WriteEntry(DateTime.Now + ": Exception in VideoStreamReader.Read:\n" + e.Message + "\n" + e.StackTrace);
                }
            }

            /// <summary>
            /// Hides the base Start; it runs because callers hold the concrete type. The capture
            /// complete event is reset first so a restarted reader does not exit at once.
            /// </summary>
            public new void Start()
            {
            	EventCaptureComplete.Reset();
                threadCmi = new Thread(ReadCmiEvents);
                threadCmi.Start();
                // The device event thread is started before the port is bound, so preview events
                // may arrive before any client connects.
                base.Start();
            }

            /// <summary>
            /// Repeatedly cancels the pending blocking ReadEvent until the device event thread has
            /// exited, because a single cancel could arrive before the thread is blocked again.
            /// </summary>
            private void StopCmiIris()
            {
                Logger.WriteEntry(DateTime.Now + ": Before threadCmi.Join() in VideoStreamReader.StopCmiIris");
                // Join with a zero timeout only polls, so the loop keeps cancelling until the
                // thread is gone; null or disposed library state during the cancel is ignored.
                do
                {
                    Logger.WriteEntry(1, DateTime.Now + ": cmiIris.CancelPendingReadEvent() in VideoStreamReader.StopCmiIris");
                    try
                    {
                        cmiIris.CancelPendingReadEvent();
                    }
                    catch (NullReferenceException) { }
                    catch (ObjectDisposedException) { }
                } while (!threadCmi.Join(0));
                Logger.WriteEntry(DateTime.Now + ": After threadCmi.Join() in VideoStreamReader.StopCmiIris");
            }

            /// <summary>
            /// Shutdown order: end the device event thread, then release the reader from WaitAny,
            /// then stop listening and join the reader thread; every exception is swallowed.
            /// </summary>
            public new void Stop()
            {
                try
                {
                    // If Abort throws, the catch below skips the rest of the shutdown.
                    threadCmi.Abort();
                    Logger.WriteEntry(DateTime.Now + ": Before StopCmiIris() in VideoStreamReader.Stop");
                    StopCmiIris();
                    Logger.WriteEntry(DateTime.Now + ": After StopCmiIris() in VideoStreamReader.Stop");
                    // Releases a reader blocked in WaitAny so that its thread can finish when
                    // base.Stop joins it.
                    EventCaptureComplete.Set();
                    Logger.WriteEntry(DateTime.Now + ":**************GC3 called in Stop");
                    Logger.WriteEntry(DateTime.Now + ":**************GC3 called");
                    // Runs last, after the reader has been released from WaitAny; StopReading then
                    // closes the client and joins the reader thread.
                    base.Stop();
                }
                catch (Exception) { }
            }

            /// <summary>
            /// True when each requested eye has a snapshot whose center coordinates and radius are
            /// not -1; eyes not in bp are ignored, so an empty mask is always detected.
            /// </summary>
            internal bool isDetected()
            {
                return ((bp & WhichEye.LeftIris) == 0 || (ii2.L != null && ii2.L.IrisCenterX != -1 && ii2.L.IrisCenterY != -1 && ii2.L.IrisRadius != -1)) &&
                       ((bp & WhichEye.RightIris) == 0 || (ii2.R != null && ii2.R.IrisCenterX != -1 && ii2.R.IrisCenterY != -1 && ii2.R.IrisRadius != -1));
            }

            /// <summary>
            /// Runs on its own thread: opens the device, starts automatic capture for bp, and
            /// handles events until final images are selected or a cancel ends the blocking read;
            /// device capture is stopped on every exit.
            /// </summary>
            public void ReadCmiEvents()
            {
                cmiIris.OpenDevice(Info);
                // Capture is started for the reduced mask, so the device is asked only for the
                // eyes the client did not mark as missing.
                cmiIris.StartCapture(BMTCaptureMode.BMT_FAST_AUTO_MODE, bp);
                // Bit set of the requested eyes for which at least one frame has arrived; it is
                // never cleared, so after every requested eye has been seen once, each later frame
                // is handled.
                WhichEye wesPrev = WhichEye.None;
                bool detectedPrev = false;
                int upsidedownPrev = 0;
                try
                {
                    while (true)
                    {
                        // A timeout of -1 waits without limit; the thread leaves this call only
                        // through an event or through the OperationCanceledException that
                        // StopCmiIris causes.
                        CMI_EVENT ev = cmiIris.ReadEvent(-1);
                        if (ev != null)
                        {
                            switch (ev.captureEventType)
                            {
                                case CaptureEventType.PREVIEW_FRAME_INFO:
                                    // Make sure we're holding a reference to the image data 
                                    // at least until the next loop.
                                    CMI_IMAGE_INFO cii = ev.imageInfo;
                                    Logger.WriteEntry(1, "0x{0,-8:x} 0x{1,-8:x} {2} {3} {4} {5} {6} {7} {8}",
                                        (int)cii.leftImage, (int)cii.rightImage, cii.isDeviceUpSideDown,
                                        cii.leftIrisCenterX, cii.leftIrisCenterY, cii.leftIrisRadius,
                                        cii.rightIrisCenterX, cii.rightIrisCenterY, cii.rightIrisRadius);
                                    // Frames with no image on either side are ignored, and the
                                    // orientation flag is not updated from them.
                                    if (cii.leftImage != IntPtr.Zero || cii.rightImage != IntPtr.Zero)
                                    {
                                        ii2.UpSideDown = cii.isDeviceUpSideDown;

                                        if (cii.leftImage != IntPtr.Zero)
                                        {
                                            // The image is copied only for requested eyes, yet the
                                            // native buffer is released either way so unrequested
                                            // frames are returned to the library too.
                                            if ((bp & WhichEye.LeftIris) != 0)
                                            {
                                                ii2.L = ImageInfo.GetL(cii);
                                                wesPrev |= WhichEye.LeftIris;
                                            }
                                            // Released after GetL has copied the pixels, because
                                            // the managed snapshot must not depend on the native
                                            // buffer.
                                            cmiIris.ReleaseBuffer(cii.leftImage);
                                        }
                                        if (cii.rightImage != IntPtr.Zero)
                                        {
                                            if ((bp & WhichEye.RightIris) != 0)
                                            {
                                                ii2.R = ImageInfo.GetR(cii);
                                                wesPrev |= WhichEye.RightIris;
                                            }
                                            cmiIris.ReleaseBuffer(cii.rightImage);
                                        }

                                        // Events and the frame signal wait until every requested
                                        // eye has produced a frame, so the reader never wakes up
                                        // for a partial pair at start.
                                        if (wesPrev == bp)
                                        {
                                            bool detected = isDetected();
                                            Logger.WriteEntry(1, "detected:                                 " + detected);
                                            // A detection event is sent only when subscribed and
                                            // only on a change; detectedPrev starts false, so the
                                            // first positive detection is reported and later
                                            // identical states are not.
                                            if ((srXml.SubscribedEventCategory & EventCategory.Detection) != 0 && detectedPrev != detected)
                                            {
                                                var req = new DeviceEventRequest()
                                                {
                                                    Detection = new Detection(detected)
                                                };
                                                srXml.SendDeviceEventRequest(req);
                                                detectedPrev = detected;
                                            }
                                            // Sent on any change of the flag from its previous
                                            // value, starting from 0; an unchanged flag sends
                                            // nothing.
                                            if ((srXml.SubscribedEventCategory & EventCategory.UserFeedback) != 0 && upsidedownPrev != ii2.UpSideDown)
                                            {
                                                var req = new DeviceEventRequest()
                                                {
                                                    UserFeedback = new UserFeedback(null, "Other", "Device is UpSideDown")
                                                };
                                                srXml.SendDeviceEventRequest(req);
                                                upsidedownPrev = ii2.UpSideDown;
                                            }
                                            
                                            // The auto-reset signal wakes at most one waiting
                                            // request; if none is waiting it stays set until the
                                            // next request consumes it.
                                            EventCmiPreviewFrameReady.Set();
                                        }
                                    }
                                    break;
                                // The selected images are handed to the capture server still as
                                // native pointers; this loop does not release them, and the
                                // capture server copies from them later when its client asks.
                                case CaptureEventType.IRIS_IMAGES_SELECTED:
                                    srXml.StartCaptureServer(ev);
                                    Logger.WriteEntry(DateTime.Now + ": IRIS_IMAGES_SELECTED in cmiIris.ReadEvent loop in VideoStreamReader.ReadCmiEvents");
                                    // Returning ends the event loop; the finally block stops
                                    // device capture while the capture server keeps running on its
                                    // own thread.
                                    return;
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // The cancellation caused by StopCmiIris is the normal way out of the blocking
                    // ReadEvent.
                    Logger.WriteEntry(DateTime.Now + ": OperationCanceledException in cmiIris.ReadEvent loop in VideoStreamReader.ReadCmiEvents");
                }
                finally
                {
                    try
                    {
                        // Errors while stopping capture are ignored so that the thread always
                        // finishes.
                        cmiIris.StopCapture();
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Serves the final capture: it announces its endpoint over the XML channel when started,
        /// then answers each connecting client's single request with the selected images.
        /// </summary>
        private class CaptureStreamReader : StreamReader
        {
            private XmlServerReader srXml;
            private CmiIris cmiIris;
            /// <summary>
            /// Holds the native image pointers from the IRIS_IMAGES_SELECTED event; they are read
            /// only when a client sends its request.
            /// </summary>
            private CMI_IMAGE_INFO imageInfo;

            public CaptureStreamReader(CMI_DEVICE_INFO i, CmiIris c, WhichEye b, CMI_IMAGE_INFO ii, XmlServerReader srx, VideoStreamReader srv) :
                base(i, b)
            {
                Logger.WriteEntry(DateTime.Now + ": CaptureStreamReader.ctor");
                this.cmiIris = c;
                this.srXml = srx;
                this.imageInfo = ii;
                StreamType = "Capture";
                port = DeviceManagerService.Settings.CapturePort;
            }

            /// <summary>
            /// Runs inside Start after Listen, so LocalEndpoint is bound; the CaptureComplete event
            /// request is recorded as pending, and the client's reply to it later stops both
            /// servers.
            /// </summary>
            public override void NotifyAboutURI()
            {
                var request = new DeviceEventRequest()
                {
                    CaptureComplete = new CaptureComplete(LocalEndpoint.ToString())
                };

                srXml.SendDeviceEventRequest(request);
            }

            /// <summary>
            /// Handles one request per connection; after this method returns, RunRead closes the
            /// client and accepts again until the server is stopped.
            /// </summary>
            public override void Read()
            {
                byte[] bufRequestEncoded = new byte[100];
                try
                {
                    // The 100-byte buffer limits the request size in the same way as on the video
                    // channel.
                    StreamRequest request = ReadRequestFromStream(bufRequestEncoded);

                    Logger.WriteEntry("0x{0,-8:x} 0x{1,-8:x}", (int)imageInfo.leftImage, (int)imageInfo.rightImage);
                    ImageInfo2 ii2 = new ImageInfo2();
                    // Copies only the eyes that are present and in the mask, so the record sent
                    // holds the same eyes that BuildFrameResponse will accept.
                    if (imageInfo.leftImage != IntPtr.Zero && (bp & WhichEye.LeftIris) != 0)
                        ii2.L = ImageInfo.GetL(imageInfo);
                    if (imageInfo.rightImage != IntPtr.Zero && (bp & WhichEye.RightIris) != 0)
                        ii2.R = ImageInfo.GetR(imageInfo);
                    // Passes a freshly built snapshot, so nothing from the preview stream is
                    // reused for the final capture.
                    ProcessStreamRequest(ii2, request.requestId);
                    // Waits 100 ms after the write before returning, which delays RunRead's close
                    // of the client by that long.
                    Thread.Sleep(100);
                    Logger.WriteEntry(DateTime.Now + ": End of ReadRequestFromStream loop in CaptureStreamReader.Read");
                    Logger.WriteEntry(DateTime.Now + ": Garbage Collector Called############## in Read");
                    Logger.WriteEntry(DateTime.Now + ": Garbage Collector Called##############");
                }
                catch (SocketException e)
                {
                    Logger.WriteEntry(DateTime.Now + ": SocketException in CaptureStreamReader.Read:\n" + e.Message + " (SocketErrorCode=" + e.SocketErrorCode + ")\n" + e.StackTrace);
                }
                catch (IOException e)
                {
                    Logger.WriteEntry(DateTime.Now + ": IOException in CaptureStreamReader.Read:\n" + e.Message + "\n" + e.StackTrace);
                }
                catch (Exception e)
                {
                    Logger.WriteEntry(DateTime.Now + ": Exception in CaptureStreamReader.Read:\n" + e.Message + "\n" + e.StackTrace);
                }
            }
        }
    }
}
