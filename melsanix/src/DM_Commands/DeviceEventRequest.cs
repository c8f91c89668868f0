using System;
using System.Xml.Serialization;

namespace melsanix.DM_Commands
{
    /// <summary>
    /// Root of a device event; the member that is set defines the event. Each instance gets a new requestId.
    /// </summary>
    [XmlRoot("DeviceEventRequest")]
    public class DeviceEventRequest
    {
        [XmlAttribute] public Guid requestId = Guid.NewGuid();
        [XmlElement] public CaptureComplete CaptureComplete;
        [XmlElement] public Detection Detection;
        [XmlElement] public UserFeedback UserFeedback;
    }
}
