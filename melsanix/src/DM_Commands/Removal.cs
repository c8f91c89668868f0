using System;
using System.Xml.Serialization;

namespace melsanix.DM_Commands
{
    /// <summary>
    /// deviceURI should match the one sent in the earlier Arrival for the same device.
    /// </summary>
    public class Removal
    {
        [XmlAttribute]
        public String deviceURI;

        // Custom ctor's:  (1) Empty ctor.  Use when consuming an existing object from xml loaded from file
        private Removal() { }

        // (2) "By Value" ctor.  Use when we are producing a NEW object
        public Removal(string uri)
        {
            deviceURI = uri;
        }
    }
}
