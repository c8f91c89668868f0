/*
 * XML-serialized capability flags, all true by default except graphicalFeedback, plus VideoFormats
 * and SampleFormats elements created with each instance.
 */
using System.Xml.Serialization;

namespace melsanix.DM_Commands
{
    public class Capabilities
    {
        /// <summary>
        /// Has no initializer, so it serializes as false unless set.
        /// </summary>
        [XmlAttribute]
        public bool graphicalFeedback;
        [XmlAttribute]
        public bool detection = true;
        [XmlAttribute]
        public bool video = true;
        [XmlAttribute]
        public bool autoCapture = true;
        [XmlAttribute]
        public bool disableAutoCapture = true;
        [XmlAttribute]
        public bool userFeedback = true;

        [XmlElement]
        public VideoFormats VideoFormats = new VideoFormats();
        [XmlElement]
        public SampleFormats SampleFormats = new SampleFormats();
    }
}
