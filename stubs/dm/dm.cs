// Stand-in for the Device Manager server that the VDMs and the management tool connect to, and for the client app
// behind it. Listens on 127.0.0.1 (port 4401, or --port N), answers every DeviceManagerEventRequest with the same
// requestId (Connect gets a ConnectResponse with --heartbeat N seconds, default 5), and passes VDM arrivals and
// removals on to connected apps (clients whose Connect holds an APP and no VDM), closing its link to a removed
// device. Commands typed on stdin drive the device of the last arrival through its deviceURI:
//   subscribe <category>...   start <biometricPosition> [missing position]...   force   stop   empty   video <n>
// (video fetches n frames of the running capture, or of the next one when none runs, until the capture completes or
// is stopped).
// Every message is printed on one line; video frames and samples are saved as frame-N.iso and sample-N.iso.
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace dm
{
    class Peer
    {
        public readonly string Name;
        public readonly NetworkStream Stream;
        public bool IsApp;
        public readonly List<string> DeviceUris = new List<string>();
        readonly TcpClient client;

        public Peer(string name, TcpClient c)
        {
            Name = name;
            client = c;
            Stream = c.GetStream();
        }

        /// <summary>Each message goes out in a single write.</summary>
        public void Send(XElement x)
        {
            var bytes = Encoding.UTF8.GetBytes(x.ToString(SaveOptions.DisableFormatting));
            lock (this)
                Stream.Write(bytes, 0, bytes.Length);
            Program.Print("-> " + Name + ": " + x.ToString(SaveOptions.DisableFormatting));
        }

        /// <summary>Reads the top-level elements that arrive, whatever the chunks, BOMs and declarations.</summary>
        public IEnumerable<XElement> Messages()
        {
            var buf = new StringBuilder();
            var chunk = new byte[65536];
            var decoder = Encoding.UTF8.GetDecoder();
            var chars = new char[65536];
            while (true)
            {
                string text;
                while ((text = Program.NextElement(buf)) != null)
                {
                    XElement x = null;
                    try { x = XElement.Parse(text); }
                    catch (Exception e) { Program.Print("!! " + Name + ": unreadable message (" + e.Message + "): " + text); }
                    if (x != null) yield return x;
                }
                int n;
                try { n = Stream.Read(chunk, 0, chunk.Length); }
                catch (Exception) { n = 0; }
                if (n == 0)
                    yield break;
                buf.Append(chars, 0, decoder.GetChars(chunk, 0, n, chars, 0));
            }
        }

        public void Close() => client.Close();
    }

    static class Program
    {
        static readonly List<Peer> peers = new List<Peer>();
        static readonly Dictionary<string, XElement> arrivals = new Dictionary<string, XElement>();
        static int heartBeat = 5, peerCount, frames, samples, videoFrames;
        static string deviceUri, videoUri, stopId;
        static Peer device;
        static TcpClient videoClient;

        public static void Print(string s)
        {
            lock (peers)
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + s);
        }

        static void Main(string[] args)
        {
            int port = 4401;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--heartbeat") heartBeat = int.Parse(args[i + 1]);
            }
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Print("dm listening on " + listener.LocalEndpoint);
            new Thread(() =>
            {
                while (true)
                {
                    var c = listener.AcceptTcpClient();
                    var peer = new Peer("client#" + Interlocked.Increment(ref peerCount), c);
                    Print("** " + peer.Name + " connected from " + c.Client.RemoteEndPoint);
                    new Thread(() => ServePeer(peer)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                try { Command(words); }
                catch (Exception e) { Print("!! " + line + ": " + e.Message); }
            }
        }

        static XElement Request(params object[] content) => new XElement("DeviceCommandRequest", new XAttribute("requestId", Guid.NewGuid()), content);

        static void Command(string[] w)
        {
            switch (w[0])
            {
                case "subscribe":
                    SendToDevice(Request(new XElement("Subscribe", w.Skip(1).Select(c => new XElement("Event", new XAttribute("eventCategory", c))))));
                    break;
                case "start":
                    var missing = w.Skip(2).Select(m => new XElement("MissingBiometric", new XAttribute("biometricPosition", m))).ToList();
                    SendToDevice(Request(new XElement("StartCapture", new XAttribute("biometricPosition", w[1]), new XAttribute("allowManualCapture", "true"),
                        new XAttribute("videoFormatId", 1), new XAttribute("sampleFormatId", 1), missing.Count > 0 ? new XElement("MissingBiometrics", missing) : null)));
                    break;
                case "force": SendToDevice(Request(new XElement("ForceCapture"))); break;
                case "stop":
                    var stop = Request(new XElement("StopCapture"));
                    stopId = (string)stop.Attribute("requestId");
                    SendToDevice(stop);
                    break;
                case "empty": SendToDevice(Request()); break;
                case "video":
                    videoFrames = w.Length > 1 ? int.Parse(w[1]) : 1;
                    if (videoUri != null)
                        StartVideo();
                    break;
                default: Print("!! unknown command " + w[0]); break;
            }
        }

        static void ServePeer(Peer peer)
        {
            lock (peers) peers.Add(peer);
            foreach (var x in peer.Messages())
            {
                Print("<- " + peer.Name + ": " + x.ToString(SaveOptions.DisableFormatting));
                if (x.Name.LocalName != "DeviceManagerEventRequest")
                    continue;
                var id = (string)x.Attribute("requestId");
                var connect = x.Element("Connect");
                var response = new XElement("DeviceManagerEventResponse", new XAttribute("requestId", id),
                    new XElement("Return", new XAttribute("value", "Success"), new XAttribute("failureReason", "Success")));
                if (connect != null)
                    response.Add(new XElement("ConnectResponse", new XAttribute("apiVersion", "1.0.0.0"), new XAttribute("vendor", "RenbeVex"),
                        new XAttribute("dmName", "dm stand-in"), new XAttribute("dmVersion", "1.0.1.0"), new XAttribute("heartBeat", heartBeat)));
                Send(peer, response);
                if (connect != null && connect.Element("APP") != null && connect.Element("VDM") == null)
                {
                    peer.IsApp = true;
                    lock (arrivals)
                        foreach (var a in arrivals.Values)
                            Send(peer, new XElement("DeviceManagerEventRequest", new XAttribute("requestId", Guid.NewGuid()), a));
                }
                var arrival = x.Element("Arrival");
                var removal = x.Element("Removal");
                if (arrival != null)
                {
                    deviceUri = (string)arrival.Attribute("deviceURI");
                    lock (arrivals) arrivals[deviceUri] = arrival;
                    peer.DeviceUris.Add(deviceUri);
                    ToApps(arrival);
                }
                else if (removal != null)
                {
                    peer.DeviceUris.Remove((string)removal.Attribute("deviceURI"));
                    Removed((string)removal.Attribute("deviceURI"));
                }
            }
            Print("** " + peer.Name + " disconnected");
            lock (peers) peers.Remove(peer);
            foreach (var uri in peer.DeviceUris)
                Removed(uri);
        }

        /// <summary>A device is gone: the apps are told, and the link to it is closed.</summary>
        static void Removed(string uri)
        {
            lock (arrivals) arrivals.Remove(uri);
            ToApps(new XElement("Removal", new XAttribute("deviceURI", uri)));
            var d = device;
            if (d != null && d.Name == "device " + uri)
                d.Close();
        }

        static void Send(Peer peer, XElement x)
        {
            try { peer.Send(x); }
            catch (Exception e) { Print("!! " + peer.Name + ": " + e.Message); }
        }

        static void ToApps(XElement change)
        {
            List<Peer> apps;
            lock (peers) apps = peers.Where(p => p.IsApp).ToList();
            foreach (var app in apps)
                Send(app, new XElement("DeviceManagerEventRequest", new XAttribute("requestId", Guid.NewGuid()), new XElement(change)));
        }

        static void SendToDevice(XElement request)
        {
            if (device == null)
            {
                if (deviceUri == null)
                    throw new InvalidOperationException("no device has arrived");
                var c = Connect(deviceUri);
                device = new Peer("device " + deviceUri, c);
                var d = device;
                new Thread(() => ServeDevice(d)) { IsBackground = true }.Start();
            }
            device.Send(request);
        }

        static TcpClient Connect(string uri)
        {
            var parts = uri.Split(':');
            return new TcpClient(parts[0], int.Parse(parts[1])) { ReceiveTimeout = 20000 };
        }

        static void ServeDevice(Peer peer)
        {
            foreach (var x in peer.Messages())
            {
                Print("<- " + peer.Name + ": " + x.ToString(SaveOptions.DisableFormatting));
                if ((string)x.Attribute("requestId") == stopId)
                    CloseVideo();
                var video = x.Element("Video");
                if (video != null)
                {
                    videoUri = (string)video.Attribute("videoURI");
                    if (videoFrames > 0)
                        StartVideo();
                }
                if (x.Name.LocalName != "DeviceEventRequest")
                    continue;
                var complete = x.Element("CaptureComplete");
                if (complete != null)
                {
                    videoUri = null;
                    CloseVideo();
                }
                if (complete != null)
                    Fetch((string)complete.Attribute("sampleURI"), 0, "sample-" + Interlocked.Increment(ref samples) + ".iso");
                Send(peer, new XElement("DeviceEventResponse", new XAttribute("requestId", (string)x.Attribute("requestId")),
                    new XElement("Return", new XAttribute("value", "Success"), new XAttribute("failureReason", "Success"))));
            }
            Print("** " + peer.Name + " disconnected");
            if (device == peer) device = null;
        }

        /// <summary>Fetches the frames asked for from the capture's video server, asking every 100 ms until they came.</summary>
        static void StartVideo()
        {
            int n = videoFrames;
            var uri = videoUri;
            videoFrames = 0;
            new Thread(() =>
            {
                try
                {
                    using (var c = videoClient = Connect(uri))
                    {
                        var s = c.GetStream();
                        int got = 0;
                        new Thread(() =>
                        {
                            try
                            {
                                for (; got < n; Thread.Sleep(100))
                                {
                                    var request = BerConverter.Encode("{ees}", 0, 1, Guid.NewGuid().ToString());
                                    s.Write(request, 0, request.Length);
                                }
                            }
                            catch (Exception) { }
                        }) { IsBackground = true }.Start();
                        for (; got < n; got++)
                            Save(ReadBer(s), "frame-" + Interlocked.Increment(ref frames) + ".iso");
                    }
                }
                catch (Exception e) { Print(videoClient == null ? "** video link closed" : "!! video: " + e.Message); }
            }) { IsBackground = true }.Start();
        }

        static void CloseVideo()
        {
            var c = videoClient;
            videoClient = null;
            c?.Close();
        }

        static void Fetch(string uri, int requestCode, string file)
        {
            try
            {
                using (var c = Connect(uri))
                    Exchange(c.GetStream(), requestCode, file);
            }
            catch (Exception e) { Print("!! sample: " + e.Message); }
        }

        /// <summary>Sends one BER stream request and saves the record of its response.</summary>
        static void Exchange(Stream s, int requestCode, string file)
        {
            var id = Guid.NewGuid().ToString();
            var request = BerConverter.Encode("{ees}", 0, requestCode, id);
            s.Write(request, 0, request.Length);
            Save(ReadBer(s), file);
        }

        static void Save(byte[] ber, string file)
        {
            var response = BerConverter.Decode("{ia{ii}{aO}}", ber);
            var record = (byte[])response[5];
            File.WriteAllBytes(file, record);
            Print("<- stream " + response[1] + ": return " + response[2] + "/" + response[3] + ", " + response[4] + ", saved " + file + " (" + record.Length + " bytes)");
        }

        static byte[] ReadBer(Stream s)
        {
            var head = ReadExactly(s, 2);
            int len = head[1], lenBytes = 0;
            byte[] more = new byte[0];
            if ((len & 0x80) != 0)
            {
                lenBytes = len & 0x7f;
                more = ReadExactly(s, lenBytes);
                len = more.Aggregate(0, (v, b) => (v << 8) | b);
            }
            return head.Concat(more).Concat(ReadExactly(s, len)).ToArray();
        }

        static byte[] ReadExactly(Stream s, int n)
        {
            var buf = new byte[n];
            for (int got = 0, r; got < n; got += r)
                if ((r = s.Read(buf, got, n - got)) == 0)
                    throw new EndOfStreamException("stream closed");
            return buf;
        }

        /// <summary>Takes the next complete top-level element from the text received so far, or null.</summary>
        public static string NextElement(StringBuilder buf)
        {
            var text = Regex.Replace(buf.ToString(), @"\uFEFF|<\?xml[^>]*\?>", "");
            int start = text.IndexOf('<');
            if (start < 0)
            {
                buf.Clear().Append(text);
                return null;
            }
            var name = Regex.Match(text.Substring(start), @"^<([\w:.-]+)").Groups[1].Value;
            int gt = text.IndexOf('>', start), end = -1;
            if (gt > 0 && text[gt - 1] == '/')
                end = gt + 1;
            else
            {
                int close = text.IndexOf("</" + name + ">", start, StringComparison.Ordinal);
                if (close >= 0) end = close + name.Length + 3;
            }
            buf.Clear().Append(end < 0 ? text : text.Substring(end));
            return end < 0 ? null : text.Substring(start, end - start);
        }
    }
}
