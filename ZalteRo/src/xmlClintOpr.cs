/*
 * Builds device-manager and device protocol messages as XML files in the application base
 * directory, one method per message, and each call overwrites that message's file. Each method
 * opens an XmlTextWriter on the file, writes a root element carrying the request ID plus fixed or
 * setting-derived attributes, and closes the writer. Closing ends any elements still open. Server
 * addresses are read from Settings.ini through IniRW and written as ip:port text. Exceptions do
 * not reach callers; each method passes the message to Logs.AddErrorLog, so a caller cannot tell
 * from the call whether the file was written.
 */
using System;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using JALBELIX;
using ZalteRo;
using static ZalteRo.ZalteRo;


namespace ZalteRo
{
    public class xmlClintOpr
    {

        /// <summary>
        /// Groups a device's identity strings, capability flags, frame size in pixels and pixel
        /// resolution text, matching the kinds of attributes CreateArrivalRequest writes.
        /// </summary>
        public struct DeviceFeatures
        {
            public string DevName, DevHWVer, DevFWVer, DevSrNo;
            public bool CapDetect, CapVideo, CapAutoCap, DisAutoCap, CapUsrFB, CapGrapicFB;

            public int XSize, YSize;
            public string PixResol;
        }

        public xmlClintOpr()
        {

        }
        #region ResponseXmls

        /// <summary>
        /// Writes &lt;ResponseName&gt;Response.xml. A null encoding gives UTF-8 output. No builder
        /// here writes an XML declaration.
        /// </summary>
        public void CreateDeviceManagerCommandResponse(String RequestID, string ResponseName)
        {
            try
            {
                // ResponseName becomes part of a file name, so it may hold only characters that
                // are legal in file names.
                string filename = AppDomain.CurrentDomain.BaseDirectory+ResponseName+"Response.xml";
                XmlTextWriter writer = new XmlTextWriter(filename, null);
                writer.WriteStartElement("DeviceManagerCommandResponse");
                // The attribute names here are requestID, Value and FailureReason, while
                // CreateDeviceResponse writes requestId, value and failureReason. XML names are
                // case-sensitive, so a reader must match each spelling.
                writer.WriteAttributeString("requestID", RequestID);
                writer.WriteStartElement("Return");
                writer.WriteAttributeString("Value", "Success");
                writer.WriteAttributeString("FailureReason", "Success");           
                writer.WriteEndElement();
                // These two end calls close Return and then the root, so the document is complete
                // before Close.
                writer.WriteEndElement();
                writer.Close();
            }
            catch (Exception ex)
            {
                Logs.AddErrorLog("Error Occured in CreateDeviceManagerCommandResponse() Function :" + ex.Message);
            }  
        }


        public void CreateArrivalRequest(string RequestID, string IpAdd, string Port, string DeviceSerialno)
        {
            try
            {
                string filename = AppDomain.CurrentDomain.BaseDirectory + "Arrival.xml";
                // The file name is fixed, so each call replaces the previous Arrival.xml.
                XmlTextWriter writer = new XmlTextWriter(filename, UTF8Encoding.UTF8);
                writer.WriteStartElement("DeviceManagerEventRequest");
                writer.WriteAttributeString("requestId", RequestID);

                writer.WriteStartElement("Arrival");
                // Make, model, revisions, capability flags and formats are fixed text. Only the
                // request ID, device URI and serial number come from the caller.
                writer.WriteAttributeString("vdmName", "RenbeVexVDM");
                writer.WriteAttributeString("deviceURI", IpAdd+":"+Port);
                writer.WriteAttributeString("modality", "FingerprintSlap");
                writer.WriteAttributeString("deviceMake", "Green Bit S.p.A.");
                writer.WriteAttributeString("deviceModel", "DactyScan84c");
                writer.WriteAttributeString("hardwareRev", "2.7.0.0");
                writer.WriteAttributeString("firmwareRev", "3.2.0.0");
                writer.WriteAttributeString("serialNumber", DeviceSerialno);
                // Capabilities stays open so that VideoFormats and SampleFormats nest inside it,
                // and every later end call must pair with one of these starts.
                writer.WriteStartElement("Capabilities");
                writer.WriteAttributeString("detection", "false");
                writer.WriteAttributeString("video", "true");
                writer.WriteAttributeString("autoCapture", "true");
                writer.WriteAttributeString("desableAutoCapture", "false");
                writer.WriteAttributeString("userFeedback", "true");
                writer.WriteAttributeString("graphicalFeedback", "true");
                writer.WriteStartElement("VideoFormats");
                writer.WriteStartElement("VideoFormat");
                writer.WriteAttributeString("videoFormatId", "1");
                writer.WriteAttributeString("modality", "FingerprintSlap");
                writer.WriteStartElement("FrameType");
                writer.WriteAttributeString("biometricPosition", "LeftSlap");
                // The same size and pixelResolution text appears again in SampleFormat below, so a
                // change to the frame must be made in both places.
                writer.WriteAttributeString("size", "1500,1600");
                writer.WriteAttributeString("pixelFormat", "Gray8");
                writer.WriteAttributeString("pixelResolution", "500ppi");
                // These three ends close FrameType, VideoFormat and VideoFormats, which returns
                // the writer to Capabilities.
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteStartElement("SampleFormats");
                writer.WriteStartElement("SampleFormat");
                writer.WriteAttributeString("formatId", "1");
                writer.WriteAttributeString("sampleFormatId", "ISO_IEC_19794_4_2005");
                writer.WriteAttributeString("views", "1");
                writer.WriteAttributeString("size", "1500,1600");
                writer.WriteAttributeString("pixelResolution", "500ppi");
                // These two ends close SampleFormat and SampleFormats. The next two close
                // Capabilities and Arrival, and Close ends the root.
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.Close();
            }
            catch (Exception ex)
            {
                Logs.AddErrorLog("Error Occured in CreateArrivalRequest() Function :" + ex.Message);
            }
        }

