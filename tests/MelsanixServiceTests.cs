/*
 * Runs the service's DeviceManager against a FakeDm on loopback and checks what it sends: Connect,
 * camera Arrival and Removal, Pings, a new link after unanswered pings or a power event, and
 * closing on stop. Start connects and accepts the link, Expect answers each request in turn, and
 * Stop runs OnStop and then Dispose at the end of a test. Two smaller checks cover the XML
 * writer's output and disposing an iris wrapper.
 */
using System.IO;
using System.Management;
using System.Threading;
using System.Xml.Linq;
using melsanix;
using Xunit;

public class MelsanixServiceTests
{
    /// <summary>Answers what the VDM sends until a request holding the given element arrives.</summary>
    internal static XElement Expect(XmlPeer vdm, string element, int heartBeat = 2)
    {
        // Every request met on the way is answered, and the heartBeat counts only for a Connect. A
        // null from Next means the link closed, and that fails the test.
        while (true)
        {
            var x = vdm.Next();
            Assert.NotNull(x);
            FakeDm.Answer(vdm, x, heartBeat);
            if (x.Element(element) != null)
                return x;
        }
    }

    /// <summary>Starts the service's DeviceManager as OnStart does, against the test DM.</summary>
    internal static DeviceManagerService Start(FakeDm dm, out XmlPeer vdm, int heartBeat = 2)
    {
        var service = new DeviceManagerService();
        Priv.Get<DeviceManager>(service, "dm").Connect();
        // The connection made above waits in the listener's queue until Accept takes it.
        vdm = dm.Accept();
        Assert.Equal("1.0.0.0", Expect(vdm, "Connect", heartBeat).Element("Connect").Attribute("apiVersion").Value);
        return service;
    }

    /// <summary>Stops the service as OnStop does, then disposes it, which stops its power event watcher.</summary>
    internal static void Stop(DeviceManagerService service)
    {
        Priv.Call(service, "OnStop");
        service.Dispose();
    }

    [Fact]
    public void ConnectsPingsAnnouncesTheCameraAndDisconnectsOnStop()
    {
        using (var dm = new FakeDm())
        {
            var service = Start(dm, out var vdm);
            var arrival = Expect(vdm, "Arrival").Element("Arrival");
            Assert.Equal("127.0.0.1:4411", arrival.Attribute("deviceURI").Value);
            Assert.Equal("BMT-20", arrival.Attribute("deviceModel").Value);
            Assert.Equal("CMI20-000417", arrival.Attribute("serialNumber").Value);
            Expect(vdm, "Ping");
            Expect(vdm, "Ping");
            Stop(service);
            Assert.True(vdm.Closed(5));
        }
    }

    [Fact]
    public void CameraRemovalAndReturnAreSentToTheDm()
    {
        using (var dm = new FakeDm())
        {
            var service = Start(dm, out var vdm);
            Expect(vdm, "Arrival");
            try
            {
                // An empty file at RemovedMarker has the camera reported removed. Deleting the
                // file brings the next Arrival.
                File.WriteAllText(cmirisLib.RemovedMarker, "");
                Assert.Equal("127.0.0.1:4411", Expect(vdm, "Removal").Element("Removal").Attribute("deviceURI").Value);
            }
            finally { File.Delete(cmirisLib.RemovedMarker); }
            Expect(vdm, "Arrival");
            Stop(service);
        }
    }

    [Fact]
    public void UnansweredPingsCloseTheLinkAndTheNextLinkIsKept()
    {
        using (var dm = new FakeDm())
        {
            // After Connect nothing answers the first link. With heartBeat 1 its pings go
            // unanswered, so the service must drop the link and connect again.
            var service = Start(dm, out var first, 1);
            Assert.True(first.Closed(10));
            var second = dm.Accept();
            Expect(second, "Connect", 1);
            // Every request is answered for two seconds. IsType fails on a null from Next, so the
            // second link must stay open all that time.
            for (var until = System.DateTime.Now.AddSeconds(2); System.DateTime.Now < until;)
                FakeDm.Answer(second, Assert.IsType<XElement>(second.Next()), 1);
            Stop(service);
        }
    }

    [Fact]
    public void ResumeReconnects()
    {
        using (var dm = new FakeDm())
        {
            var service = Start(dm, out var first);
            Expect(first, "Arrival");
            // Writing the marker file raises a power event. The first link must then close and a
            // new Connect follow.
            File.WriteAllText(ManagementEventWatcher.MarkerFile, "7");
            Assert.True(first.Closed(10));
            Expect(dm.Accept(), "Connect");
            Stop(service);
            // The same event after Stop must be left alone: the file still being there after 1.5 s
            // shows that no watcher took it.
            File.WriteAllText(ManagementEventWatcher.MarkerFile, "7");
            Thread.Sleep(1500);
            Assert.True(File.Exists(ManagementEventWatcher.MarkerFile), "a disposed service still takes power events");
            File.Delete(ManagementEventWatcher.MarkerFile);
        }
    }

    [Fact]
    public void MessagesKeepTextOutsideAscii()
    {
        var ms = new MemoryStream();
        using (var w = new XmlFragmentTextWriter(ms))
            w.WriteElementString("Message", "Gerät");
        // The exact text shows that no XML declaration is written and that the umlaut is kept as
        // UTF-8 rather than as a character reference.
        Assert.Equal("<Message>Gerät</Message>", System.Text.Encoding.UTF8.GetString(ms.ToArray()));
    }

    [Fact]
    public void AnIrisWrapperWithoutAHandleDisposes() => new CmiIris().Dispose();
}
