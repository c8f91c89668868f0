/*
 * A settings dialog that edits a port range and a log level in the settings of a separate
 * executable and starts or stops a Windows service. It also keeps a background TCP connection to a
 * device manager on localhost and lists the devices that manager reports. Load reads the saved
 * settings, starts the service-status timer and launches the connect thread. That thread scans the
 * port range, sends a Connect request, then reads XML fragments until the socket breaks, and loops
 * back to rescan. Answers and device changes reach the UI only through Invoke. Closing the client
 * from any thread forces a rescan, and FormClosing waits for the thread to finish.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using ralneVex.DM_Commands;
using System.ServiceProcess;

namespace ralneVex
{
    /// <summary>
    /// The form's own members run on the UI thread. RunConnectRead, RunConnect, RunRead,
    /// ProcessRequest and ProcessResponse run on the connect thread. The fields shared between the
    /// two are handed over with Interlocked or guarded by streamWriteLock.
    /// </summary>
    public class melsanixSetupForm : Form
    {
        /// <summary>
        /// The empty default namespace keeps the serialized request and response elements
        /// unqualified, so the element names match the literal names RunRead compares against.
        /// </summary>
        static readonly XmlSerializer DeviceManagerEventRequestSerializer = new XmlSerializer( typeof( DeviceManagerEventRequest ), "" );
        static readonly XmlSerializer DeviceManagerEventResponseSerializer = new XmlSerializer( typeof( DeviceManagerEventResponse ), "" );
        /// <summary>
        /// This points to a "log" folder beside this executable. Here it is only shown in the
        /// logging checkbox tooltip.
        /// </summary>
        static readonly string logDir = Directory.GetParent(System.Windows.Forms.Application.ExecutablePath) + @"\log";

        /// <summary>
        /// Mapping the empty prefix to the empty namespace stops the serializer from adding xsi/xsd
        /// namespace declarations to each fragment.
        /// </summary>
        static readonly XmlSerializerNamespaces ns = new XmlSerializerNamespaces( new[] { new XmlQualifiedName( "", "" ) } );

        const string defaultDevicePort = "4411";
        const string defaultVideoPort = "4412";
        const string defaultCapturePort = "4413";

        /// <summary>
        /// This is the default scan range. Ports are tried from first to last inclusive, so 4401 to
        /// 4410 gives ten connect attempts.
        /// </summary>
        const string defaultFirstPort = "4401";
        const string defaultLastPort = "4410";

        const string serviceName = "melsanix";        

        /// <summary>
        /// Entries are keyed by requestId and stay until a response with the same id arrives. Pings
        /// with no response pile up here. The ping timer adds to it while the connect thread reads
        /// and removes.
        /// </summary>
        ConcurrentDictionary<Guid, DeviceManagerEventRequest> pendingCommands = new ConcurrentDictionary<Guid, DeviceManagerEventRequest>();
        Object streamWriteLock = new Object();

        /// <summary>
        /// Ports are kept as text. They are set by ResetToSavedConfig, btResetPorts_Click and
        /// tbPortValidated, and are read by the Ports scan on the connect thread and by
        /// btnSave_Click.
        /// </summary>
        string firstPort;
        string lastPort;

        System.ComponentModel.IContainer components;
        System.Windows.Forms.Button btClose;
        System.Windows.Forms.Button btReinitialize;
        System.Windows.Forms.Button btRevertToDefaults;
        System.Windows.Forms.Button btSave;
        System.Windows.Forms.Button btStartStopVDM;
        System.Windows.Forms.CheckBox chkEnableLog;
        System.Windows.Forms.ErrorProvider errorProvider;
        System.Windows.Forms.GroupBox groupBox1;
        System.Windows.Forms.GroupBox groupBox2;
        System.Windows.Forms.Label label1;
        System.Windows.Forms.Label label2;
        System.Windows.Forms.Label label3;
        System.Windows.Forms.Label label4;
        System.Windows.Forms.ListBox lbDevices;
        System.Windows.Forms.Label lbFirstPort;
        System.Windows.Forms.Label lblConnectedDevices;
        System.Windows.Forms.Label lblDMStatus;
        System.Windows.Forms.Label lblVDMStatus;
        System.Windows.Forms.TextBox tbFirstPort;
        System.Windows.Forms.TextBox tbLastPort;
        System.Windows.Forms.Timer timerDM;
        System.Windows.Forms.Timer timerPing;
        System.Windows.Forms.ToolTip toolTip;

        /// <summary>
        /// A list entry for one reported device. The list box displays it as model and serial
        /// number.
        /// </summary>
        class Device
        {
            string modelName;
            string serialNumber;
            string URI;

            public Device( Arrival a )
            {
                URI = a.deviceURI;
                modelName = a.deviceModel;
                serialNumber = a.serialNumber;
            }
            /// <summary>
            /// This is true only when obj is a string equal to this device's URI. Another Device
            /// with the same URI is not equal, because the cast to string fails.
            /// </summary>
            override public bool Equals( Object obj )
            {
                var uriString = obj as string;
                return null != uriString && uriString == URI;
            }
            override public int GetHashCode()
            {
                return URI.GetHashCode();
            }
            override public string ToString()
            {
                return modelName + " s/n: " + serialNumber;
            }
        };

        /// <summary>
        /// Wraps the lambdas passed to Invoke so that list, label and timer changes made from the
        /// connect thread run on the UI thread.
        /// </summary>
        public delegate void DeviceChange();
        /// <summary>
        /// Holds 1 while the connect thread should keep looping and 0 to stop it. It is an int so
        /// Interlocked.Exchange can set it.
        /// </summary>
        int IsRunning;
        /// <summary>
        /// Replaced for each connection attempt. Every swap goes through Interlocked.Exchange, so
        /// only one caller of CloseClient obtains and closes a given instance.
        /// </summary>
        TcpClient client = null;
        /// <summary>
        /// Set by the connect thread for the current connection. The send methods write to it from
        /// either thread.
        /// </summary>
        Stream stream;
        Thread threadConnect;
        /// <summary>
        /// Both are reloaded by ResetToSavedConfig and on closing. btnSave_Click writes new values
        /// into sectionCS and saves through config.
        /// </summary>
        System.Configuration.Configuration config = null;
        ClientSettingsSection sectionCS = null;

        public melsanixSetupForm()
        {
            InitializeComponent();
        }

        private void btClose_Click( object sender, EventArgs e )
        {
            Close();
        }

        private void btnCancel_Click( object sender, EventArgs e )
        {
            ResetToSavedConfig();
        }

        private void btnSave_Click( object sender, EventArgs e )
        {
            try
            {
                // Settings.Get returns null for a missing key, and sectionCS is null when no
                // client settings section was found. Either case ends in the
                // NullReferenceException handled below.
                sectionCS.Settings.Get( "FirstPort" ).Value.ValueXml.InnerText = firstPort;
                sectionCS.Settings.Get("LastPort").Value.ValueXml.InnerText = lastPort;
                // "2" enables detailed logging and "1" disables it, matching the test in
                // ResetToSavedConfig.
                sectionCS.Settings.Get("LogLevel").Value.ValueXml.InnerText = chkEnableLog.Checked ? "2" : "1";
                
                SaveConfig( config, sectionCS );
            

            // The service is restarted even if it was stopped, so the saved values take effect at
            // once.
            RestartService( true );
            } 
        
            catch ( Exception ex ) when ( ex is FormatException || ex is NullReferenceException )
            { 
                MessageBox.Show(this, "Save failed", Text, MessageBoxButtons.OK, MessageBoxIcon.Error); 
                return;
            }

            MessageBox.Show(this, "Settings are saved and VDM restarted", this.Text);
        }
        /// <param name="forceStart">
        /// When true forces service start
        /// regardless of previous
        /// service state.
        /// </param>
        private void RestartService( bool forceStart )
        {
            // Nothing happens when the service is not installed.
            if ( ServiceExist( serviceName ) )
            {
                // StopService is always called first. It returns true only when it actually
                // stopped a running service, so without forceStart a stopped service stays
                // stopped.
                if(StopService(serviceName) || forceStart)
                    StartService( serviceName );
            }
        }

        private void btReinitialize_Click( object sender, EventArgs e )
        {
            
            RestartService( true );
            UpdateServiceStatus();
            // UpdateServiceStatus writes the status enum's name into this label, so "Running"
            // means ServiceControllerStatus.Running.
            if ( lblVDMStatus.Text == "Running" )
            {
                MessageBox.Show(this, "Reinitialization successful", this.Text);
            }
            else
            {
                MessageBox.Show(this, "Reinitialization failed", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btResetPorts_Click( object sender, EventArgs e )
        {
            tbFirstPort.Text = firstPort = defaultFirstPort;
            tbLastPort.Text = lastPort = defaultLastPort;
        }

        private void btStartStopVDM_Click( object sender, EventArgs e )
        {
            if ( ServiceExist( serviceName ) )
            {
                // The button text is set by UpdateServiceStatus, which enables the button only for
                // Stopped ("Start") or Running ("Stop"). The timer tick refreshes the label
                // afterwards.
                if ( btStartStopVDM.Text == "Start" )
                {
                    StartService( serviceName );
                }
                else  // Stop
                {
                    StopService( serviceName );
                }
            }
        }
        /// <summary>
        /// Closing the client breaks any blocked Connect or read on the connect thread, which then
        /// loops back and rescans the ports. Interlocked.Exchange lets the UI thread, the timer and
        /// the connect thread call this concurrently without closing one client twice.
        /// </summary>
        void CloseClient()
        {
            TcpClient c = Interlocked.Exchange(ref client, null);
            if (c != null)
                c.Close();
        }
        public void Connect()
        {
            threadConnect = new Thread( new ThreadStart( RunConnectRead ) );
            // IsRunning is set before Start so the thread's first loop test already sees 1.
            Interlocked.Exchange(ref IsRunning, 1);
            threadConnect.Start();
        }

        void deltacmiSetupForm_FormClosing(Object sender, FormClosingEventArgs e)
        {
            // Settings are reread from disk so the comparison below is against the saved values,
            // not against what the dialog last loaded.
            config = ConfigurationManager.OpenExeConfiguration("melsanix.exe");
            sectionCS = ParseSectionGroupInfo( config, "applicationSettings" );

            // && binds tighter than ||. If all three controls still match the saved values the
            // form closes without a prompt. Otherwise it closes only when the user presses OK, and
            // Cancel keeps it open. A missing key compares against its default, for example
            // "4401".
            if ( tbFirstPort.Text == GetVal(sectionCS, "FirstPort",defaultFirstPort ) &&
                 tbLastPort.Text == GetVal( sectionCS, "LastPort", defaultLastPort ) &&
                 chkEnableLog.Checked == (GetVal( sectionCS, "LogLevel", "1" ).Trim() == "2") ||
                 MessageBox.Show( this, "Exit and discard changes?", this.Text, MessageBoxButtons.OKCancel ) != DialogResult.Cancel )
            Disconnect();
            else
                e.Cancel = true;
           
        }

        private void deltacmiSetupForm_Load(Object sender, EventArgs e)
        {
            // The port fields must be loaded before Connect starts, because the connect thread
            // reads them to build its scan range.
            ResetToSavedConfig();
            UpdateServiceStatus();
            toolTip.SetToolTip( chkEnableLog, "Enable VDM logging: for debug purpose only\nLog files will be saved into:\n" + logDir );
            timerDM.Enabled = true;

            // The device warning starts on and is cleared only when exactly one device is listed.
            errorProvider.SetError( lblConnectedDevices, "Exactly one device should be connected" );
            Connect();
        }

        public void Disconnect()
        {
            // The flag is cleared first so the thread leaves its loops once the client close below
            // makes its blocking calls fail.
            Interlocked.Exchange(ref IsRunning, 0);
            CloseClient();

            // The thread calls Invoke, which needs this UI thread to pump messages. A blocking
            // Join could therefore wait forever, so messages are processed until the thread exits.
            while (!threadConnect.Join(0))
                Application.DoEvents();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        void DmConnected( int port )
        {
            lblDMStatus.Text = "Connected (" + port + ")";
            errorProvider.SetError( lblDMStatus, "" );
        }
        /// <summary>
        /// Called at the start of every connect attempt, so the list is emptied before a new device
        /// manager reports its devices again.
        /// </summary>
        void DmDisconnected()
        {
            lbDevices.Items.Clear();
            lblDMStatus.Text = "Disconnected";
            errorProvider.SetError( lblDMStatus, "Unable to connect, check configuration" );
            errorProvider.SetError( lblConnectedDevices, "Exactly one device should be connected" );
        }

        /// <summary>
        /// The value is in milliseconds. ProcessConnectCompleted passes heartBeat * 1000 - 700, for
        /// example 4300 ms for a heartBeat of 5. A heartBeat of 0 would give -700, which
        /// Timer.Interval does not accept.
        /// </summary>
        void EnablePing( int msec )
        {
            timerPing.Interval = msec;
            timerPing.Enabled = true;
        }

        string GetText(TextBox tb)
        {
            return tb.Text;
        }
        /// <summary>
        /// Returns the raw inner text of the setting's value XML. It falls back to DefVal when the
        /// section is null or has no such key.
        /// </summary>
        static string GetVal(ClientSettingsSection c, string Key, string DefVal)
        {
            if (null != c)
            {
                var s = c.Settings.Get(Key);
                if ( null != s)
                     return s.Value.ValueXml.InnerText;
            }
            return DefVal;
        }
        
        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(melsanixSetupForm));
            this.timerDM = new System.Windows.Forms.Timer(this.components);
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.chkEnableLog = new System.Windows.Forms.CheckBox();
            this.btRevertToDefaults = new System.Windows.Forms.Button();
            this.tbLastPort = new System.Windows.Forms.TextBox();
            this.tbFirstPort = new System.Windows.Forms.TextBox();
            this.lbFirstPort = new System.Windows.Forms.Label();
            this.btSave = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lblDMStatus = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lblVDMStatus = new System.Windows.Forms.Label();
            this.btReinitialize = new System.Windows.Forms.Button();
            this.btStartStopVDM = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.lblConnectedDevices = new System.Windows.Forms.Label();
            this.lbDevices = new System.Windows.Forms.ListBox();
            this.btClose = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.timerPing = new System.Windows.Forms.Timer(this.components);
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // timerDM
            // 
            this.timerDM.Tick += new System.EventHandler(this.timerDM_Tick);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.chkEnableLog);
            this.groupBox1.Controls.Add(this.btRevertToDefaults);
            this.groupBox1.Controls.Add(this.tbLastPort);
            this.groupBox1.Controls.Add(this.tbFirstPort);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.lbFirstPort);
            this.groupBox1.Controls.Add(this.btSave);
            this.groupBox1.Location = new System.Drawing.Point(218, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(193, 150);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = " Configuration";
            // 
            // chkEnableLog
            // 
            this.chkEnableLog.AutoSize = true;
            this.chkEnableLog.Location = new System.Drawing.Point(9, 90);
            this.chkEnableLog.Name = "chkEnableLog";
            this.chkEnableLog.Size = new System.Drawing.Size(142, 17);
            this.chkEnableLog.TabIndex = 8;
            this.chkEnableLog.Text = "Enable Detailed Logging";
            this.chkEnableLog.UseVisualStyleBackColor = true;
            // 
            // btRevertToDefaults
            // 
            this.btRevertToDefaults.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btRevertToDefaults.Location = new System.Drawing.Point(9, 113);
            this.btRevertToDefaults.Name = "btRevertToDefaults";
            this.btRevertToDefaults.Size = new System.Drawing.Size(94, 23);
            this.btRevertToDefaults.TabIndex = 9;
            this.btRevertToDefaults.Text = "Reset to Default";
            this.toolTip.SetToolTip(this.btRevertToDefaults, "Revert the settings to factory defaults. Click save if you want to save them.");
            this.btRevertToDefaults.UseVisualStyleBackColor = true;
            this.btRevertToDefaults.Click += new System.EventHandler(this.btResetPorts_Click);
            // 
            // tbLastPort
            // 
            this.tbLastPort.Location = new System.Drawing.Point(63, 64);
            this.tbLastPort.MaxLength = 5;
            this.tbLastPort.Name = "tbLastPort";
            this.tbLastPort.Size = new System.Drawing.Size(56, 20);
            this.tbLastPort.TabIndex = 4;
            this.toolTip.SetToolTip(this.tbLastPort, "Last TCP/IP Port to look for Device Manager");
            this.tbLastPort.Validating += new System.ComponentModel.CancelEventHandler(this.tbDMPortValidating);
            this.tbLastPort.Validated += new System.EventHandler(this.tbPortValidated);
            // 
            // tbFirstPort
            // 
            this.tbFirstPort.Location = new System.Drawing.Point(63, 38);
            this.tbFirstPort.MaxLength = 5;
            this.tbFirstPort.Name = "tbFirstPort";
            this.tbFirstPort.Size = new System.Drawing.Size(56, 20);
            this.tbFirstPort.TabIndex = 3;
            this.toolTip.SetToolTip(this.tbFirstPort, "First TCP/IP Port to look for Device Manager");
            this.tbFirstPort.Validating += new System.ComponentModel.CancelEventHandler(this.tbDMPortValidating);
            this.tbFirstPort.Validated += new System.EventHandler(this.tbPortValidated);
            // 
            // lbFirstPort
            // 
            this.lbFirstPort.AutoSize = true;
            this.lbFirstPort.Location = new System.Drawing.Point(6, 19);
            this.lbFirstPort.Name = "lbFirstPort";
            this.lbFirstPort.Size = new System.Drawing.Size(113, 13);
            this.lbFirstPort.TabIndex = 8;
            this.lbFirstPort.Text = "Device Manager Ports";
            // 
            // btSave
            // 
            this.btSave.Location = new System.Drawing.Point(109, 113);
            this.btSave.Name = "btSave";
            this.btSave.Size = new System.Drawing.Size(78, 23);
            this.btSave.TabIndex = 10;
            this.btSave.Text = "Save";
            this.toolTip.SetToolTip(this.btSave, "Save the VDM settings and restart the VDM");
            this.btSave.UseVisualStyleBackColor = true;
            this.btSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.lblDMStatus);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.lblVDMStatus);
            this.groupBox2.Controls.Add(this.btReinitialize);
            this.groupBox2.Controls.Add(this.btStartStopVDM);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.lblConnectedDevices);
            this.groupBox2.Controls.Add(this.lbDevices);
            this.groupBox2.Location = new System.Drawing.Point(12, 12);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(200, 150);
            this.groupBox2.TabIndex = 2;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Status";
            // 
            // lblDMStatus
            // 
            this.lblDMStatus.AutoSize = true;
            this.lblDMStatus.Location = new System.Drawing.Point(92, 19);
            this.lblDMStatus.Name = "lblDMStatus";
            this.lblDMStatus.Size = new System.Drawing.Size(53, 13);
            this.lblDMStatus.TabIndex = 19;
            this.lblDMStatus.Text = "Unknown";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(86, 13);
            this.label1.TabIndex = 18;
            this.label1.Text = "Device Manager";
            // 
            // lblVDMStatus
            // 
            this.lblVDMStatus.AutoSize = true;
            this.lblVDMStatus.Location = new System.Drawing.Point(92, 41);
            this.lblVDMStatus.Name = "lblVDMStatus";
            this.lblVDMStatus.Size = new System.Drawing.Size(53, 13);
            this.lblVDMStatus.TabIndex = 17;
            this.lblVDMStatus.Text = "Unknown";
            // 
            // btReinitialize
            // 
            this.btReinitialize.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btReinitialize.Location = new System.Drawing.Point(90, 57);
            this.btReinitialize.Name = "btReinitialize";
            this.btReinitialize.Size = new System.Drawing.Size(75, 23);
            this.btReinitialize.TabIndex = 2;
            this.btReinitialize.Text = "Reinitialize";
            this.toolTip.SetToolTip(this.btReinitialize, "Re-initialize tha device by restarting the VDM");
            this.btReinitialize.UseVisualStyleBackColor = true;
            this.btReinitialize.Click += new System.EventHandler(this.btReinitialize_Click);
            // 
            // btStartStopVDM
            // 
            this.btStartStopVDM.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btStartStopVDM.Location = new System.Drawing.Point(9, 57);
            this.btStartStopVDM.Name = "btStartStopVDM";
            this.btStartStopVDM.Size = new System.Drawing.Size(75, 23);
            this.btStartStopVDM.TabIndex = 1;
            this.btStartStopVDM.Text = "Start";
            this.btStartStopVDM.UseVisualStyleBackColor = true;
            this.btStartStopVDM.Click += new System.EventHandler(this.btStartStopVDM_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 41);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(70, 13);
            this.label2.TabIndex = 13;
            this.label2.Text = "VDM Service";
            // 
            // lblConnectedDevices
            // 
            this.lblConnectedDevices.AutoSize = true;
            this.lblConnectedDevices.Location = new System.Drawing.Point(6, 85);
            this.lblConnectedDevices.Name = "lblConnectedDevices";
            this.lblConnectedDevices.Size = new System.Drawing.Size(101, 13);
            this.lblConnectedDevices.TabIndex = 12;
            this.lblConnectedDevices.Text = "Connected Devices";
            // 
            // lbDevices
            // 
            this.lbDevices.FormattingEnabled = true;
            this.lbDevices.Location = new System.Drawing.Point(6, 101);
            this.lbDevices.Name = "lbDevices";
            this.lbDevices.Size = new System.Drawing.Size(188, 43);
            this.lbDevices.TabIndex = 8;
            this.lbDevices.TabStop = false;
            // 
            // btClose
            // 
            this.btClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btClose.Location = new System.Drawing.Point(173, 168);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(75, 23);
            this.btClose.TabIndex = 9;
            this.btClose.Text = "Close";
            this.toolTip.SetToolTip(this.btClose, "Close this application without saving the changes");
            this.btClose.UseVisualStyleBackColor = true;
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // timerPing
            // 
            this.timerPing.Tick += new System.EventHandler(this.timerPing_Tick);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(30, 41);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(26, 13);
            this.label3.TabIndex = 8;
            this.label3.Text = "First";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(30, 67);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(27, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "Last";
            // 
            // melsanixSetupForm
            // 
            this.AcceptButton = this.btSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btClose;
            this.ClientSize = new System.Drawing.Size(423, 199);
            this.Controls.Add(this.btClose);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "deltacmiSetupForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "RenbeVex AlraTo VDM Management Tool";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.deltacmiSetupForm_FormClosing);
            this.Load += new System.EventHandler(this.deltacmiSetupForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }

       /// <summary>
       /// Returns the first ClientSettingsSection in the named group. It returns null when conf is
       /// null, the group is absent or the group has no client settings section.
       /// </summary>
       static ClientSettingsSection ParseSectionGroupInfo(Configuration conf,string sectionGroupName)
        {
            if ( null != conf )
            {
                var sections = conf.GetSectionGroup( sectionGroupName );
                if ( sections == null ) return null;
                foreach ( var section in sections.Sections )
                {
                    var clientSection = section as ClientSettingsSection;
                    if ( null != clientSection )
                        return clientSection;
                }
            }
            return null;
        }
        static ClientSettingsSection ParseSectionGroupInfo(ConfigurationUserLevel userLevel, string sectionGroupName)
        {
            return ParseSectionGroupInfo( ConfigurationManager.OpenExeConfiguration(userLevel), sectionGroupName );
        }
        /// <summary>
        /// Unlike the other overloads, this one turns a configuration load error into null.
        /// </summary>
        static ClientSettingsSection ParseSectionGroupInfo(string exePath, string sectionGroupName)
        {
            try
            {
                return ParseSectionGroupInfo( ConfigurationManager.OpenExeConfiguration( exePath ), sectionGroupName );
            }
            catch ( ConfigurationErrorsException )
            {
                return null;
            }
        }
        void ProcessConnectCompleted( ConnectResponse response )
        {
            // Pings are sent a little more often than the device manager's heartbeat period.
            // Connect happens on every new connection, so the ping timer is re-armed each time.
            EnablePing( response.heartBeat * 1000 - 700 );

            if ( ("1.0.0.0") == response.dmVersion )
            {
                UnsupportedDmConnected();
            }
        }

        /// <summary>
        /// This runs on the connect thread, and each Invoke blocks until the UI thread has applied
        /// the change.
        /// </summary>
        void ProcessRequest( DeviceManagerEventRequest request )
        {
            if ( request.Arrival != null )
            {

                // Only arrivals with this exact vdmName are listed. Other arrivals are ignored but
                // still acknowledged below.
                if (request.Arrival.vdmName == "RenbeVex CMITech Iris")
                {
                    Invoke(new DeviceChange(() =>
                    {
                        lbDevices.Items.Add(new Device(request.Arrival));
                    }));
                }
            }
            else if ( request.Removal != null )
            {
              
                    Invoke(new DeviceChange(() =>
                    {
                        // The removal passes only the URI string, and Device.Equals compares
                        // against such a string.
                        lbDevices.Items.Remove(request.Removal.deviceURI);
                    }));
                }
            // The error icon stays on until exactly one device is listed; the list and the icon
            // belong to the UI thread.
            Invoke(new DeviceChange(() => errorProvider.SetError(lblConnectedDevices, lbDevices.Items.Count == 1 ? "" : "Exactly one device should be connected")));

            // Every request is answered with Success, including ignored arrivals and requests that
            // carry neither Arrival nor Removal.
            var response = new DeviceManagerEventResponse();
            response.requestId = request.requestId;
            response.Return = new Return("Success", "Success");

            SendEventResponse(response);
        }

        /// <summary>
        /// Responses whose requestId is not pending are dropped. For example, responses to requests
        /// sent on an earlier connection are dropped after the dictionary is cleared.
        /// </summary>
        void ProcessResponse( DeviceManagerEventResponse response )
        {
            DeviceManagerEventRequest req;
            if ( pendingCommands.TryGetValue( response.requestId, out req ) )
            {
                // A failed answer closes the connection, so RunRead ends and the thread rescans.
                // The entry is still removed and a Connect answer is still processed.
                if ( response.Return.value != "Success" )
                {
                    CloseClient();
                }

                // Removing answered pings keeps the unanswered-ping count in timerPing_Tick
                // accurate.
                pendingCommands.TryRemove(response.requestId, out _);

                if(req.Connect != null)
                {
                    // The reply carries the heartbeat, and the ping timer must be configured on
                    // the UI thread.
                    Invoke(new DeviceChange(() =>
                    {
                        ProcessConnectCompleted(response.ConnectResponse);
                    }));
                }
            }
        }

        void ResetToSavedConfig()
        {
            config = ConfigurationManager.OpenExeConfiguration("melsanix.exe");
            sectionCS = ParseSectionGroupInfo(config, "applicationSettings");

            tbFirstPort.Text = firstPort = GetVal( sectionCS, "FirstPort", defaultFirstPort );
            tbLastPort.Text = lastPort = GetVal( sectionCS, "LastPort", defaultLastPort );
            // Only "2", after trimming, turns logging on. Any other value, including a missing
            // key, leaves it off.
            chkEnableLog.Checked = GetVal( sectionCS, "LogLevel", "1" ).Trim() == "2";
        }

        public Stream RunConnect()
        {
            // Ports are tried in ascending order, and the first one that accepts a connection
            // wins. If every port refuses, null is returned and the caller starts over.
            foreach ( var port in Ports )
            {
                try
                {
                    // A port whose connection is refused falls through to the next port.
                    client.Connect( "localhost", port );
                    Invoke(new DeviceChange(() => DmConnected(port)));
                    return client.GetStream();
                }
                catch ( SocketException ex )
                {
                    // A client closed under the scan (NotSocket, or Interrupted inside Connect) stops
                    // the scan without an error. Any failure other than a refused connection
                    // propagates out of the connect loop.
                    if ( ex.SocketErrorCode == SocketError.NotSocket || ex.SocketErrorCode == SocketError.Interrupted )
                        return null;
                    if ( ex.SocketErrorCode != SocketError.ConnectionRefused )
                        throw;
                }
                catch ( Exception ex ) when ( ex is NullReferenceException || ex is ObjectDisposedException )
                {
                    // The client can be closed or nulled by CloseClient on another thread during
                    // the scan. In that case the scan stops and the outer loop decides whether to
                    // retry.
                    return null;
                }
            }
            return null;
        }

        public void RunConnectRead()
        {
            // Each pass is one full connect, handshake and read cycle. When RunConnect finds
            // nothing, the loop starts a fresh scan at once.
            while ( IsRunning!=0)
            {
                Invoke(new DeviceChange(() => DmDisconnected()));
                // A closed TcpClient cannot connect again, so each attempt gets a new one.
                Interlocked.Exchange(ref client, new TcpClient());
                try
                {
                    using ( stream = RunConnect() )
                    {
                        if ( stream != null )
                        {
                            // Requests of an earlier connection will never be answered.
                            pendingCommands.Clear();
                            SendConnect();
                            // SendConnect must be called before RunRead. RunRead blocks until the
                            // connection fails or IsRunning is cleared.
                            RunRead();
                        }
                    }
                }
                finally
                {
                    // The client is closed even when reading ended by an exception, so the next
                    // pass starts clean.
                    CloseClient();
                }
            }
        }

        void RunRead()
        {
            try
            {
                var settings = new XmlReaderSettings();
                // The device manager sends a sequence of top-level elements with no root, which
                // requires Fragment conformance.
                settings.ConformanceLevel = ConformanceLevel.Fragment;
                settings.IgnoreWhitespace = true;

                using ( var reader = XmlReader.Create( stream, settings ) )
                {
                    // IsRunning is checked before each node, so Disconnect takes effect after the
                    // current message at the latest.
                    while ( IsRunning!=0 && reader.Read() )
                    {
                        // Disposing the subtree reader leaves the main reader at the end of that
                        // element, so the next Read moves to the following message.
                        using ( var subtree = reader.ReadSubtree() )
                        {
                            if ( reader.Name == "DeviceManagerEventResponse" ||
                                 reader.Name == "DeviceManagerEventRequest" )
                            {
                                if ( reader.Name == "DeviceManagerEventRequest" )
                                    ProcessRequest( (DeviceManagerEventRequest)
                                                    DeviceManagerEventRequestSerializer.Deserialize( subtree ) );
                                else
                                {
                                    if (reader.Name != "DeviceManagerEventResponse")
                                        throw new ArgumentException("Invalid type of command: " + reader.Name);

                                    ProcessResponse( (DeviceManagerEventResponse)
                                                     DeviceManagerEventResponseSerializer.Deserialize( subtree ) );
                                }
                            }
                            else
                            {
                                // Any other top-level element is taken to mean a device manager
                                // speaking an unsupported protocol.
                                Invoke(new DeviceChange(() => UnsupportedDmConnected()));
                            }
                        }
                    }
                }
            }
            catch ( Exception )
            {
                //probably a broken connection, fallthrough to the cleanup
            }
            finally
            {
                // Pings stop as soon as the connection is lost. They resume only after the next
                // Connect answer.
                Invoke(new DeviceChange(() => timerPing.Enabled = false));
            }
        }

        static void SaveConfig(System.Configuration.Configuration conf, ClientSettingsSection css)
        {
            // ForceSave writes the section even if the configuration system sees no change, and
            // Full mode writes every property.
            css.SectionInformation.ForceSave = true;
            conf.Save( ConfigurationSaveMode.Full );
        }

        void SendConnect()
        {
            var cmd = new DeviceManagerEventRequest();
            cmd.Connect = new Connect();
            // This is the protocol version this tool announces. ProcessConnectCompleted treats a
            // device manager reporting this same version as unsupported.
            cmd.version = "1.0.0.0";
            SendEventRequest( cmd );
        }

        /// <summary>
        /// The request is registered before writing so a fast answer can already find it. TryAdd
        /// keeps the first entry if the id is already present, and the entry stays pending even if
        /// the write fails.
        /// </summary>
        void SendEventRequest( DeviceManagerEventRequest cmd )
        {
            pendingCommands.TryAdd( cmd.requestId, cmd );
            // The ping timer on the UI thread and the connect thread both write to the same
            // stream, so each XML fragment is written whole under this lock.
            lock ( streamWriteLock )
            {
                try
                {
                    DeviceManagerEventRequestSerializer.Serialize( new XmlFragmentTextWriter( stream ), cmd, ns );
                }
                catch(IOException)
                {
                    // Only an I/O failure closes the connection. Other serialization errors are
                    // dropped silently.
                    CloseClient();
                }
                catch ( Exception )
                {
                }
            }
        }

        /// <summary>
        /// This is called only from the connect thread. Any failure closes the connection and
        /// triggers a rescan.
        /// </summary>
        void SendEventResponse(DeviceManagerEventResponse response)
        {
            lock (streamWriteLock)
            {
                try
                {
                    DeviceManagerEventResponseSerializer.Serialize(new XmlFragmentTextWriter(stream), response, ns);
                }
                catch(Exception)
                {
                    CloseClient();
                }
            }
        }

        void SendPing()
        {
            var cmd = new DeviceManagerEventRequest();
            cmd.Ping = new Ping();
            SendEventRequest( cmd );
        }

        static bool ServiceExist( string ServiceName )
        {
            // This enumerates every installed service and compares names with case-sensitive
            // string equality.
            return Array.Exists( ServiceController.GetServices(), s => s.ServiceName == ServiceName );
        }

        /// <summary>
        /// Returns true only when this call started the service and it reached Running. An absent
        /// service, one already running or start-pending, or a failed start all return false.
        /// </summary>
        static bool StartService(string ServiceName)
        {
            // see if it exists on this server first
            if (!ServiceExist(ServiceName)) 
                return false;

            // output beginning message
            using (ServiceController svc = new ServiceController(ServiceName))
            {
                Console.WriteLine(DateTime.Now.ToString() + ": The " + svc.ServiceName + " service status is currently set to {0}", svc.Status.ToString());
                if (svc.Status == ServiceControllerStatus.Running || svc.Status == ServiceControllerStatus.StartPending)
                    return false; // don't do anything if it's already running or trying to

                // start the service
                Console.WriteLine(DateTime.Now.ToString() + ": Starting the " + svc.ServiceName + " service...");
                try
                {
                    svc.Start();
                    // A service that fails during its start never reports Running, so the wait
                    // gives up after 30 seconds.
                    svc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));

                    // output the after action service status
                    Console.WriteLine(DateTime.Now.ToString() + ": The " + svc.ServiceName + " service status is now set to {0}.", svc.Status.ToString());
                    return true; // functionally successful
                }
                catch (Exception e) when (e is InvalidOperationException || e is System.ServiceProcess.TimeoutException)
                {
                    Console.WriteLine(DateTime.Now.ToString() + ": Could not start the " + svc.ServiceName + " service.");
                    return false; // not successful
                }
            }
        }

        /// <summary>
        /// Returns true only when this call stopped a running service, which RestartService relies
        /// on. The wait for Stopped has no timeout.
        /// </summary>
        static bool StopService(string ServiceName)
        {
            // see if it exists on this server first
            if (!ServiceExist(ServiceName))
                return false;
            
            // output beginning message
            using (ServiceController svc = new ServiceController(ServiceName))
            {
                Console.WriteLine(DateTime.Now.ToString() + ": The " + svc.ServiceName + " service status is currently set to {0}", svc.Status.ToString());
                if (svc.Status == ServiceControllerStatus.Stopped || svc.Status == ServiceControllerStatus.StopPending)
                    return false; // don't do anything if it's already stopped or trying to

                // stop the service
                Console.WriteLine(DateTime.Now.ToString() + ": Stopping the " + svc.ServiceName + " service...");
                try
                {
                    svc.Stop();
                    svc.WaitForStatus(ServiceControllerStatus.Stopped);
                    // Refresh reloads the status so the message below shows the state after
                    // stopping.
                    svc.Refresh();

                    // output the after action service status
                    Console.WriteLine(DateTime.Now.ToString() + ": The " + svc.ServiceName + " service status is now set to {0}.", svc.Status.ToString());
                    return true; // functionally successful
                }
                catch (InvalidOperationException)
                {
                    Console.WriteLine(DateTime.Now.ToString() + ": Could not stop the " + svc.ServiceName + " service.");
                    return false; // not successful
                }
            }
        }

        /// <summary>
        /// Yields firstPort through lastPort inclusive. lastPort is parsed again on every step, so
        /// a range change made on the UI thread during a scan takes effect at once.
        /// </summary>
        IEnumerable<int> Ports
        {
            get
            {
                for ( int p = int.Parse( firstPort ); p <= int.Parse( lastPort ); ++p )
                {
                    yield return p;
                }
            }
        }

        /// <summary>
        /// The general range check runs first. This handler then checks both boxes together, for
        /// example first 4405 and last 4401 is rejected. A non-numeric value in the other box is
        /// reported on this box as a format error.
        /// </summary>
        private void tbDMPortValidating( object sender, CancelEventArgs e )
        {
            tbPortValidating( sender, e );
            if ( !e.Cancel )
            {
                TextBox tb = sender as TextBox;
                try
                {
                    if ( int.Parse( tb.Text ) < 0 )
                        throw new InvalidDataException( "Port number should be larger than 0" );
                    if ( int.Parse( tbFirstPort.Text ) > int.Parse( tbLastPort.Text ) )
                        throw new InvalidDataException( "The last port number should not be smaller than the first" );
                    errorProvider.SetError( tb, "" );
                }
                catch ( FormatException )
                {
                    errorProvider.SetError( tb, "Port number should be integer" );
                    // Cancelling the validation keeps focus in the box, so Validated and its
                    // reconnect do not run.
                    e.Cancel = true;
                }
                catch ( InvalidDataException ex )
                {
                    errorProvider.SetError( tb, ex.Message );
                    e.Cancel = true;
                }
            }
        }
        
        /// <summary>
        /// Only valid text reaches here. The fields are replaced atomically for the connect thread,
        /// and the client is closed so the scan restarts with the new range.
        /// </summary>
        private void tbPortValidated( object sender, EventArgs e )
        {
            Interlocked.Exchange( ref firstPort, tbFirstPort.Text );
            Interlocked.Exchange( ref lastPort, tbLastPort.Text );
            CloseClient();
        }

        /// <summary>
        /// Accepts integers from 0 to 65535. For example, "70000" is rejected with the upper-limit
        /// message and "abc" with the integer message.
        /// </summary>
        private void tbPortValidating( object sender, CancelEventArgs e )
        {
            TextBox tb = sender as TextBox;
            try
            {
                int port = int.Parse( tb.Text );
                if ( port < 0 )
                    throw new ArgumentOutOfRangeException( "Port number", port, "Port number should be positive integer" );
                if ( port >= 65536 )
                    throw new ArgumentOutOfRangeException( "Port number", port, "Port number should be smaller than 65536" );
                errorProvider.SetError( tb, "" );
            }
            catch ( FormatException )
            {
                errorProvider.SetError( tb, "Port number should be integer" );
                e.Cancel = true;
            }
            catch ( ArgumentOutOfRangeException ex )
            {
                errorProvider.SetError( tb, ex.Message );
                e.Cancel = true;
            }
        }
        
        private void timerDM_Tick( object sender, EventArgs ea )
        {
            UpdateServiceStatus();
        }

        private void timerPing_Tick( object sender, EventArgs e )
        {
            // More than five unanswered pings, that is six or more, are treated as a dead
            // connection. The dictionary is cleared on each new connection, so the count restarts
            // there.
            if ( pendingCommands.Where( cmd => cmd.Value.Ping != null ).Count() > 5 )
            {
                CloseClient();
            }
            SendPing();
        }
        /// <summary>
        /// This must run on the UI thread. RunRead reaches it through Invoke.
        /// </summary>
        void UnsupportedDmConnected()
        {
            errorProvider.SetError(lblConnectedDevices, "Unsupported version of device manager.\nDevice status is unavailable.");
            lbDevices.Items.Clear();
            lbDevices.Items.Add("Unsupported version of DM");
            lbDevices.Items.Add("Cannot retrieve the device list");
        }
        private void UpdateServiceStatus()
        {
            if ( ServiceExist( serviceName ) ) 
            {
                using ( var service = new ServiceController( serviceName ) )
                {
                    var status = service.Status;
                    var statusString = status.ToString();
                    lblVDMStatus.Text = statusString;
                    // The error icon is shown for every state except Running, for example "VDM
                    // service is StopPending".
                    errorProvider.SetError( lblVDMStatus, status == ServiceControllerStatus.Running ? "" : "VDM service is " + statusString );

                    switch ( status )
                    {
                        case ServiceControllerStatus.Stopped:
                            btStartStopVDM.Text = "Start";
                            break;
                        case ServiceControllerStatus.Running:
                            btStartStopVDM.Text = "Stop";
                            break;
                        // Pending and paused states disable the button, and the early return skips
                        // the re-enable below.
                        default:
                            btStartStopVDM.Enabled = false;
                            return;
                    }

                    btStartStopVDM.Enabled = true;
                }
            }
            else
            {
                 lblVDMStatus.Text = "Not Installed";
                errorProvider.SetError( lblVDMStatus, "VDM service is not installed" );
                btStartStopVDM.Enabled = false;
            }
        }
    }
}
