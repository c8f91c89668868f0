using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;

using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using System.Management;

using System.Timers;
namespace melsanix
{
    /// <summary>
    /// Keeps the connection to the CMI DM and reports devices coming and going
    /// </summary>
    public class DeviceManager : Component
    {
        static XmlSerializer DeviceManagerEventRequestSerializer = new XmlSerializer(typeof(melsanix.DM_Commands.DeviceManagerEventRequest), "");
        /// <summary>
        /// A single empty prefix/namespace pair suppresses the default xsi/xsd declarations when
        /// requests and responses are serialized.
        /// </summary>
        static XmlSerializerNamespaces ns = new System.Xml.Serialization.XmlSerializerNamespaces(new XmlQualifiedName[] { new XmlQualifiedName("", "") });
        // Define an XmlSerializer for the DeviceManagerEventResponse class
        static XmlSerializer DeviceManagerEventResponseSerializer = new XmlSerializer(typeof(melsanix.DM_Commands.DeviceManagerEventResponse));

        /// <summary>
        /// Range of ports between DeviceManager service config settings firstPort and lastPort, repeated endlessly
        /// </summary>
        IEnumerable<int> Ports
        {
            get
            {
                // The port sequence never ends, so RunConnect keeps cycling FirstPort..LastPort
                // until a connect succeeds, returns null or throws. If FirstPort is greater than
                // LastPort, the inner loop yields nothing and the getter spins forever without
                // yielding.
                while (true)
                {
                    for (int port = DeviceManagerService.Settings.FirstPort; port <= DeviceManagerService.Settings.LastPort; port++)
                    {
                        yield return port;
                    }
                }
            }
        }

        #region fields

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Timer to send ping messages to CMI DM
        /// </summary>
        private System.Timers.Timer timerPing;

        /// <summary>
        /// TCP Client used to communicate with the CMI DM
        /// </summary>
        private TcpClient client;

        /// <summary>
        /// Stream used to communicate with the CMI DM
        /// </summary>
        private Stream stream;

        /// <summary>
        /// CMI DM polling thread
        /// </summary>
        private Thread threadCmiDM;

        /// <summary>
        /// CMI DM connect thread
        /// </summary>
        private Thread threadConnect;

        /// <summary>
        /// CMI API object for CMI DM interface
        /// </summary>
        private CmiIris cmiIris;

        /// <summary>
        /// Variable to indicate if CMI DM polling thread is running
        /// </summary>
        private int IsRunning = 0;

        private object connectDisconnectLock = new object();
        private object streamWriteLock = new object();

        /// <summary>
        /// Dictionary of pending requests that have been sent to CMI DM; the ping timer, the read thread and the
        /// CMI DM event thread all use it
        /// </summary>
        ConcurrentDictionary<Guid, melsanix.DM_Commands.DeviceManagerEventRequest> pendingCommands = new ConcurrentDictionary<Guid, melsanix.DM_Commands.DeviceManagerEventRequest>();

        /// <summary>
        /// ManagementEventWatcher object for watching power management events
        /// </summary>
        private ManagementEventWatcher managementEventWatcher;

