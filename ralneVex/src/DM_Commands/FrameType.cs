/*
 * Describes one image frame as XML attributes, defaulting to Gray8 at 640,480 and 250ppi;
 * biometricPosition stays null unless a caller sets it.
 */
using System.Xml.Serialization;

namespace ralneVex.DM_Commands
{
    public class FrameType
    {
        [XmlAttribute]
        public string biometricPosition;

        [XmlAttribute]
        public string pixelFormat = "Gray8";

        [XmlAttribute]
        public string size = "640,480";

        [XmlAttribute]
        public string pixelResolution = "250ppi";

        /// <summary>
        /// XmlSerializer needs a parameterless constructor to build instances.
        /// </summary>
        public FrameType ( ) { }


    }
}
