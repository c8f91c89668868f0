/*
 * XML payload with a single eventCategory attribute, set through the one-argument public
 * constructor.
 */
using System.Xml.Serialization;
using System.Xml;

namespace melsanix.DM_Commands
{
    public class Event
    {
        [XmlAttribute()] public string eventCategory;

        private Event() { }
        public Event(string ec)
        {
            eventCategory = ec;
        }
    }
}
