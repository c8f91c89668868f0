using System;
using System.Xml.Serialization;

namespace melsanix.DM_Commands
{
    /// <summary>
    /// The private parameterless constructor remains visible to XmlSerializer for deserialization.
    /// </summary>
    public class Video
    {
        [XmlAttribute]
        public String videoURI;

        // Custom ctor's:  (1) Empty ctor.  Use when consuming an existing object from xml loaded from file
        private Video() { }

        // (2) "By Value" ctor.  Use when we are producing a NEW kind of message
        public Video(String v)
        {
            videoURI = v;
        }

    }
}
