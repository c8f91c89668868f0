using System;
using System.Xml.Serialization;

namespace melsanix.DM_Commands
{
    /// <summary>
    /// The DM's answer to Connect; heartBeat is the ping period in seconds.
    /// </summary>
    public class ConnectResponse
    {
        [XmlAttribute] public String apiVersion;
        [XmlAttribute] public String dmName;
        [XmlAttribute] public String dmVersion;
        [XmlAttribute] public int heartBeat;
        [XmlAttribute] public String vendor;
    }
}
