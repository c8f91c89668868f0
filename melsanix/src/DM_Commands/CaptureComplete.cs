using System;
using System.Xml.Serialization;

namespace melsanix.DM_Commands
{
    /// <summary>
    /// Tells the client where to fetch the captured sample.
    /// </summary>
    public class CaptureComplete
    {
        [XmlAttribute]
        public String sampleURI;

        private CaptureComplete() { }

        public CaptureComplete(string s)
        {
            sampleURI = s;
        }
    }
}