        /// <summary>
        /// Collection of devices that have arrived
        /// </summary>
        private ObservableCollection<Device> devices = new ObservableCollection<Device>();
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceManager()
        {
            InitializeComponent();

            Initialize();
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceManager(IContainer container)
        {
            ///<summary>
            /// Required for Windows.Forms Class Composition Designer support
            ///</summary>
            container.Add(this);

            InitializeComponent();

            Initialize();
        }

        void Initialize()
        {
            // hook up collection change event so we can tell DM about devices coming and going
            devices.CollectionChanged += new NotifyCollectionChangedEventHandler(devices_CollectionChanged);

            // initialize power events
            InitPowerEvents();
        }

        /// <summary>
        /// Dispose of any disposable resources
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                managementEventWatcher.Stop();
                managementEventWatcher.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initialize power events objects so we can respond to power events
        /// </summary>
        public void InitPowerEvents()
        {
            // WMI delivers power events on its own thread, so PowerEventArrive runs concurrently
            // with the connect and read threads.
            WqlEventQuery q = new WqlEventQuery();
            ManagementScope scope = new ManagementScope("root\\CIMV2");


            q.EventClassName = "Win32_PowerManagementEvent";

            managementEventWatcher = new ManagementEventWatcher(scope, q);
            managementEventWatcher.EventArrived += PowerEventArrive;
            managementEventWatcher.Start();
        }

        void PowerEventArrive(object sender, EventArrivedEventArgs e)
        {
            foreach (PropertyData pd in e.NewEvent.Properties)
            {
                if ((pd != null) && (pd.Value is ushort))
                {
                    // Only ushort properties (the event type) are taken; others, such as the
                    // event's timestamp, are skipped.
                    Logger.WriteEntry("{0} {1}", pd.Value, (ushort)pd.Value);

                    switch ((ushort)pd.Value)
                    {

                        case 4:
                            // A power status change.
                            break;
                        // On resume, the old socket is assumed unusable. The whole cycle runs
                        // under connectDisconnectLock, the same lock Connect and Disconnect take
                        // (it is reentrant), so another connect or disconnect cannot interleave
                        // with it.
                        case 7:
                            // Resumed from suspend.
                            lock (connectDisconnectLock)
                            {
                                Logger.WriteEntry("On Resume: Before Disconnect()");
                                Disconnect();
                                Logger.WriteEntry("On Resume: After Disconnect()");

                                Logger.WriteEntry("On Resume: Before Connect()");
                                Connect();
                                Logger.WriteEntry("On Resume: After Connect()");
                            }

                            break;
                    }
                }
            }

        }

        /// <summary>
        /// React to collection change event; this is how we know devices of interest are coming and going
        /// </summary>
        void devices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removals are sent before arrivals, so a Replace notification reports the old device
            // gone before the new one arrives.
            if (e.OldItems != null)
            {
                foreach (Device device in e.OldItems)
                {
                    SendRemoval(device);
                }
            }

            if (e.NewItems != null)
            {
                foreach (Device device in e.NewItems)
                {
                    SendArrival(device);
                }
            }
        }

        #region internal api
        /// <summary>
        /// Connect to CMI DM
        /// </summary>
        public void Connect()
        {
            lock (connectDisconnectLock)
            {
                threadConnect = new Thread(this.RunConnectRead);
                // IsRunning must be 1 before the thread starts, otherwise RunConnectRead's while
                // test could see 0 and exit immediately.
                Interlocked.Exchange(ref this.IsRunning, 1);
                this.threadConnect.Start();
            }
        }

        /// <summary>
        /// Disconnect from CMI DM
        /// </summary>
        public void Disconnect()
        {
            lock (connectDisconnectLock)
            {
                Logger.WriteEntry(DateTime.Now.ToString() + ": DeviceManager.Disconnect");
                // Clearing IsRunning first stops RunConnectRead from looping into a new attempt.
                // Closing the client then breaks the blocking connect or read so that Join can
                // return. This order matters: joining before closing could block forever.
                Interlocked.Exchange(ref this.IsRunning, 0);
                this.StopReadDmEvents();
                this.CloseClient();
                // threadConnect is only assigned in Connect, so calling Disconnect before any
                // Connect has run fails here.
                this.threadConnect.Join();
                Logger.WriteEntry(DateTime.Now.ToString() + ": End in DeviceManager.Disconnect");

            }
        }

        /// <summary>
        /// Close our TcpClient object if it's not already null
        /// </summary>
        void CloseClient()
        {
            Logger.WriteEntry(DateTime.Now.ToString() + ": DeviceManager.CloseClient");
            // Exchanging with null makes the close happen at most once, even when Disconnect, the
            // ping timer and a failed send race to close the same client.
            var client = Interlocked.Exchange(ref this.client, null);

            if (client != null)
            {
                client.Close();
            }
        }

