/*
 * Tests the camera's device servers as the DM's client reaches them: XML command requests and
 * events on port 4411, and BER stream exchanges for video frames on 4412 and samples on 4413. Each
 * test starts a fresh service against a FakeDm, waits for the Arrival, then drains every later VDM
 * message on a background thread so the service never blocks writing to dm. Command sends one
 * DeviceCommandRequest and returns its matching response, Event waits for a DeviceEventRequest
 * with a given child, and Exchange sends one BER request and returns the ISO 19794-6 record from
 * the response. Dispose closes the device connection, then stops the service, then the FakeDm.
 */
using System;
using System.DirectoryServices.Protocols;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;
using melsanix;
using Xunit;

/// <summary>The camera's device servers, reached as the DM's client app reaches them.</summary>
public class MelsanixDeviceTests : IDisposable
{
    readonly FakeDm dm = new FakeDm();
    readonly DeviceManagerService service;
    readonly XmlPeer device;

    public MelsanixDeviceTests()
    {
        service = MelsanixServiceTests.Start(dm, out var vdm, 30);
        MelsanixServiceTests.Expect(vdm, "Arrival");
        // Reads and discards every VDM message until reading throws, which ends the thread; as a
        // background thread it cannot keep the test process alive.
        new Thread(() => { try { while (true) MelsanixServiceTests.Expect(vdm, "-"); } catch (Exception) { } }) { IsBackground = true }.Start();
        device = XmlPeer.Connect(4411);
    }

    public void Dispose()
    {
        device.Dispose();
        MelsanixServiceTests.Stop(service);
        dm.Dispose();
    }

    XElement Command(string body)
    {
        // A fresh GUID per request lets the response be matched to it.
        var id = Guid.NewGuid().ToString();
        device.Send("<DeviceCommandRequest requestId=\"" + id + "\">" + body + "</DeviceCommandRequest>");
        // Other messages are skipped until a DeviceCommandResponse arrives, and it must carry the
        // same requestId.
        var response = device.Next(x => x.Name == "DeviceCommandResponse");
        Assert.Equal(id, response.Attribute("requestId").Value);
        return response;
    }

    /// <summary>
    /// Joins the Return value and failureReason, for example "Failure
    /// InvalidRequest_CaptureNotInProgress".
    /// </summary>
    static string Result(XElement response) => response.Element("Return").Attribute("value").Value + " " + response.Element("Return").Attribute("failureReason").Value;

    XElement Event(string element)
    {
        var ev = device.Next(x => x.Name == "DeviceEventRequest" && x.Element(element) != null);
        return ev;
    }

    /// <summary>
    /// The event is acknowledged with its own requestId.
    /// </summary>
    void Acknowledge(XElement ev) =>
        device.Send("<DeviceEventResponse requestId=\"" + ev.Attribute("requestId").Value + "\"><Return value=\"Success\"/></DeviceEventResponse>");

    /// <summary>One BER stream request and the ISO record of its response.</summary>
    internal static byte[] Exchange(Stream s, byte[] request)
    {
        s.Write(request, 0, request.Length);
        // The first two bytes are the tag and the first length byte.
        var head = Read(s, 2);
        // If the length byte's top bit is set, its low 7 bits count the length bytes that follow:
        // 0x82, 0x01, 0x2C gives two bytes and a length of 300. Otherwise the byte is the length
        // itself and no more length bytes are read.
        int len = head[1], n = (len & 0x80) != 0 ? len & 0x7f : 0;
        var lenBytes = Read(s, n);
        if (n > 0) len = lenBytes.Aggregate(0, (v, b) => (v << 8) | b);
        // The decoded values are an integer, a string, two integers and then a string and an octet
        // string, so the sample format is at index 4 and the record at index 5.
        var response = BerConverter.Decode("{ia{ii}{aO}}", head.Concat(lenBytes).Concat(Read(s, len)).ToArray());
        Assert.Equal("ISO_IEC_19794_6_2005", response[4]);
        return (byte[])response[5];
    }

    /// <summary>
    /// A three-field request with a new GUID as its id; code 1 asks for a video frame and 0 for the
    /// sample.
    /// </summary>
    static byte[] Request(int code) => BerConverter.Encode("{ees}", 0, code, Guid.NewGuid().ToString());

    static byte[] Read(Stream s, int n)
    {
        var buf = new byte[n];
        // Reads until n bytes have arrived, since one Read may return fewer; a closed stream
        // before that throws, and n = 0 gives an empty array.
        for (int got = 0, r; got < n; got += r)
            if ((r = s.Read(buf, got, n - got)) == 0)
                throw new EndOfStreamException();
        return buf;
    }

