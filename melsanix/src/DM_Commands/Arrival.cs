using System;
using System.Xml.Serialization;

namespace melsanix.DM_Commands
{

    // Custom ctor:  (1) Empty ctor.  Use when consuming an existing object from xml
    // (2) "By Value" ctor.  Use when we are producing one of these...

    public class Arrival
    {
        /// <summary>
        /// Defaults describe a BMT-20 device; the constructor overrides everything except vdmName
        /// and modality.
        /// </summary>
        [XmlAttribute]
        public String deviceURI;
        [XmlAttribute]
        public String vdmName = "RenbeVex CMITech Iris";
        [XmlAttribute]
        public String modality = "TwoIris";
        [XmlAttribute]
        public String deviceMake = "CMITech";
        [XmlAttribute]
        public String deviceModel = "BMT-20";
        [XmlAttribute]
        public String hardwareRev = "0.99.1.0";
        [XmlAttribute]
        public String firmwareRev = "0.99.1.0";
        [XmlAttribute]
        public String serialNumber = "ABCDEFGH";

        [XmlElement]
        public Capabilities Capabilities = new Capabilities();

        private Arrival() { } //Empty

        public Arrival(string uri, string model, string hwrev, string fwrev, string sernumber)
        {
            deviceURI = uri;
            deviceModel = model;
            hardwareRev = hwrev;
            firmwareRev = fwrev;
            serialNumber = sernumber;
        }
    }
}