        /// <summary>
        /// Method to be called from threadConnect Thread
        /// </summary>
        public void RunConnectRead()
        {
            while (this.IsRunning != 0)
            {
                // Each attempt gets a fresh TcpClient, because CloseClient disposes the previous
                // one and a closed TcpClient cannot connect again. The exchange publishes it so
                // that Disconnect and the ping timer can close it from other threads.
                Interlocked.Exchange(ref this.client, new TcpClient());
                try
                {
                    // The stream is also stored in the field, so SendEventRequest writes to the
                    // same connection that RunRead reads. When RunConnect returns null, no connect
                    // is sent and the loop retries if IsRunning is still set.
                    using (Stream stream = this.stream = RunConnect())
                    {
                        if (this.stream != null)
                        {
                            // Connect is sent before reading starts, so the connect response is
                            // the first reply ProcessResponse sees. That reply starts the ping
                            // timer and the CMI event thread. Requests left from an earlier connection
                            // will never be answered, so they are dropped first.
                            this.pendingCommands.Clear();
                            SendConnect();
                            RunRead();
                        }
                    }
                }
                finally
                {
                    // The client is closed on every exit from an attempt, normal or exceptional,
                    // so a stale socket never survives into the next iteration.
                    this.CloseClient();
                }
            }
        }

        /// <summary>
        /// Method to attempt connection to CMI DM
        /// </summary>
        /// <returns>Stream connected to CMI DM</returns>
        public Stream RunConnect()
        {
            // Only ConnectionRefused moves on to the next port. A client closed by Disconnect
            // (NotSocket, Interrupted inside Connect, NullReferenceException or
            // ObjectDisposedException) gives up with null, and any other socket error propagates
            // out of RunConnectRead's try/finally and ends the connect thread.
            foreach (int port in this.Ports)
            {
                Logger.WriteEntry(DateTime.Now.ToString() + ": Trying to connect to DM on the port " + port.ToString());

                try
                {
                    this.client.Connect("localhost", port);

                    Logger.WriteEntry(DateTime.Now.ToString() + ": Connected to DM on the port " + port.ToString());

                    return this.client.GetStream();
                }
                catch (SocketException e)
                {
                    if (e.SocketErrorCode == SocketError.ConnectionRefused)
                    {
                        continue;
                    }
                    else if (e.SocketErrorCode == SocketError.NotSocket || e.SocketErrorCode == SocketError.Interrupted)
                    {
                        // no need to attempt more ports; NotSocket: {App}.xml config file not deployed correctly,
                        // Interrupted: Disconnect closed the client inside Connect
                        Logger.WriteEntry(DateTime.Now.ToString() + ": e.SocketErrorCode == SocketError." + e.SocketErrorCode + "; abandoning DeviceManager.RunConnect");
                        return null;
                    }
                    else
                    {
                        Logger.WriteEntry(DateTime.Now.ToString() + ": SocketException in DeviceManager.RunConnect:\n" + e.Message + " (SocketErrorCode=" + e.SocketErrorCode + ")\n" + e.StackTrace);
                        throw;
                    }
                }
                catch (Exception e) when (e is NullReferenceException || e is ObjectDisposedException)
                {
                    // if Service is trying to disconnect after we've tried to connect but we don't really get connected but
                    // Disconnect causes CloseClient to cause this.client.Connect to throw a NullReferenceException 
                    // or, when the client is closed before Connect, an ObjectDisposedException
                    return null;
                }
            }

            return null;
        }

