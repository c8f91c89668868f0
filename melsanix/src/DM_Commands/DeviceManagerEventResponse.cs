/*
 * XML root DeviceManagerEventResponse pairing a request id with a Return result and an optional
 * ConnectResponse element.
 */
using System;
using System.Xml.Serialization;

namespace melsanix.DM_Commands
{
    [XmlRoot("DeviceManagerEventResponse")]
    public class DeviceManagerEventResponse
    {
        [XmlAttribute]
        public Guid requestId;

        [XmlElement]
        public Return Return;

        [XmlElement]
        public ConnectResponse ConnectResponse;
    }
}
