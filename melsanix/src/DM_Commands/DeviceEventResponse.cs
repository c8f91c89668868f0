/*
 * Root XML response message holding a requestId Guid attribute and a Return element.
 */
using System;
using System.Xml.Serialization;
using System.Xml;

namespace melsanix.DM_Commands {
    [XmlRoot("DeviceEventResponse")]
    public class DeviceEventResponse {
        [XmlAttribute()] public Guid requestId;
        
        [XmlElement()] public Return Return;
	}
}