        private void RunRead()
        {
            try
            {
                DM_Commands.DeviceManagerEventResponse deviceManagerEventResponse;

                // Fragment conformance lets the reader accept a stream of consecutive top-level
                // response elements rather than one document. Each element is read through its own
                // subtree reader so the serializer consumes exactly one response.
                using (XmlReader xmlReader = XmlReader.Create(stream, new XmlReaderSettings() { ConformanceLevel = ConformanceLevel.Fragment, IgnoreWhitespace = true }))
                {
                    // The loop ends when IsRunning is cleared or the peer closes the stream. A
                    // closed client surfaces here as an IOException or SocketException, which is
                    // logged rather than rethrown.
                    while (this.IsRunning != 0 && xmlReader.Read())
                    {
                        using (XmlReader subtreeReader = xmlReader.ReadSubtree())
                        {
                            deviceManagerEventResponse = (melsanix.DM_Commands.DeviceManagerEventResponse)DeviceManagerEventResponseSerializer.Deserialize(subtreeReader);

                            ProcessResponse(deviceManagerEventResponse);
                        }
                    }
                    Logger.WriteEntry(DateTime.Now.ToString() + ": End of XmlRead loop in DeviceManager.RunRun");

                }
            }
            catch (SocketException e)
            {
                Logger.WriteEntry(DateTime.Now.ToString() + ": SocketException in DeviceManager.RunRead:\n" + e.Message + " (SocketErrorCode=" + e.SocketErrorCode + ")\n" + e.StackTrace);
            }
            catch (IOException e)
            {
                Logger.WriteEntry(DateTime.Now.ToString() + ": IOException in DeviceManager.RunRead:\n" + e.Message + "\n" + e.StackTrace);
            }
            catch (Exception e)
            {
                Logger.WriteEntry(DateTime.Now.ToString() + ": Exception in DeviceManager.RunRead:\n" + e.Message + "\n" + e.StackTrace);
            }
            finally
            {
                // Pings stop whenever reading ends, so no ping is written to a dead stream. The
                // timer restarts only after the next connect is confirmed.
                this.timerPing.Stop();
                this.StopReadDmEvents();
            }
        }

        /// <summary>
        /// Ends the CMI DM event loop of this connection and waits while it disposes its devices and cmiIris
        /// </summary>
        void StopReadDmEvents()
        {
            this.cmiIris?.CancelPendingReadDMEvent();
            this.threadCmiDM?.Join();
        }

        /// <summary>
        /// Dispose of cmiIris object
        /// </summary>
        /// <returns>Our exchanged CmiIris object</returns>
        CmiIris DisposeCmiIris()
        {
            Logger.WriteEntry(DateTime.Now.ToString() + ": DeviceManager.DisposeCmiIris()");
            // Exchanging with null gives single ownership of the release to the caller. The
            // returned object, or null if it was already released, is not disposed here.
            var cmiIris = Interlocked.Exchange(ref this.cmiIris, null);
            if (cmiIris != null)
            {
                this.components.Remove(cmiIris);
            }

            return cmiIris;
        }

        /// <summary>
        /// Process response from CMI DM
        /// </summary>
        void ProcessResponse(melsanix.DM_Commands.DeviceManagerEventResponse response)
        {
            this.pendingCommands.TryGetValue(response.requestId, out var cmd);

            // Pings are not logged, to keep the heartbeat traffic out of the log.
            if (cmd?.Ping == null)
            {
                using (var writer = new StringWriter())
                {
                    DeviceManagerEventResponseSerializer.Serialize(new XmlFragmentTextWriter(writer), response, ns);
                    Logger.WriteEntry(DateTime.Now.ToString() + ":\n" + writer.ToString());
                }
                Logger.WriteEntry(DateTime.Now.ToString() + ": Response | " + response.requestId + " | " +
                    (response.Return != null ? "\n\tReturn: " + response.Return.value + "," + response.Return.failureReason : "") +
                    (response.ConnectResponse != null ? "\n\tConnectResponse: " + response.ConnectResponse.apiVersion +
                    "," + response.ConnectResponse.vendor + "," + response.ConnectResponse.dmName + "," + response.ConnectResponse.dmVersion +
                    "," + response.ConnectResponse.heartBeat : ""));
            }


            if (cmd == null)
            {
                this.CloseClient();
                return;
            }
            else if (response.Return.value != "Success")
            {
                this.CloseClient();
            }

            // The request is removed before dispatch, so a second response with the same id takes
            // the unknown-request branch above and closes the client.
            this.pendingCommands.TryRemove(response.requestId, out _);

            // look to see if it is a cmd we're interested in
            if (cmd.Connect != null)
            {
                // it is a connect command
                Logger.WriteEntry(DateTime.Now.ToString() + ": SendConnect was confirmed");
                ProcessConnectCompleted(response.ConnectResponse);
                return;
            }

            if (cmd.Ping != null)
            {
                // it is a ping command, don't log it
                return;
            }

            if (cmd.Arrival != null)
            {
                // it is an arrival command
                Logger.WriteEntry(DateTime.Now.ToString() + ": Device arrival for " + cmd.Arrival.deviceURI + " was confirmed");
                return;
            }

            if (cmd.Removal != null)
            {
                // it is an removal command
                Logger.WriteEntry(DateTime.Now.ToString() + ": Device removal for " + cmd.Removal.deviceURI + " was confirmed");
                return;
            }

        }