        public void CreateConnectRequest(string RequestID, string apiVer, string vdmVer)
        {
            try
            {
                string filename = AppDomain.CurrentDomain.BaseDirectory + "Connect.xml";
                XmlTextWriter writer = new XmlTextWriter(filename, UTF8Encoding.UTF8);
                writer.WriteStartElement("DeviceManagerEventRequest");
                writer.WriteAttributeString("requestId", RequestID);

                // Connect is not ended explicitly. VDM and APP are each closed, and Close then
                // completes Connect and the root.
                writer.WriteStartElement("Connect");
                writer.WriteAttributeString("apiVersion", apiVer);

                writer.WriteStartElement("VDM");
                writer.WriteAttributeString("vendor", "RenbeVex_Technologies_Pvt_Ltd");
                writer.WriteAttributeString("vdmName", "RenbeVexVDM");
                writer.WriteAttributeString("vdmVersion", vdmVer);
                writer.WriteEndElement();
                writer.WriteStartElement("APP");
                writer.WriteAttributeString("vendor", "RenbeVex_Technologies_Pvt_Ltd");
                writer.WriteAttributeString("appName", "RenbeVexVDM");
                // The app version is the same vdmVer argument written as the VDM version above.
                writer.WriteAttributeString("appVersion", vdmVer);
                writer.WriteEndElement();
                writer.Close();
            }
            catch (Exception ex)
            {
                Logs.AddErrorLog("Error Occured in CreateConnectRequest() Function :" + ex.Message);
            }
        }

        public void CreateRemovalRequest(string RequestId)
        {
            try
            {
                // The device URI comes from the VDMServerInfo section of Settings.ini. With both
                // keys missing, the attribute is just ":".
                string VDMServerIp = IniRW.ReadSettingFromINI("VDMServerInfo", "VDMServerIp");
                string VDMServerPort = IniRW.ReadSettingFromINI("VDMServerInfo", "VDMServerPort");

                string filename = AppDomain.CurrentDomain.BaseDirectory + "RemovalRequest.xml";
                XmlTextWriter writer = new XmlTextWriter(filename, UTF8Encoding.UTF8);
                writer.WriteStartElement("DeviceManagerEventRequest");
                writer.WriteAttributeString("requestId", RequestId);
                writer.WriteStartElement("Removal");
                writer.WriteAttributeString("deviceURI", VDMServerIp + ":" + VDMServerPort);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.Close();
            }
            catch (Exception ex)
            {
                Logs.AddErrorLog("Error Occured in CreateRemovalRequest() Function :" + ex.Message);
            }
        }


