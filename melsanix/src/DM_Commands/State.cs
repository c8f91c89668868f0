using System.Xml.Serialization;

namespace melsanix.DM_Commands
{
    /// <summary>
    /// Serialized as detection="true" or "false" on a State element.
    /// </summary>
    public class State
    {
        [XmlAttribute]
        public bool detection;

        // Custom ctor's:  (1) Empty ctor.  Use when consuming an existing object from xml loaded from file
        private State() { }

        // (2) "By Value" ctor.  Use when we are producing a NEW kind of message
        public State(bool d)
        {
            detection = d;
        }

    }
}
