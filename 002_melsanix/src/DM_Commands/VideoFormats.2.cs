using System.Xml.Serialization;

namespace melsanix.DM_Commands
{
    /// <summary>
    /// Because XmlElement is present, items are written as repeated FrameType elements, and
    /// XmlArrayItem has no effect.
    /// </summary>
    public class VideoFormats
    {
        [XmlArrayItem("FrameType", IsNullable = false)]
        [XmlElement]
        public FrameType[] FrameType = new FrameType[]{	new FrameType{biometricPosition="LeftIris"},
														   new FrameType{biometricPosition="RightIris"}
														};
    }
}
