using System;
using System.Xml.Serialization;

namespace melsanix.DM_Commands
{
    /// <summary>
    /// Items are written as repeated SampleFormat elements; the default lists the one ISO 19794-6 format.
    /// </summary>
    public class SampleFormats
    {
        [XmlElement]
        public SampleFormat[] SampleFormat = new SampleFormat[] { new SampleFormat() };
    }
}
