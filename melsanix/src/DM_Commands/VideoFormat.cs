/*
 * XML description of one video format: id 1, modality TwoIris, and two FrameType entries for
 * LeftIris and RightIris.
 */
using System.Xml.Serialization;
using System.Xml;

namespace melsanix.DM_Commands
{
    public class VideoFormat
    {
        [XmlAttribute()] public int videoFormatId = 1;
        [XmlAttribute()] public string modality = "TwoIris";

        [XmlElement()]
        public FrameType[] FrameType = {
             new FrameType{biometricPosition = "LeftIris"},
             new FrameType{biometricPosition = "RightIris"}
         };
    }

}