        /// <summary>
        /// Process confirmation of the connect command
        /// </summary>
        void ProcessConnectCompleted(melsanix.DM_Commands.ConnectResponse response)
        {
            // The ping period is derived from the heartbeat the DM reports in seconds, shortened
            // by 700 ms so a ping goes out before the DM's own heartbeat window closes. For
            // example, a heartBeat of 5 gives 5 * 1000 - 700 = 4300 ms, and a heartBeat of 1 gives
            // 300 ms.
            this.timerPing.Interval = response.heartBeat * 1000 - 700;
            this.timerPing.Start();

            // The new CmiIris is added to components, which DisposeCmiIris later removes it from.
            Interlocked.Exchange(ref this.cmiIris, new CmiIris(this.components));

            // The thread is stored only once started, so StopReadDmEvents never joins an unstarted one.
            Thread thread = new Thread(new ThreadStart(this.ReadCmiDMEvents));
            Logger.WriteEntry(DateTime.Now.ToString() + ": threadCmiDM.Start()");
            thread.Start();
            threadCmiDM = thread;
        }

        /// <summary>
        /// read cmiIris in a Thread method
        /// </summary>
        void ReadCmiDMEvents()
        {
            try
            {
                for (; ; )
                {
                    // A timeout of -1 blocks until an event arrives. The loop ends only by an
                    // exception, and OperationCanceledException is the expected way out, raised by
                    // ReadDMEvent.
                    CMI_DM_EVENT dmEvent = cmiIris.ReadDMEvent(-1);

                    if (dmEvent != null)
                    {
                        switch (dmEvent.dmEventType)
                        {
                            case DMEventType.DEVICE_ARRIVAL:
                                Logger.WriteEntry(DateTime.Now.ToString() + ": DEVICE_ARRIVAL for " + dmEvent.deviceInfo.ToString() + " in DeviceManager.ReadCmiDMEvents()");
                                // Adding to devices raises CollectionChanged, which sends the
                                // Arrival request to the DM on this thread.
                                Device d = new Device(this.components, dmEvent.deviceInfo, this.cmiIris);
                                devices.Add(d);
                                break;
                            case DMEventType.DEVICE_REMOVAL:
                                Logger.WriteEntry(DateTime.Now.ToString() + ": DEVICE_REMOVAL for " + dmEvent.deviceInfo.ToString() + " in DeviceManager.ReadCmiDMEvents()");
                                try
                                {
                                    throw new StackOverflowException();
                                }
                                catch (System.StackOverflowException e)
                                {
                                    Logger.WriteEntry(DateTime.Now.ToString() + "prkprkprk11 : " + e.Message + " in DeviceManager.ReadCmiDMEvents()");
                                }
                                try
                                {
                                    using (var device = devices.Single(x => x.Info.serialNumber == dmEvent.deviceInfo.serialNumber))
                                    {
                                        Logger.WriteEntry(DateTime.Now.ToString() + "PPPPP : DEVICE_REMOVAL for inside using (Device device" + dmEvent.deviceInfo.ToString() + " in DeviceManager.ReadCmiDMEvents()");
                                        devices.Remove(device);
                                        Logger.WriteEntry(DateTime.Now.ToString() + "PPPPP : After devices.Remove" + dmEvent.deviceInfo.ToString() + " in DeviceManager.ReadCmiDMEvents()");
                                        Thread.Sleep(100);
                                        Logger.WriteEntry(DateTime.Now.ToString() + "PPPPP : After Sleep(100);" + dmEvent.deviceInfo.ToString() + " in DeviceManager.ReadCmiDMEvents()");
                                        this.components.Remove(device);
                                        Logger.WriteEntry(DateTime.Now.ToString() + "PPPPP : components.Remove(device);" + dmEvent.deviceInfo.ToString() + " in DeviceManager.ReadCmiDMEvents()");
                                    }
                                }
                                catch (Exception e)
                                {
                                    Logger.WriteEntry(DateTime.Now.ToString() + "prkprkprk2 : " + e.Message + " in DeviceManager.ReadCmiDMEvents()");
                                }
                                break;
                        }
                    }
                }
            }
            catch (OperationCanceledException) // thrown by  cmiIris.ReadDMEvent()
            {
                Logger.WriteEntry(DateTime.Now.ToString() + ": End of cmiIris.ReadDMEvent loop in DeviceManager.ReadCmiDMEvents");
            }
            catch (COMException e)
            {
                Logger.WriteEntry(DateTime.Now.ToString() + ": COMException in DeviceManager.ReadCmiDMEvents:\n" + e.Message + " (ErrorCode=" + e.ErrorCode + ")\n" + e.StackTrace);
            }
            catch (Win32Exception e)
            {
                Logger.WriteEntry(DateTime.Now.ToString() + ": Win32Exception in DeviceManager.ReadCmiDMEvents:\n" + e.Message + " (ErrorCode=" + e.ErrorCode + ") (NativeErrorCode=" + e.NativeErrorCode + ")\n" + e.StackTrace);
            }
            catch (Exception e)
            {
                Logger.WriteEntry(DateTime.Now.ToString() + ": Exception in DeviceManager.ReadCmiDMEvents:\n" + e.Message + "\n" + e.StackTrace);
            }
            finally
            {
                Logger.WriteEntry(DateTime.Now.ToString() + ": DisposeDevices() in DeviceManager.ReadCmiDMEvents");
                DisposeDevices();
                Logger.WriteEntry(DateTime.Now.ToString() + ": DisposeCmiIris() in DeviceManager.ReadCmiDMEvents");
                DisposeCmiIris()?.Dispose();
            }
        }

