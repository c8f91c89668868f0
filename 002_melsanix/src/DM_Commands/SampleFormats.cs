using System;
using System.Xml.Serialization;

namespace melsanix.DM_Commands
{
    /// <summary>
    /// Items are written as repeated Encoding elements; the default lists only RawImage.
    /// </summary>
    public class SampleFormats
    {
        [XmlArrayItem("Encoding", IsNullable = false)]
        [XmlElement]
        public String[] Encoding = new String[] { "RawImage" };
    }
}
