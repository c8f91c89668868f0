using System.Xml.Serialization;

namespace melsanix.DM_Commands
{
    /// <summary>
    /// One Event element per subscribed category.
    /// </summary>
    public class Subscribe
    {
        [XmlElement]
        public Event[] Event;
    }
}