        void DisposeDevices()
        {
            // Removing before Stop and Dispose means the Removal request is sent while the
            // device's Info and LocalEndpoint can still be read.
            while (devices.Count > 0)
            {
                var device = devices[0];
                devices.Remove(device);
                this.components.Remove(device);
                device.Stop();
                device.Dispose();
            }
        }

        /// <summary>
        /// Send event request to CMI DM
        /// </summary>
        void SendEventRequest(melsanix.DM_Commands.DeviceManagerEventRequest cmd)
        {
            // Every request, pings included, is recorded before sending. This is what the ping
            // timer counts and what ProcessResponse looks up by requestId.
            pendingCommands.TryAdd(cmd.requestId, cmd);

            if (cmd.Ping == null)
            {
                using (var writer = new StringWriter())
                {
                    DeviceManagerEventRequestSerializer.Serialize(new XmlFragmentTextWriter(writer), cmd, ns);
                    Logger.WriteEntry(DateTime.Now.ToString() + ":\n" + writer.ToString());
                }
            }

            bool lockTaken = false;
            try
            {
                // serialize requests so that request payloads cannot interleave
                Monitor.Enter(this.streamWriteLock, ref lockTaken);

                // The empty namespace set keeps the xmlns declarations out of the serialized
                // request.
                DeviceManagerEventRequestSerializer.Serialize(new XmlFragmentTextWriter(this.stream), cmd, ns);
            }
            catch (SocketException e)
            {
                Logger.WriteEntry(DateTime.Now.ToString() + ": SocketException in DeviceManager.SendEventRequest:\n" + e.Message + " (SocketErrorCode=" + e.SocketErrorCode + ")\n" + e.StackTrace);
            }
            catch (IOException e)
            {
                Logger.WriteEntry(DateTime.Now.ToString() + ": IOException in DeviceManager.SendEventRequest:\n" + e.Message + "\n" + e.StackTrace);

                this.CloseClient();
            }
            catch (Exception e)
            {
                Logger.WriteEntry(DateTime.Now.ToString() + ": Exception in DeviceManager.SendEventRequest:\n" + e.Message + "\n" + e.StackTrace);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.streamWriteLock);
                }
            }
        }

        /// <summary>
        /// send Connect command to CMI DM
        /// </summary>
        void SendConnect()
        {
            melsanix.DM_Commands.DeviceManagerEventRequest cmd = new melsanix.DM_Commands.DeviceManagerEventRequest();
            cmd.Connect = new melsanix.DM_Commands.Connect();

            // The protocol version is sent with the connect request only.
            cmd.version = "1.0.0.0";

            SendEventRequest(cmd);
        }
        /// <summary>
        /// send Ping command to CMI DM
        /// </summary>
        void SendPing()
        {
            melsanix.DM_Commands.DeviceManagerEventRequest cmd = new melsanix.DM_Commands.DeviceManagerEventRequest();
            cmd.Ping = new melsanix.DM_Commands.Ping();

            SendEventRequest(cmd);
        }
        /// <summary>
        /// send Arrival command to CMI DM
        /// </summary>
        void SendArrival(Device device)
        {
            Logger.WriteEntry(DateTime.Now.ToString() + ": DeviceManager.SendArrival() for : " + device.Info.ToString());

            melsanix.DM_Commands.DeviceManagerEventRequest cmd = new melsanix.DM_Commands.DeviceManagerEventRequest();
            cmd.Arrival = new melsanix.DM_Commands.Arrival(
                device.LocalEndpoint.ToString(),
                device.Info.modelName,
                device.Info.hardwareRev,
                device.Info.firmwareRev,
                device.Info.serialNumber);

            SendEventRequest(cmd);
        }

        /// <summary>
        /// send Removal command to CMI DM
        /// </summary>
        void SendRemoval(Device device)
        {
            Logger.WriteEntry(DateTime.Now.ToString() + ": DeviceManager.SendRemoval() for : " + device.Info.ToString());

            melsanix.DM_Commands.DeviceManagerEventRequest cmd = new melsanix.DM_Commands.DeviceManagerEventRequest();
            cmd.Removal = new melsanix.DM_Commands.Removal(device.LocalEndpoint.ToString());

            SendEventRequest(cmd);
        }

        /// <summary>
        /// if time interval has elapsed, send Ping command and close connection if we didn't get a response to the last ones
        /// </summary>
        void timerPing_Elapsed(object sender, ElapsedEventArgs e)
        {
            // More than five unanswered pings still in pendingCommands means the DM has stopped
            // replying. Closing the client makes the blocked read in RunRead fail, and
            // RunConnectRead then starts a fresh connection attempt while IsRunning is still 1.
            if (pendingCommands.Where<KeyValuePair<Guid, melsanix.DM_Commands.DeviceManagerEventRequest>>((cmd) => (cmd.Value.Ping != null)).Count() > 5)
            {
                CloseClient();
            }

            SendPing();
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timerPing = new System.Timers.Timer();
            ((System.ComponentModel.ISupportInitialize)(this.timerPing)).BeginInit();
            // 
            // timerPing
            // 
            this.timerPing.Elapsed += new System.Timers.ElapsedEventHandler(this.timerPing_Elapsed);
            ((System.ComponentModel.ISupportInitialize)(this.timerPing)).EndInit();

        }

        #endregion
    }
}
