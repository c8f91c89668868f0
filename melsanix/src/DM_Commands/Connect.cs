/*
 * XML-serialized connect payload: an apiVersion attribute plus a default VDM element.
 */
using System.Xml.Serialization;
using System.Xml;

namespace melsanix.DM_Commands
{
    public class Connect
    {
        [XmlAttribute()] public string apiVersion = "1.0.0.0";
        [XmlElement()]
        public VDM VDM = new VDM() { };
    }
}
