/*
 * Drives each fingerprint VDM end to end through a dm process. FingerprintVdm is an xUnit class
 * fixture: its subclass starts the VDM in-process, either the ZalteRo service through OnStart or
 * the MelvoTra console's Main on its own thread, and Linked waits until dm has seen the VDM
 * connect and announce the scanner. The generic FingerprintVdmTests holds the tests both VDMs must
 * pass, and ZalteRoTests and MelvoTraTests add their own; every test in a class shares one running
 * VDM, so tests leave it idle. Records.Read turns a returned ISO record into the few values the
 * tests compare, and Dispose stops the VDM and waits for dm to see the scanner removed.
 */
extern alias zalte;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

/// <summary>What dm's samples and frames hold.</summary>
static class Records
{
    /// <summary>An ISO 19794-4 record: its finger position, quality, width and the number of prints side by side.</summary>
    public static (int position, int quality, int width, int prints) Read(byte[] record)
    {
        // Width and height are big-endian 16-bit values at offsets 41 and 43, and the pixels start
        // at 46.
        int w = record[41] << 8 | record[42], h = record[43] << 8 | record[44], prints = 0;
        bool inPrint = false;
        // A column is dark if any pixel on its even rows is below 128; each change from a light
        // column to a dark one starts a new print, so columns light, dark, dark, light, dark count
        // 2.
        for (int x = 0; x < w; x++)
        {
            bool dark = false;
            for (int y = 0; y < h && !dark; y += 2)
                dark = record[46 + y * w + x] < 128;
            if (dark && !inPrint) prints++;
            inPrint = dark;
        }
        // The record must hold exactly the 46 header bytes and w * h pixels, with nothing after
        // them.
        Assert.Equal(w * h + 46, record.Length);
        return (record[36], record[39], w, prints);
    }
}

/// <summary>A fingerprint VDM started in-process, and dm driving it from a port after the first of Settings.ini's range.</summary>
public abstract class FingerprintVdm : IDisposable
{
    public readonly DmProcess Dm;
    /// <summary>
    /// The dm log lines matched by Linked, kept for the connection test.
    /// </summary>
    public string Connect, Arrival;

    protected FingerprintVdm(int dmPort) { Dm = new DmProcess("--port " + dmPort); }

    /// <summary>The test host, like mono-service, gives the application base no closing separator.</summary>
    static FingerprintVdm() =>
        typeof(zalte::ZalteRo.ZalteRo).GetMethod("EndBaseDirectoryWithSeparator", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

    protected void Linked()
    {
        // The Connect comes before the Arrival, so they are awaited in that order.
        Connect = Dm.Expect(@"<- client#\d+: .*<Connect .*RenbeVexVDM.*", 40).Value;
        Arrival = Dm.Expect(@"<- client#\d+: .*<Arrival vdmName=""RenbeVexVDM"".*", 40).Value;
    }

    protected abstract void Stop();

    /// <summary>
    /// Removal of the scanner's URI shows the VDM really went down; dm is disposed even if Stop or
    /// that wait fails.
    /// </summary>
    public void Dispose()
    {
        try
        {
            Stop();
            Dm.Expect("<Removal deviceURI=\"127.0.0.1:4421\"");
        }
        finally { Dm.Dispose(); }
    }
}

public class ZalteRoService : FingerprintVdm
{
    /// <summary>
    /// The service object is built directly and started without any service host.
    /// </summary>
    readonly zalte::ZalteRo.ZalteRo service = new zalte::ZalteRo.ZalteRo();

    public ZalteRoService() : base(4402)
    {
        Priv.Call(service, "OnStart", (object)new string[0]);
        Linked();
    }

    protected override void Stop() => Priv.Call(service, "OnStop");
}

public class MelvoTraConsole : FingerprintVdm
{
    /// <summary>The console's input: ReadLine waits until the test gives the line.</summary>
    class Keyboard : TextReader
    {
        public readonly ManualResetEvent Enter = new ManualResetEvent(false);
        /// <summary>
        /// Every ReadLine blocks until the test sets Enter, then gives an empty line, which is what
        /// makes Main end.
        /// </summary>
        public override string ReadLine() { Enter.WaitOne(); return ""; }
    }

    readonly Keyboard keyboard = new Keyboard();
    readonly Thread main;

