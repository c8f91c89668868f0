/*
 * Root XML command message carrying sub-command elements, with null ones omitted on serialization,
 * and a fresh Guid requestId per instance.
 */
using System;
using System.Xml.Serialization;
using System.Xml;

namespace melsanix.DM_Commands {
	[XmlRoot("DeviceCommandRequest")]
	public class DeviceCommandRequest {
		[XmlElement()] public Subscribe Subscribe;
		[XmlElement()] public StartCapture StartCapture;
		[XmlElement()] public ForceCapture ForceCapture;
		[XmlElement()] public StopCapture StopCapture;
		[XmlAttribute()] public Guid requestId = Guid.NewGuid();
	}
}
