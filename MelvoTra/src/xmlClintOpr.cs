/*
 * Writes the request and response messages of a device-manager XML exchange as files in the
 * application base directory. Each method opens an XmlTextWriter on a file named from a fixed
 * string or from its name argument. It writes a root element carrying the request ID, adds child
 * elements with fixed values or with server addresses read from Settings.ini through IniRW, and
 * closes the writer, which also ends any element still open. A later call with the same file name
 * overwrites the earlier file. Exceptions are caught and passed to Program.Logs.AddErrorLog, so
 * callers get no error back.
 */
using System;
using System.Text;
using System.Xml;

using System.Windows.Forms;

namespace MelvoTra
{
    public class xmlClintOpr
    {
        /// <summary>
        /// Its fields match the identity and Capabilities attributes of the Arrival message, but
        /// CreateArrivalRequest writes fixed text and does not read this struct.
        /// </summary>
        public struct DeviceFeatures
        {
            public String DevName;
            public String DevHWVer;
            public String DevFWVer;
            public String DevSrNo;
            public Boolean CapDetect;
            public Boolean CapVideo;
            public Boolean CapAutoCap;
            public Boolean DisAutoCap;
            public Boolean CapUsrFB;
            public Boolean CapGrapicFB;
            public int XSize;
            public int YSize;
            public String PixResol;
        }
        /// <summary>
        /// The class holds no state, so the methods below are independent and can be called in any
        /// order.
        /// </summary>
        public xmlClintOpr()
        {
            // Constructor 
        }
        /// <summary>
        /// The file name is built from ResponseName, so "Connect" gives ConnectResponse.xml. A
        /// null encoding makes XmlTextWriter write UTF-8 and leave out the encoding declaration.
        /// </summary>
        public void CreateDeviceManagerCommandResponse(String RequestID, String ResponseName)
        {
            try
            {

                XmlTextWriter xmParam = new XmlTextWriter(AppDomain.CurrentDomain.BaseDirectory + ResponseName + "Response.xml", null);

                // No WriteStartDocument call is made, so the file starts directly with the root
                // element and has no XML declaration.
                xmParam.WriteStartElement("DeviceManagerCommandResponse");
                xmParam.WriteAttributeString("requestID", RequestID);

                xmParam.WriteStartElement("Return");
                xmParam.WriteAttributeString("Value", "Success");
                // These attribute names are capitalized and the root uses requestID, unlike
                // CreateDeviceResponse, which writes value, failureReason and requestId.
                xmParam.WriteAttributeString("FailureReason", "Success");
                xmParam.WriteEndElement();

                xmParam.WriteEndElement();
                // Close flushes the buffered output and releases the file.
                xmParam.Close();
            }
            catch (Exception ex)
            {
                // The exception is only logged, so a caller cannot tell whether the file was
                // written.
                Program.Logs.AddErrorLog("Error Occured in CreateDeviceManagerCommandResponse() Function :" + ex.Message); 
            }
        }