    [Fact]
    public void SubscribeAnswersWithStateAndAnUnknownCategoryIsRefused()
    {
        var response = Command("<Subscribe><Event eventCategory=\"Detection\"/><Event eventCategory=\"UserFeedback\"/></Subscribe>");
        Assert.Equal("Success Success", Result(response));
        Assert.NotNull(response.Element("State"));
        // An empty Subscribe also succeeds.
        Assert.Equal("Success Success", Result(Command("<Subscribe/>")));
        device.Send("<DeviceCommandRequest requestId=\"" + Guid.NewGuid() + "\"><Subscribe><Event eventCategory=\"Bogus\"/></Subscribe></DeviceCommandRequest>");
        // An unknown category gets no response: the server closes the connection instead.
        Assert.True(device.Closed(5));
    }

    [Fact]
    public void StartCaptureGivesVideoAndASecondStartIsRefused()
    {
        var response = Command("<StartCapture biometricPosition=\"BothIris\"/>");
        Assert.Equal("Success Success", Result(response));
        Assert.Equal("127.0.0.1:4412", response.Element("Video").Attribute("videoURI").Value);
        // A second StartCapture while one is running is refused.
        Assert.Equal("Failure InvalidRequest_CaptureAlreadyInProgress", Result(Command("<StartCapture biometricPosition=\"BothIris\"/>")));
    }

    [Fact]
    public void VideoSendsFramesOfBothEyes()
    {
        Command("<StartCapture biometricPosition=\"BothIris\"/>");
        using (var video = new TcpClient("127.0.0.1", 4412))
            for (int i = 0; i < 3; i++)
            {
                var record = Exchange(video.GetStream(), Request(1));
                Assert.Equal("IIR\0", System.Text.Encoding.ASCII.GetString(record, 0, 4));
                // Byte 14 counts the eyes in the record: two for BothIris.
                Assert.Equal(2, record[14]);
                Assert.Equal(640, record[23] << 8 | record[24]);
                Assert.Equal(480, record[25] << 8 | record[26]);
            }
    }

    [Fact]
    public void DetectionAndUpsideDownAreReportedWhileSubscribed()
    {
        Command("<Subscribe><Event eventCategory=\"Detection\"/><Event eventCategory=\"UserFeedback\"/></Subscribe>");
        // While this marker file exists the device reports it is upside down; it is deleted in
        // finally so later tests see a normal device.
        File.WriteAllText(cmirisLib.UpSideDownMarker, "");
        try
        {
            Command("<StartCapture biometricPosition=\"BothIris\"/>");
            var feedback = Event("UserFeedback");
            Assert.Equal("Device is UpSideDown", feedback.Element("UserFeedback").Element("Message").Attribute("description").Value);
            // The feedback event is acknowledged before waiting for the detection event.
            Acknowledge(feedback);
            var detection = Event("Detection");
            Assert.Equal("true", detection.Element("Detection").Attribute("detected").Value);
        }
        finally { File.Delete(cmirisLib.UpSideDownMarker); }
    }

    [Fact]
    public void ForceCaptureGivesTheSampleAndNeedsACapture()
    {
        Assert.Equal("Failure InvalidRequest_CaptureNotInProgress", Result(Command("<ForceCapture/>")));
        Command("<StartCapture biometricPosition=\"BothIris\"><MissingBiometrics><MissingBiometric biometricPosition=\"LeftIris\"/></MissingBiometrics></StartCapture>");
        // Sent without Command because the test waits for the CaptureComplete event; the command's
        // response is skipped by Event.
        device.Send("<DeviceCommandRequest requestId=\"" + Guid.NewGuid() + "\"><ForceCapture/></DeviceCommandRequest>");
        var complete = Event("CaptureComplete");
        Assert.Equal("127.0.0.1:4413", complete.Element("CaptureComplete").Attribute("sampleURI").Value);
        byte[] record;
        using (var sample = new TcpClient("127.0.0.1", 4413))
            record = Exchange(sample.GetStream(), Request(0));
        Acknowledge(complete);
        // With LeftIris missing the record holds one eye, and the eye byte at 45 is 1, as in the
        // right-eye record built in FrameRecordsHoldTheRequestedEyes.
        Assert.Equal(1, record[14]);
        Assert.Equal("DCMI20-000417", System.Text.Encoding.ASCII.GetString(record, 29, 13));
        Assert.Equal(1, record[45]);
        // 45 header bytes, then 3 + 11 header bytes for the one eye, then its 640 * 480 pixels.
        Assert.Equal(45 + 3 + 11 + 640 * 480, record.Length);
    }

    [Fact]
    public void StopCaptureNeedsACapture()
    {
        Command("<StartCapture biometricPosition=\"RightIris\"/>");
        Assert.Equal("Success Success", Result(Command("<StopCapture/>")));
        // The first StopCapture ended the capture, so a second one is refused.
        Assert.Equal("Failure InvalidRequest_CaptureNotInProgress", Result(Command("<StopCapture/>")));
    }

    [Fact]
    public void ARequestWithoutACommandIsRefused()
    {
        // A request with no command element is refused.
        Assert.Equal("Failure UnableToPerformRequest", Result(Command("")));
    }