        public void CreateDeviceResponse(string RequestId, string ResponseName)
        {
            try
            {
                // The video server address is read on every call, although only StartCapture
                // writes it.
                string VideoServerIp = IniRW.ReadSettingFromINI("VideoServerInfo", "VideoServerIp");
                string VideoServerPort = IniRW.ReadSettingFromINI("VideoServerInfo", "VideoServerPort");
                // ResponseName becomes part of the file name; for example, StartCapture gives
                // StartCaptureResponse.xml.
                string filename = AppDomain.CurrentDomain.BaseDirectory + ResponseName + "Response.xml";
                XmlTextWriter writer = new XmlTextWriter(filename, null);
                writer.WriteStartElement("DeviceCommandResponse");
                writer.WriteAttributeString("requestId", RequestId);
                writer.WriteStartElement("Return");
                writer.WriteAttributeString("value", "Success");
                writer.WriteAttributeString("failureReason", "Success");
                writer.WriteEndElement();
                // String.Compare with no options is case-sensitive, so ResponseName must equal one
                // of these strings exactly. The first adds State with detected False, StartCapture
                // adds Video with the video URI, and any other name leaves Return as the only
                // child.
                if (String.Compare(ResponseName,"Subcribe") == 0)
                {
                    writer.WriteStartElement("State");
                    writer.WriteAttributeString("detected", "False");
                }
                else if (String.Compare(ResponseName,"StartCapture")==0)
                {
                    writer.WriteStartElement("Video");
                    writer.WriteAttributeString("videoURI", VideoServerIp + ":" + VideoServerPort);
                }
                
                // Close ends the State or Video element left open above, and then the root.
                writer.Close();
            }
            catch (Exception ex)
            {
                Logs.AddErrorLog("Error Occured in CreateDeviceResponse() Function :" + ex.Message);
            }
        }
        #endregion



        #region Event Request Builders

        public void CreateDeviceEventRequest(string RequestId, string RequestName)
        {
            try
            {
                // The sample server address is read on every call, although only CaptureComplete
                // writes it.
                string SampleServerIp = IniRW.ReadSettingFromINI("SampleServerInfo", "SampleServerIp");
                string SampleServerPort = IniRW.ReadSettingFromINI("SampleServerInfo", "SampleServerPort");
                string filename = AppDomain.CurrentDomain.BaseDirectory + RequestName + "Request.xml";
                XmlTextWriter writer = new XmlTextWriter(filename, UTF8Encoding.UTF8);
                writer.WriteStartElement("DeviceEventRequest");
                writer.WriteAttributeString("requestId", RequestId);

                // RequestName selects the child element. The single end call after the branches
                // closes that child, or closes the root itself when neither name matches; Close
                // completes what remains.
                if (String.Compare(RequestName, "CaptureComplete") == 0)
                {
                    writer.WriteStartElement("CaptureComplete");
                    writer.WriteAttributeString("sampleURI", SampleServerIp + ":" + SampleServerPort);
                }
                else if (String.Compare(RequestName, "Detection") == 0)
                {
                    writer.WriteStartElement("Detection");
                    writer.WriteAttributeString("Detected", "True");
                }
                writer.WriteEndElement();
                writer.Close();
            }
            catch (Exception ex)
            {
                Logs.AddErrorLog("Error Occured in CreateDeviceEventRequest() Function :" + ex.Message);
            }
        }

        /// <summary>
        /// The four feedback messages are fixed, with the protocol's attribute names. The request ID
        /// is the only input.
        /// </summary>
        public void DeviceUserFeedbackEventRequest(string RequestID)
        {
            try
            {
                string filename = AppDomain.CurrentDomain.BaseDirectory + "UserFeedbackRequest.xml";
                XmlTextWriter writer = new XmlTextWriter(filename, UTF8Encoding.UTF8);
                writer.WriteStartElement("DeviceEventRequest");
                writer.WriteAttributeString("requestId", RequestID);
                // All four Message elements nest inside UserFeedback. The last end call closes
                // UserFeedback, and Close then ends the root.
                writer.WriteStartElement("UserFeedback");

                writer.WriteStartElement("Message");
                writer.WriteAttributeString("action", "MoveLeft");
                writer.WriteEndElement();

                writer.WriteStartElement("Message");
                writer.WriteAttributeString("action", "PresentBiometric");
                writer.WriteEndElement();

                writer.WriteStartElement("Message");
                // Only the last two messages carry a biometricPosition, and its values are fixed
                // text like the actions.
                writer.WriteAttributeString("biometricPosition", "6");
                writer.WriteAttributeString("action", "PressHarder");
                writer.WriteEndElement();

                writer.WriteStartElement("Message");
                writer.WriteAttributeString("biometricPosition", "7");
                writer.WriteAttributeString("action", "PressLighter");
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.Close();
            }
            catch (Exception ex)
            {
                Logs.AddErrorLog("Error Occured in DeviceUserFeedbackEventRequest() Function :" + ex.Message);
            }
        }
        #endregion
    }
}
