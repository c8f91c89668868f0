/*
 * XmlPeer reads a stream of top-level XML elements on a background thread into a queue, and Next
 * drains that queue within a time limit. FakeDm listens on a fixed loopback port, wraps each
 * accepted socket in an XmlPeer, and builds the Success responses the service waits for.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One XML connection: the top-level elements it receives are queued, Send writes one element.</summary>
class XmlPeer : IDisposable
{
    public readonly TcpClient Client;
    /// <summary>
    /// The reader thread marks this complete when the stream ends or fails. That is how Next tells
    /// a closed link from a quiet one.
    /// </summary>
    readonly BlockingCollection<XElement> received = new BlockingCollection<XElement>();

    public XmlPeer(TcpClient client)
    {
        Client = client;
        new Thread(() =>
        {
            try
            {
                // Fragment conformance lets one stream carry many top-level elements with no
                // single root. Any read error just ends the loop.
                using (var r = XmlReader.Create(client.GetStream(), new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment, IgnoreWhitespace = true }))
                    while (r.Read())
                        if (r.NodeType == XmlNodeType.Element)
                            received.Add(XElement.Load(r.ReadSubtree()));
            }
            catch (Exception) { }
            received.CompleteAdding();
        }) { IsBackground = true }.Start();
    }

    public static XmlPeer Connect(int port) => new XmlPeer(new TcpClient("127.0.0.1", port));

    public void Send(string xml)
    {
        var b = Encoding.UTF8.GetBytes(xml);
        Client.GetStream().Write(b, 0, b.Length);
    }

    /// <summary>The next element received, skipping those that don't match; null once the peer closed.</summary>
    public XElement Next(Func<XElement, bool> match = null, int seconds = 10)
    {
        var until = DateTime.Now.AddSeconds(seconds);
        XElement x;
        // Math.Max keeps the wait at zero or above once the deadline has passed, because TryTake
        // treats -1 as waiting forever.
        while (received.TryTake(out x, Math.Max(0, (int)(until - DateTime.Now).TotalMilliseconds)))
            if (match == null || match(x))
                return x;
        // Null comes back only after the reader has finished and the queue is empty; otherwise
        // time ran out.
        if (received.IsCompleted) return null;
        throw new TimeoutException("nothing received in " + seconds + " s");
    }

    public bool Closed(int seconds)
    {
        // A match that refuses everything drains and discards every element until the stream ends
        // or the time runs out.
        try { return Next(x => false, seconds) == null; }
        catch (TimeoutException) { return false; }
    }

    public void Dispose() => Client.Close();
}

/// <summary>A Device Manager for the tests: accepts VDM connections on 127.0.0.1:4401.</summary>
class FakeDm : IDisposable
{
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 4401);

    public FakeDm()
    {
        // ReuseAddress lets each test bind port 4401 again while sockets from an earlier test may
        // still linger.
        listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        listener.Start();
    }

    public XmlPeer Accept(int seconds = 10)
    {
        var task = listener.AcceptTcpClientAsync();
        Assert.True(task.Wait(seconds * 1000), "no VDM connected");
        return new XmlPeer(task.Result);
    }

    /// <summary>
    /// Echoes the requestId and always reports Success; a Connect also gets a ConnectResponse
    /// carrying the given heartBeat. A request without a requestId throws.
    /// </summary>
    public static void Answer(XmlPeer vdm, XElement request, int heartBeat = 1) =>
        vdm.Send("<DeviceManagerEventResponse requestId=\"" + request.Attribute("requestId").Value + "\"><Return value=\"Success\" failureReason=\"Success\"/>" +
                 (request.Element("Connect") != null ? "<ConnectResponse apiVersion=\"1.0.0.0\" vendor=\"t\" dmName=\"t\" dmVersion=\"1.0.1.0\" heartBeat=\"" + heartBeat + "\"/>" : "") +
                 "</DeviceManagerEventResponse>");

    public void Dispose() => listener.Stop();
}
