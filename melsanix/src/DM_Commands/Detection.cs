/*
 * XML payload holding a single detected flag, set through the public constructor.
 */
using System.Xml.Serialization;
using System.Xml;

namespace melsanix.DM_Commands
{
    public class Detection
    {
        [XmlAttribute()] public bool detected = true;

        private Detection() { }
        public Detection(bool d){
		    detected = d;
        }
    }
}
