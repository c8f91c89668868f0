/*
 * XML containers: VideoFormats lists one default VideoFormat, and SampleFormat carries default
 * attributes for format id, views, size and pixel resolution.
 */
using System.Xml.Serialization;
using System.Xml;

namespace melsanix.DM_Commands
{
    public class VideoFormats
    {
        [XmlElement()]
        public VideoFormat[] VideoFormat = { new VideoFormat() };

    }

    public class SampleFormat 
    {
        [XmlAttribute()] public int formatId = 1;
        [XmlAttribute()] public string sampleFormatId = "ISO_IEC_19794_6_2005";
        [XmlAttribute()] public int views = 1;
        [XmlAttribute()] public string size = "640,480";
        [XmlAttribute()] public string pixelResolution = "500ppi";
    }
}
