/*
 * One video frame type as XML attributes; the defaults describe 640 by 480 Gray8 frames at 250ppi.
 */
using System;
using System.Xml.Serialization;

namespace melsanix.DM_Commands
{
    public class FrameType
    {
        [XmlAttribute]
        public String biometricPosition;
        [XmlAttribute]
        public String size = "640,480";
        [XmlAttribute]
        public String pixelFormat = "Gray8";
        [XmlAttribute]
        public String pixelResolution = "250ppi";
    }
}