    [Fact]
    public void StreamRequestsTakeLongFormLengthsAndRefuseTooLongOnes()
    {
        Command("<StartCapture biometricPosition=\"BothIris\"/>");
        var shortForm = Request(1);
        // The same request with its one-byte length rewritten in long form: 0x81 says one length
        // byte follows, and that byte is the original length.
        var longForm = new byte[] { 0x30, 0x81 }.Concat(shortForm.Skip(1)).ToArray();
        using (var video = new TcpClient("127.0.0.1", 4412))
            Assert.Equal(2, Exchange(video.GetStream(), longForm)[14]);
        using (var closedEarly = new TcpClient("127.0.0.1", 4412))
            closedEarly.GetStream().Write(longForm, 0, 10);
        using (var tooLong = new TcpClient("127.0.0.1", 4412))
        {
            // Declares a length in four length bytes; the server closes the connection, so Read
            // returns 0 within the 5-second timeout instead of throwing.
            tooLong.GetStream().Write(new byte[] { 0x30, 0x84, 0, 0, 1, 0 }, 0, 6);
            tooLong.ReceiveTimeout = 5000;
            Assert.Equal(0, tooLong.GetStream().Read(new byte[1], 0, 1));
        }
        using (var video = new TcpClient("127.0.0.1", 4412))
            Assert.Equal(2, Exchange(video.GetStream(), shortForm)[14]);
    }

    [Fact]
    public void FrameRecordsHoldTheRequestedEyes()
    {
        // The builder is found by its parameter types on the non-public nested StreamReader type.
        var build = typeof(Device).GetNestedType("StreamReader", BindingFlags.NonPublic).GetMethod("BuildFrameResponse",
            BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(Guid), typeof(CMI_IMAGE_INFO), typeof(string), typeof(WhichEye) }, null);
        // Two 3 by 2 images, one filled with 1s and one with 2s, so each eye's pixels can be told
        // apart in the record.
        IntPtr left = Marshal.AllocHGlobal(6), right = Marshal.AllocHGlobal(6);
        Marshal.Copy(new byte[] { 1, 1, 1, 1, 1, 1 }, 0, left, 6);
        Marshal.Copy(new byte[] { 2, 2, 2, 2, 2, 2 }, 0, right, 6);
        var info = new CMI_IMAGE_INFO { leftImage = left, rightImage = right, leftWidth = 3, leftHeight = 2, rightWidth = 3, rightHeight = 2, leftIrisRadius = 5, rightIrisRadius = 5 };
        try
        {
            Func<WhichEye, byte[]> record = bp => (byte[])BerConverter.Decode("{ia{ii}{aO}}", (byte[])build.Invoke(null, new object[] { Guid.NewGuid(), info, "S1", bp }))[5];
            var both = record(WhichEye.BothIris);
            // 45 header bytes, then for each eye 3 + 11 header bytes and 6 pixels: 45 + 2 * 20 =
            // 85.
            Assert.Equal(45 + 2 * (3 + 11 + 6), both.Length);
            // The big-endian length at bytes 8 to 11 equals the record's length.
            Assert.Equal(both.Length, both[8] << 24 | both[9] << 16 | both[10] << 8 | both[11]);
            Assert.Equal(new byte[] { 2, 2, 10, 1 }, new[] { both[14], both[45], both[20], both[59] });
            // Byte 64 is the last pixel of the first eye and byte 79 the first pixel of the
            // second, so the left image comes first and the right one follows.
            Assert.Equal(new byte[] { 1, 2 }, new[] { both[64], both[45 + 20 + 14] });
            var fromIir = typeof(Device).Assembly.GetType("UidEnrollPoC.ISO19794").GetMethod("FromIir");
            // The record is pinned so its address stays fixed while FromIir reads it through a
            // pointer.
            var h = GCHandle.Alloc(both, GCHandleType.Pinned);
            try
            {
                var images = ((System.Collections.IEnumerable)fromIir.Invoke(null, new object[] { h.AddrOfPinnedObject(), both.Length }))
                    .Cast<UidEnrollPoC.IrisImage>().Select(im => new[] { im.Eye, im.Width, im.Height, im.ImageLength, Marshal.ReadByte(im.pixels) }).ToArray();
                // The parser reads back eye 2 with the left image's pixels, then eye 1 with the
                // right image's pixels, each 3 by 2 and 6 bytes long.
                Assert.Equal(new[] { new[] { 2, 3, 2, 6, 1 }, new[] { 1, 3, 2, 6, 2 } }, images);
            }
            finally { h.Free(); }
            var right1 = record(WhichEye.RightIris);
            Assert.Equal(45 + 3 + 11 + 6, right1.Length);
            // RightIris alone gives one eye with eye byte 1 and the right image's pixels.
            Assert.Equal(new byte[] { 1, 1, 2 }, new[] { right1[14], right1[45], right1[59] });
        }
        finally
        {
            // The unmanaged buffers are freed even when an assertion fails.
            Marshal.FreeHGlobal(left);
            Marshal.FreeHGlobal(right);
        }
    }
}