    /// <summary>The console starts as on a fresh install, with no Logs folder.</summary>
    public MelvoTraConsole() : base(4403)
    {
        var logs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
        // Deleting Logs here means LogsGoToTheConsoleLogFiles sees files the console created
        // itself.
        if (Directory.Exists(logs)) Directory.Delete(logs, true);
        // Input is swapped before Main starts, so Main's ReadLine calls reach Keyboard.
        Console.SetIn(keyboard);
        // Main runs on its own thread because it blocks on the keyboard until Stop.
        main = new Thread(() => typeof(MelvoTra.CaptureGlobals).Assembly.GetType("MelvoTra.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] }));
        main.Start();
        Linked();
    }

    protected override void Stop()
    {
        keyboard.Enter.Set();
        // Gives Main 30 seconds to end after the empty line.
        Assert.True(main.Join(30000), "Main did not end after the empty line");
    }
}

/// <summary>The jobs of both fingerprint VDMs, driven from dm as the README says.</summary>
public abstract class FingerprintVdmTests<T> where T : FingerprintVdm
{
    protected readonly T vdm;
    protected FingerprintVdmTests(T vdm) { this.vdm = vdm; }

    [Fact]
    public void ConnectsAndAnnouncesTheScanner()
    {
        Assert.Contains("vdmName=\"RenbeVexVDM\"", vdm.Connect);
        Assert.Contains("deviceURI=\"127.0.0.1:4421\"", vdm.Arrival);
        Assert.Contains("serialNumber=\"GB84C-40217\"", vdm.Arrival);
    }

    [Fact]
    public void SlapsComeBackWholeWithTheirPositionAndQuality()
    {
        // Each slap with its expected finger position and number of prints; all come back with
        // quality 100 and width 1600.
        foreach (var (slap, position, prints) in new[] { ("LeftSlap", 14, 4), ("RightSlap", 13, 4), ("BothThumbs", 15, 2) })
        {
            vdm.Dm.Send("start " + slap);
            // The sample is fetched only after dm reports CaptureComplete with the sample's URI.
            vdm.Dm.Expect("<CaptureComplete sampleURI=\"127.0.0.1:4423\"");
            var record = Records.Read(vdm.Dm.Sample());
            Assert.Equal((position, 100, 1600, prints), record);
        }
    }

    [Fact]
    public void MissingFingersAreLeftOut()
    {
        // Missing fingers named after the slap are left out of the image: 4 - 1 = 3 prints, then 4
        // - 2 = 2.
        vdm.Dm.Send("start LeftSlap LeftIndex");
        Assert.Equal(3, Records.Read(vdm.Dm.Sample()).prints);
        vdm.Dm.Send("start RightSlap RightRing RightLittle");
        Assert.Equal(2, Records.Read(vdm.Dm.Sample()).prints);
    }

    /// <summary>Video frames of a capture, which then goes on until it is stopped or forced.</summary>
    void Video(string slap)
    {
        // Video is requested before the capture starts, so frames arrive while it runs.
        vdm.Dm.Send("video 500");
        vdm.Dm.Send("start " + slap);
        for (int i = 0; i < 3; i++)
            vdm.Dm.Expect(@"ISO_IEC_19794_4_2005, saved frame-\d+\.iso \(2400046 bytes\)");
    }

    [Fact]
    public void VideoStreamsUntilStopOrForceCapture()
    {
        Video("BothThumbs");
        vdm.Dm.Send("stop");
        vdm.Dm.Expect("<DeviceCommandResponse .*<Return value=\"Success\"");
        // Waits so the next StartCapture is not dropped while the stopped capture is still ending.
        Settle();
        Video("RightSlap");
        vdm.Dm.Send("force");
        vdm.Dm.Expect("<DeviceCommandResponse .*<Return value=\"Success\"");
        // The forced sample is the right slap, position 13.
        Assert.Equal(13, Records.Read(vdm.Dm.Sample()).position);
        Settle();
    }

    [Fact]
    public void AnotherClientOfTheDevicePortTakesNoRequests()
    {
        Action subscribe = () =>
        {
            vdm.Dm.Send("subscribe Detection");
            // The requestId is taken from dm's outgoing line so the response can be matched to it.
            var id = vdm.Dm.Expect(@"-> device .*<DeviceCommandRequest requestId=""([^""]+)""><Subscribe").Groups[1].Value;
            vdm.Dm.Expect("<DeviceCommandResponse requestId=\"" + id + "\"><Return value=\"Success\"");
        };
        subscribe();
        using (var other = new System.Net.Sockets.TcpClient("127.0.0.1", 4421))
        {
            // Gives the VDM time to accept the second connection before dm sends again; dm's
            // subscriptions must still be answered while it is open.
            Thread.Sleep(500);
            subscribe();
            subscribe();
        }
    }

    /// <summary>A stopped capture ends on the scanner's next frame; a StartCapture before that is dropped.</summary>
    static void Settle() => Thread.Sleep(1000);

    protected void SingleFinger(string finger, int position)
    {
        vdm.Dm.Send("start " + finger);
        var record = Records.Read(vdm.Dm.Sample());
        // A single finger comes back with quality 80 and one print, cropped well below the
        // 1600-pixel slap width.
        Assert.Equal((position, 80, 1), (record.position, record.quality, record.prints));
        Assert.True(record.width < 400);
    }
}

/// <summary>
/// IClassFixture creates one ZalteRoService for every test in this class, with its dm on port 4402.
/// </summary>
public class ZalteRoTests : FingerprintVdmTests<ZalteRoService>, IClassFixture<ZalteRoService>
{
    public ZalteRoTests(ZalteRoService vdm) : base(vdm) { }

    [Fact]
    public void SingleFingerIsSegmentedAndCropped() => SingleFinger("RightIndex", 2);

    [Fact]
    public void SubscribeIsAnswered()
    {
        vdm.Dm.Send("subscribe Detection");
        // ZalteRo's subscribe response also carries a State element.
        vdm.Dm.Expect("<DeviceCommandResponse .*<Return value=\"Success\".*<State");
    }
}

/// <summary>
/// The MelvoTra console gets its own fixture and dm on port 4403.
/// </summary>
public class MelvoTraTests : FingerprintVdmTests<MelvoTraConsole>, IClassFixture<MelvoTraConsole>
{
    public MelvoTraTests(MelvoTraConsole vdm) : base(vdm) { }

    [Fact]
    public void SingleFingerIsSegmentedAndCropped() => SingleFinger("LeftMiddle", 8);

    [Fact]
    public void TheDevicePortListensOnItsConfiguredAddressOnly() =>
        Assert.Throws<System.Net.Sockets.SocketException>(() => new System.Net.Sockets.TcpClient("127.0.0.2", 4421));

    [Fact]
    public void LogsGoToTheConsoleLogFiles()
    {
        var logs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
        Assert.Contains("<ConnectResponse", File.ReadAllText(Path.Combine(logs, "ConsoleLogFile.txt")));
        // The error log file must exist even if nothing was written to it.
        Assert.True(File.Exists(Path.Combine(logs, "ConsoleErrorLogFile.txt")));
    }
}
