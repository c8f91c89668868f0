/*
 * Root XML event message with a version attribute, optional Connect, Arrival, Removal or Ping
 * elements, and a newly generated requestId.
 */
using System;
using System.Xml.Serialization;
using System.Xml;

namespace melsanix.DM_Commands {
	[XmlRoot("DeviceManagerEventRequest")]
	public class DeviceManagerEventRequest {
		[XmlAttribute()] public string version;
		[XmlElement()] public Connect Connect;
		[XmlElement()] public Arrival Arrival;
		[XmlElement()] public Removal Removal;
		[XmlElement()] public Ping Ping;
		[XmlAttribute()] public Guid requestId = Guid.NewGuid();
	}
}
