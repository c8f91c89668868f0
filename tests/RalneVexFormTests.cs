/*
 * Checks the melsanix setup form without showing it. Each test reaches private handlers and
 * controls by name, feeds in port text, DM requests or a ConnectResponse, and reads back labels,
 * list items and ErrorProvider text. Service status and saving depend on files beside the test
 * binaries: melsanix.exe, its config and lock files. The tests create, move or rewrite these files
 * and put them back in finally blocks. A fresh form is built for each test and disposed after it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using ralneVex;
using ralneVex.DM_Commands;
using Xunit;

public class RalneVexFormTests : IDisposable
{
    static readonly string folder = AppDomain.CurrentDomain.BaseDirectory;
    readonly melsanixSetupForm form = new melsanixSetupForm();

    public RalneVexFormTests()
    {
        // Makes relative paths resolve to the folder that holds the test binaries and the files
        // the tests edit.
        Environment.CurrentDirectory = folder;
        // Reading Handle forces the form's window to be created without showing it.
        var handle = form.Handle;
    }

    public void Dispose() => form.Dispose();

    T Field<T>(string name) => Priv.Get<T>(form, name);

    string Validate(TextBox tb, string text)
    {
        tb.Text = text;
        var e = new CancelEventArgs();
        Priv.Call(form, "tbDMPortValidating", tb, e);
        // The error text is returned only when validation cancelled; an accepted value gives null.
        return e.Cancel ? Field<ErrorProvider>("errorProvider").GetError(tb) : null;
    }

    /// <summary>
    /// Deserializes with an empty default namespace and hands the request to ProcessRequest as if
    /// it came from the DM.
    /// </summary>
    void Receive(string xml) =>
        Priv.Call(form, "ProcessRequest", new XmlSerializer(typeof(DeviceManagerEventRequest), "").Deserialize(new StringReader(xml)));

    /// <summary>Runs a handler that ends in a message box, and closes the box.</summary>
    void ClickThroughMessageBox(string handler)
    {
        var timer = new Timer { Interval = 200 };
        // Tick runs on this thread, so it can only fire while the handler's modal loop pumps
        // messages. It closes the first open form other than the setup form and then stops the
        // timer.
        timer.Tick += (s, e) => { foreach (Form f in Application.OpenForms) if (f != form) { f.Close(); timer.Stop(); break; } };
        timer.Start();
        Priv.Call(form, handler, null, EventArgs.Empty);
    }

    [Fact]
    public void PortFieldsRefuseBadValuesAndAcceptARange()
    {
        var first = Field<TextBox>("tbFirstPort");
        // The last port is set first so the range check has 4410 to compare with: 4420 is above
        // it, 4401 is not.
        Field<TextBox>("tbLastPort").Text = "4410";
        Assert.StartsWith("Port number should be smaller than 65536", Validate(first, "65536"));
        Assert.Equal("Port number should be integer", Validate(first, "44x1"));
        Assert.Equal("The last port number should not be smaller than the first", Validate(first, "4420"));
        Assert.Null(Validate(first, "4401"));
    }

    [Fact]
    public void ArrivalsOfTheIrisVdmAreListedAndRemovalsUnlisted()
    {
        var devices = Field<ListBox>("lbDevices");
        // An Arrival carrying another VDM name is ignored. Only the iris VDM's device is listed,
        // shown as model plus serial.
        Receive("<DeviceManagerEventRequest requestId=\"" + Guid.NewGuid() + "\"><Arrival vdmName=\"Other VDM\" deviceURI=\"127.0.0.1:7000\" deviceModel=\"X\" serialNumber=\"1\"/></DeviceManagerEventRequest>");
        Assert.Equal(0, devices.Items.Count);
        Receive("<DeviceManagerEventRequest requestId=\"" + Guid.NewGuid() + "\"><Arrival vdmName=\"RenbeVex CMITech Iris\" deviceURI=\"127.0.0.1:4411\" deviceModel=\"BMT-20\" serialNumber=\"S1\"/></DeviceManagerEventRequest>");
        Assert.Equal("BMT-20 s/n: S1", devices.Items[0].ToString());
        Assert.Equal("", Field<ErrorProvider>("errorProvider").GetError(Field<Label>("lblConnectedDevices")));
        // Removal matches by deviceURI alone. With the list empty again, the label gets its error
        // back.
        Receive("<DeviceManagerEventRequest requestId=\"" + Guid.NewGuid() + "\"><Removal deviceURI=\"127.0.0.1:4411\"/></DeviceManagerEventRequest>");
        Assert.Equal(0, devices.Items.Count);
        Assert.Equal("Exactly one device should be connected", Field<ErrorProvider>("errorProvider").GetError(Field<Label>("lblConnectedDevices")));
    }

    [Fact]
    public void AnUnsupportedDmIsShownInTheDeviceList()
    {
        Priv.Call(form, "ProcessConnectCompleted", new ConnectResponse { heartBeat = 5, dmVersion = "1.0.0.0" });
        Assert.Equal("Unsupported version of DM", Field<ListBox>("lbDevices").Items[0]);
    }

    [Fact]
    public void ServiceStatusFollowsTheService()
    {
        var lockFile = Path.Combine(folder, "melsanix.lock");
        var exe = Path.Combine(folder, "melsanix.exe");
        // With no lock file the service reads as stopped. A lock file holding this test process's
        // id, a process surely alive, reads as running. Without melsanix.exe it reads as not
        // installed.
        Priv.Call(form, "UpdateServiceStatus");
        Assert.Equal("Stopped Start", Field<Label>("lblVDMStatus").Text + " " + Field<Button>("btStartStopVDM").Text);
        File.WriteAllText(lockFile, Process.GetCurrentProcess().Id.ToString());
        try
        {
            Priv.Call(form, "UpdateServiceStatus");
            Assert.Equal("Running Stop", Field<Label>("lblVDMStatus").Text + " " + Field<Button>("btStartStopVDM").Text);
        }
        finally { File.Delete(lockFile); }
        File.Move(exe, exe + ".away");
        try
        {
            Priv.Call(form, "UpdateServiceStatus");
            Assert.Equal("Not Installed", Field<Label>("lblVDMStatus").Text);
        }
        finally { File.Move(exe + ".away", exe); }
    }

    [Fact]
    public void AServiceThatFailsToStartIsGivenUp()
    {
        var broken = Path.Combine(folder, "Broken.exe");
        File.WriteAllText(broken, "not a program");
        try
        {
            // Running on a task turns a hang into a failed wait after 60 s instead of blocking the
            // test run. Broken.exe holds plain text, so it can never start.
            var start = System.Threading.Tasks.Task.Run(() => (bool)Priv.Call(form, "StartService", "Broken"));
            Assert.True(start.Wait(60000), "still waiting for a service that failed to start");
            Assert.False(start.Result);
        }
        finally
        {
            File.Delete(broken);
            // Removes any lock file the start attempt left behind.
            File.Delete(Path.Combine(folder, "Broken.lock"));
        }
    }

    [Fact]
    public void SaveWritesPortsAndLoggingToTheServiceConfig()
    {
        var config = Path.Combine(folder, "melsanix.exe.config");
        var exe = Path.Combine(folder, "melsanix.exe");
        var saved = File.ReadAllText(config);
        Priv.Call(form, "ResetToSavedConfig");
        File.Move(exe, exe + ".away");
        try
        {
            Field<TextBox>("tbFirstPort").Text = "4402";
            Field<TextBox>("tbLastPort").Text = "4405";
            // Called by hand because setting Text raises no validation events.
            Priv.Call(form, "tbPortValidated", null, EventArgs.Empty);
            Field<CheckBox>("chkEnableLog").Checked = true;
            ClickThroughMessageBox("btnSave_Click");
            var written = File.ReadAllText(config);
            Assert.Matches("name=\"FirstPort\"[^>]*>\\s*<value>4402<", written);
            Assert.Matches("name=\"LastPort\"[^>]*>\\s*<value>4405<", written);
            // Enabling the log is written as LogLevel 2.
            Assert.Matches("name=\"LogLevel\"[^>]*>\\s*<value>2<", written);
            // Resetting the ports restores the range 4401 to 4410.
            Priv.Call(form, "btResetPorts_Click", null, EventArgs.Empty);
            ClickThroughMessageBox("btnSave_Click");
            written = File.ReadAllText(config);
            Assert.Matches("name=\"FirstPort\"[^>]*>\\s*<value>4401<", written);
            Assert.Matches("name=\"LastPort\"[^>]*>\\s*<value>4410<", written);
        }
        finally
        {
            File.Move(exe + ".away", exe);
            File.WriteAllText(config, saved);
        }
        // A config with no settings in it must come back from a save unchanged.
        File.WriteAllText(config, "<configuration/>");
        try
        {
            Priv.Call(form, "ResetToSavedConfig");
            ClickThroughMessageBox("btnSave_Click");
            Assert.Equal("<configuration/>", File.ReadAllText(config));
        }
        finally { File.WriteAllText(config, saved); }
    }
}