        public void CreateArrivalRequest(String RequestID,String IpAdd,String Port,String DeviceSerialno)
        {
            try
            {

                // Encoding.UTF8 writes a byte-order mark at the start of the file, unlike the null
                // encoding used by the two response methods.
                XmlTextWriter xmParam = new XmlTextWriter(AppDomain.CurrentDomain.BaseDirectory + "Arrival.xml", System.Text.Encoding.UTF8);

                xmParam.WriteStartElement("DeviceManagerEventRequest");
                xmParam.WriteAttributeString("requestId", RequestID);

                xmParam.WriteStartElement("Arrival");
                xmParam.WriteAttributeString("vdmName", "RenbeVexVDM");
                // The URI is the IpAdd and Port arguments joined by a colon, with no scheme added.
                xmParam.WriteAttributeString("deviceURI", IpAdd + ":" + Port);
                xmParam.WriteAttributeString("modality", "FingerprintSlap");
                xmParam.WriteAttributeString("deviceMake", "Green Bit S.p.A.");
                // The make, model and revision attributes are fixed text; only the request ID, URI
                // and serial number come from the caller.
                xmParam.WriteAttributeString("deviceModel", "DactyScan84c");
                xmParam.WriteAttributeString("hardwareRev","2.7.0.0");
                xmParam.WriteAttributeString("firmwareRev", "3.2.0.0");
                xmParam.WriteAttributeString("serialNumber", DeviceSerialno);

                // Nesting trace: the three end calls after pixelResolution close FrameType,
                // VideoFormat and VideoFormats, the next two close SampleFormat and SampleFormats,
                // and the last two close Capabilities and Arrival, which leaves the root for Close
                // to end.
                xmParam.WriteStartElement("Capabilities");
                xmParam.WriteAttributeString("detection", "false");
                xmParam.WriteAttributeString("video", "true");
                xmParam.WriteAttributeString("autoCapture", "true");
                xmParam.WriteAttributeString("desableAutoCapture", "false");
                xmParam.WriteAttributeString("userFeedback", "true");
                xmParam.WriteAttributeString("graphicalFeedback", "true");

                xmParam.WriteStartElement("VideoFormats");
                xmParam.WriteStartElement("VideoFormat");
                xmParam.WriteAttributeString("videoFormatId", "1");
                xmParam.WriteAttributeString("modality", "FingerprintSlap");
                xmParam.WriteStartElement("FrameType");
                xmParam.WriteAttributeString("biometricPosition", "LeftSlap");
                // The frame and the sample format declare the same 1500,1600 size and 500ppi
                // resolution.
                xmParam.WriteAttributeString("size", "1500,1600");
                xmParam.WriteAttributeString("pixelFormat", "Gray8");
                xmParam.WriteAttributeString("pixelResolution", "500ppi");
                xmParam.WriteEndElement();
                xmParam.WriteEndElement();
                xmParam.WriteEndElement();

                xmParam.WriteStartElement("SampleFormats");
                xmParam.WriteStartElement("SampleFormat");
                xmParam.WriteAttributeString("formatId", "1");
                xmParam.WriteAttributeString("sampleFormatId", "ISO_IEC_19794_4_2005");
                xmParam.WriteAttributeString("views", "1");
                xmParam.WriteAttributeString("size", "1500,1600");
                xmParam.WriteAttributeString("pixelResolution", "500ppi");
                xmParam.WriteEndElement();
                xmParam.WriteEndElement();

                xmParam.WriteEndElement();
                xmParam.WriteEndElement();
                xmParam.Close();
            }
            catch (Exception ex)
            {
                Program.Logs.AddErrorLog("Error Occured in CreateArrivalRequest() Function :" + ex.Message);
            }
        }
        public void CreateConnectRequest(String RequestID,String apiVer,String vdmVer)
        {
            try
            {
                XmlTextWriter xmParam = new XmlTextWriter(AppDomain.CurrentDomain.BaseDirectory + "Connect.xml", System.Text.Encoding.UTF8);

                xmParam.WriteStartElement("DeviceManagerEventRequest");
                xmParam.WriteAttributeString("requestId", RequestID);

                // Connect stays open, so VDM and APP below are siblings inside it; after APP ends,
                // Close ends Connect and the root.
                xmParam.WriteStartElement("Connect");
                xmParam.WriteAttributeString("apiVersion", apiVer);

                xmParam.WriteStartElement("VDM");
                xmParam.WriteAttributeString("vendor", "RenbeVex_Technologies_Pvt_Ltd");
                xmParam.WriteAttributeString("vdmName", "RenbeVexVDM");
                xmParam.WriteAttributeString("vdmVersion", vdmVer);
                xmParam.WriteEndElement();

                xmParam.WriteStartElement("APP");
                xmParam.WriteAttributeString("vendor", "RenbeVex_Technologies_Pvt_Ltd");
                xmParam.WriteAttributeString("appName", "RenbeVexVDM");
                // The app version repeats the vdmVer argument.
                xmParam.WriteAttributeString("appVersion", vdmVer);
                xmParam.WriteEndElement();
                xmParam.Close();
            }
            catch (Exception ex)
            {
                Program.Logs.AddErrorLog("Error Occured in CreateConnectRequest() Function :" + ex.Message);
            }
        }
        public void CreateRemovalRequest(String RequestId)
        {
            try
            {
                // The removal URI comes from the VDMServerInfo section, and a missing key reads as
                // empty, so with both keys missing the URI is ":".
                String ipAdd = IniRW.ReadSettingFromINI("VDMServerInfo", "VDMServerIp");
                String Port = IniRW.ReadSettingFromINI("VDMServerInfo", "VDMServerPort"); ;
                // The file name is fixed, so each removal request replaces the last one.
                XmlTextWriter xmParam = new XmlTextWriter(AppDomain.CurrentDomain.BaseDirectory + "RemovalRequest.xml", System.Text.Encoding.UTF8);

                xmParam.WriteStartElement("DeviceManagerEventRequest");
                xmParam.WriteAttributeString("requestId", RequestId);

                xmParam.WriteStartElement("Removal");
                xmParam.WriteAttributeString("deviceURI", ipAdd+ ":" + Port);
                xmParam.WriteEndElement();

                xmParam.WriteEndElement();
                xmParam.Close();
            }
            catch (Exception ex)
            {
                Program.Logs.AddErrorLog("Error Occured in CreateRemovalRequest() Function :" + ex.Message);
            }
        }
        public void CreateDeviceResponse(String RequestId,String ResponseName)
        {
            try
            {
                String ipAdd = IniRW.ReadSettingFromINI("VideoServerInfo", "VideoServerIp");
                String Port = IniRW.ReadSettingFromINI("VideoServerInfo", "VideoServerPort"); ;

                // Named and encoded the same way as in CreateDeviceManagerCommandResponse; for
                // example, StartCapture gives StartCaptureResponse.xml.
                XmlTextWriter xmParam = new XmlTextWriter(AppDomain.CurrentDomain.BaseDirectory + ResponseName+ "Response.xml", null);

                xmParam.WriteStartElement("DeviceCommandResponse");
                xmParam.WriteAttributeString("requestId", RequestId);

                xmParam.WriteStartElement("Return");
                xmParam.WriteAttributeString("value", "Success");
                xmParam.WriteAttributeString("failureReason", "Success");
                xmParam.WriteEndElement();
                // String.Compare is case-sensitive, so only the exact spellings Subcribe and
                // StartCapture add an element; any other name, such as Stop, gives a file with
                // just the Return element.
                if (String.Compare(ResponseName, "Subcribe") == 0)
                {
                    // State is left open, and Close ends it together with the root.
                    xmParam.WriteStartElement("State");
                    xmParam.WriteAttributeString("detected", "False");
                }
                else if (String.Compare(ResponseName, "StartCapture") == 0)
                {
                    xmParam.WriteStartElement("Video");
                    // The video URI joins the VideoServerInfo IP and port read above with a colon.
                    xmParam.WriteAttributeString("videoURI", ipAdd + ":" + Port);
                }
                xmParam.Close();
            }
            catch (Exception ex)
            {
                Program.Logs.AddErrorLog("Error Occured in CreateDeviceResponse() Function :" + ex.Message); 
            }
        }
        public void CreateDeviceEventRequest(String RequestId, String RequestName)
        {
            try
            {
                // The sample server address is written only for CaptureComplete.
                String ipAdd = IniRW.ReadSettingFromINI("SampleServerInfo", "SampleServerIp");
                String Port = IniRW.ReadSettingFromINI("SampleServerInfo", "SampleServerPort");

                // For example, a RequestName of Detection writes DetectionRequest.xml.
                XmlTextWriter xmParam = new XmlTextWriter(AppDomain.CurrentDomain.BaseDirectory + RequestName + "Request.xml", System.Text.Encoding.UTF8);

                xmParam.WriteStartElement("DeviceEventRequest");
                xmParam.WriteAttributeString("requestId", RequestId);
                // When RequestName matches neither case, no child is started, so the
                // WriteEndElement below ends the root itself. When it matches, that call ends the
                // child and Close ends the root.
                if (String.Compare(RequestName, "CaptureComplete") == 0)
                {
                   xmParam.WriteStartElement("CaptureComplete");
                   xmParam.WriteAttributeString("sampleURI", ipAdd + ":" + Port);  
                }
                else if (String.Compare(RequestName, "Detection") == 0)
                {
                    xmParam.WriteStartElement("Detection");
                    // Both the attribute name Detected and its value True are capitalized.
                    xmParam.WriteAttributeString("Detected", "True");  
                }
                xmParam.WriteEndElement();
                xmParam.Close();
            }
            catch (Exception ex)
            {
                Program.Logs.AddErrorLog("Error Occured in CreateDeviceEventRequest() Function :" + ex.Message);  
            }
        }
        public void DeviceUserFeedbackEventRequest(String RequestID)
        {
            try
            {
                // The content is a fixed set of four messages, with the protocol's attribute names.
                // Only the request ID changes between calls.
                XmlTextWriter xmParam = new XmlTextWriter(AppDomain.CurrentDomain.BaseDirectory + "UserFeedbackRequest.xml", System.Text.Encoding.UTF8);

                xmParam.WriteStartElement("DeviceEventRequest");
                xmParam.WriteAttributeString("requestId", RequestID);

                // UserFeedback holds four sibling Message elements; the end call after the last
                // one closes UserFeedback, and Close ends the root.
                xmParam.WriteStartElement("UserFeedback");
                xmParam.WriteStartElement("Message");
                xmParam.WriteAttributeString("action", "MoveLeft");
                xmParam.WriteEndElement();
                xmParam.WriteStartElement("Message");
                xmParam.WriteAttributeString("action", "PresentBiometric");
                xmParam.WriteEndElement();
                xmParam.WriteStartElement("Message");
                // Only the last two messages carry a biometricPosition attribute.
                xmParam.WriteAttributeString("biometricPosition", "6");
                xmParam.WriteAttributeString("action", "PressHarder");
                xmParam.WriteEndElement();
                xmParam.WriteStartElement("Message");
                xmParam.WriteAttributeString("biometricPosition", "7");
                xmParam.WriteAttributeString("action", "PressLighter");
                xmParam.WriteEndElement();
                xmParam.WriteEndElement();
                xmParam.Close();
            }
            catch (Exception ex)
            {
                Program.Logs.AddErrorLog("Error Occured in DeviceUserFeedbackEventRequest() Function :" + ex.Message); 
            }
        }
    }
}
