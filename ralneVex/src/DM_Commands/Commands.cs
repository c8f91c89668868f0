/*
 * Defines the XML message types exchanged with a device manager: command, event and device-manager
 * requests, each with a matching response type, plus the nested elements they carry. Request roots
 * draw a new requestId when constructed, and responses hold a requestId that callers set to link a
 * reply to its request. XmlSerializer omits reference-type members left null, so which optional
 * elements a message contains depends on which fields are assigned. Capability and format classes
 * fill themselves with defaults on construction. StreamRequest alone is built from an object array
 * rather than from XML.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace ralneVex.DM_Commands
{
    [XmlRoot("DeviceCommandRequest")]
    public class DeviceCommandRequest
    {
        /// <summary>
        /// Each new instance gets its own newly generated Guid from this initializer, so separately
        /// built requests carry distinct ids unless a caller overwrites one.
        /// </summary>
        [XmlAttribute]
        public Guid requestId = Guid.NewGuid();
        /// <summary>
        /// The kind of command is expressed by which of these child elements is non-null; null ones
        /// produce no element in the output.
        /// </summary>
        [XmlElement]
        public StartCapture StartCapture;
        [XmlElement]
        public StopCapture StopCapture;
        [XmlElement]
        public ForceCapture ForceCapture;
        [XmlElement]
        public Subscribe Subscribe;
    }
    public class Subscribe
    {
        [XmlElement]
        public Event[] Event;

        Subscribe() { }
        public Subscribe(Event[] ev)
        {
            Event = ev;
        }
        /// <summary>
        /// Wraps each category string in an Event and keeps the order: {"Detection",
        /// "UserFeedback"} gives two Event elements. An empty array gives an empty Event array, and
        /// a null array throws at ec.Length.
        /// </summary>
        public Subscribe(String[] ec)
        {
            Event = new Event[ec.Length];
            for (int i = 0; i < ec.Length; i++)
                Event[i] = new Event(ec[i]);
        }
    }
    public class Event
    {
        [XmlAttribute]
        public string eventCategory;
        Event() { }
        public Event(string ec)
        {
            eventCategory = ec;
        }
    }
    public class ForceCapture
    {
        public ForceCapture()
        {

        }
    }
    /// <summary>
    /// The defaults request format id 1 for both sample and video and allow manual capture;
    /// biometricPosition and MissingBiometrics stay out of the XML until they are set.
    /// </summary>
    public class StartCapture
    {
        [XmlAttribute]
        public bool allowManualCapture = true;
        [XmlAttribute]
        public string biometricPosition;
        [XmlAttribute]
        public int sampleFormatId = 1;
        [XmlAttribute]
        public int videoFormatId = 1;

        [XmlElement]
        public MissingBiometrics MissingBiometrics;
    }
    public class StopCapture
    {
        public StopCapture()
        { }
    }
    public class MissingBiometrics
    {
        [XmlElement]
        public MissingBiometric[] MissingBiometric;
    }
    public class MissingBiometric
    {
        [XmlAttribute]
        public string biometricPosition;
    }

    [XmlRoot("DeviceCommandResponse")]
    public class DeviceCommandResponse
    {
        /// <summary>
        /// Has no initializer, so it is Guid.Empty until a constructor or caller sets it; the
        /// public constructor copies reqId here.
        /// </summary>
        [XmlAttribute]
        public Guid requestId;

        [XmlElement]
        public State State = null;

        [XmlElement]
        public Return Return = null;

        [XmlElement]
        public Video Video = null;

        DeviceCommandResponse() 
        {
        }

        /// <summary>
        /// Sets only the id and Return, leaving State and Video null, so they are left out when
        /// serialized unless assigned afterwards.
        /// </summary>
        public DeviceCommandResponse(Guid reqId, Return Ret)
        {
            requestId = reqId;
            Return = Ret;
        }
    }
    public class Return
    {
        [XmlAttribute]
        public string failureReason;

        [XmlAttribute]
        public string value;

        Return() { }
        public Return(string val, string fr)
        {
            value = val;
            failureReason = fr;
        }
    }
    public class State
    {
        [XmlAttribute]
        public bool detection;

        State() { }
        public State(bool d)
        {
            detection = d;
        }
    }
    public class Video
    {
        [XmlAttribute]
        public string videoURI;

        Video()
        { }
        public Video(string v)
        {
            videoURI = v;
        }
    }

    [XmlRoot("DeviceEventRequest")]
    public class DeviceEventRequest
    {
        /// <summary>
        /// As in the command request, each instance gets a new Guid; CaptureComplete, Detection and
        /// UserFeedback are optional children selected by being non-null.
        /// </summary>
        [XmlAttribute]
        public Guid requestId = Guid.NewGuid();

        [XmlElement]
        public CaptureComplete CaptureComplete;

        [XmlElement]
        public Detection Detection;

        [XmlElement]
        public UserFeedback UserFeedback;
    }

    [XmlRoot("DeviceEventResponse")]
    public class DeviceEventResponse
    {
        [XmlAttribute]
        public Guid requestId;

        [XmlElement]
        public Return Return;
    }

    public class CaptureComplete
    {
        [XmlAttribute]
        public string sampleURI;

        CaptureComplete()
        { }
        public CaptureComplete(string s)
        {
            sampleURI = s;
        }
    }
    public class Detection
    {
        [XmlAttribute]
        public bool detected;

        /// <summary>
        /// Unlike the other parameterless constructors, this one sets a value, so an instance made
        /// through it reports detected as true until the field is changed.
        /// </summary>
        Detection()
        {
            detected = true;
        }
        public Detection(bool d)
        {
            detected = d;
        }
    }
    public partial class UserFeedback
    {
        [XmlAttribute]
        public string action;

        [XmlAttribute]
        public string biometricPosition;

        [XmlAttribute]
        public string description;
    }
    public class Message
    {
        [XmlAttribute]
        public string action;

        [XmlAttribute]
        public string biometricPosition;

        [XmlAttribute]
        public string description;

        Message()
        { }
        /// <summary>
        /// The parameter order is position, action, description, which differs from the field order
        /// above, so callers must pass arguments in constructor order.
        /// </summary>
        public Message(string bp, string acn, string desc)
        {
            biometricPosition = bp;
            action = acn;
            description = desc;
        }
    }
    [XmlRoot("DeviceManagerEventRequest")]
    public class DeviceManagerEventRequest
    {
        [XmlAttribute]
        public Guid requestId = Guid.NewGuid();

        [XmlElement]
        public Arrival Arrival;

        [XmlElement]
        public Connect Connect;

        [XmlElement]
        public Ping Ping;

        [XmlElement]
        public Removal Removal;

        /// <summary>
        /// A string attribute with no default, so it is written only when set.
        /// </summary>
        [XmlAttribute]
        public string version;
    }
    public class Removal
    {
        [XmlAttribute]
        public string deviceURI;

        Removal()
        { }
        public Removal(string uri)
        {
            deviceURI = uri;
        }
    }
    public class Arrival
    {
        [XmlAttribute]
        public string deviceMake;

        [XmlAttribute]
        public string deviceModel;
        [XmlAttribute]
        public string deviceURI;
        [XmlAttribute]
        public string firmwareRev;
        [XmlAttribute]
        public string hardwareRev;
        [XmlAttribute]
        public string modality;

        [XmlAttribute]
        public string serialNumber;

        [XmlAttribute]
        public string vdmName;

        [XmlElement]
        public Capabilities Capabilities;

        /// <summary>
        /// Fills in the fixed device description but leaves deviceURI null, so an Arrival built
        /// this way carries no deviceURI attribute.
        /// </summary>
        Arrival()
        {
            vdmName = "RenbeVex CMITech Iris Management Tool";
            modality = "TwoIris";
            deviceMake = "CMITech";
            deviceModel = "BMT-20";
            hardwareRev = "0.99.1.0";
            firmwareRev = "0.99.1.0";
            serialNumber = "ABCDEFGH";
            Capabilities = new Capabilities();
        }
        /// <summary>
        /// Starts from the same fixed values as the parameterless constructor, then overwrites the
        /// model, revisions and serial number with the arguments and sets deviceURI. vdmName,
        /// modality and deviceMake keep their fixed values here.
        /// </summary>
        public Arrival(string uri, string model, string hwrev, string fwrev, string sernumber)
        {
            vdmName = "RenbeVex CMITech Iris Management Tool";
            modality = "TwoIris";
            deviceMake = "CMITech";
            deviceModel = "BMT-20";
            hardwareRev = "0.99.1.0";
            firmwareRev = "0.99.1.0";
            serialNumber = "ABCDEFGH";
            Capabilities = new Capabilities();
            deviceURI = uri;
            deviceModel = model;
            hardwareRev = hwrev;
            firmwareRev = fwrev;
            serialNumber = sernumber;
        }
    }
    /// <summary>
    /// Every flag defaults to true except graphicalFeedback, which stays false. Both format lists
    /// are created with one default entry each, so they appear in the XML unless a caller sets them
    /// to null.
    /// </summary>
    public class Capabilities
    {
        [XmlAttribute]
        public bool graphicalFeedback;

        [XmlAttribute]
        public bool autoCapture = true;

        [XmlAttribute]
        public bool detection = true;

        [XmlAttribute]
        public bool disableAutoCapture = true;

        [XmlElement]
        public SampleFormats SampleFormats = new SampleFormats();

        [XmlAttribute]
        public bool userFeedback = true;

        [XmlAttribute]
        public bool video = true;

        [XmlElement]
        public VideoFormats VideoFormats = new VideoFormats();
    }
    public class SampleFormats
    {
        /// <summary>
        /// One default entry with formatId 1, the same id that StartCapture requests by default
        /// through sampleFormatId.
        /// </summary>
        [XmlElement]
        public SampleFormat[] SampleFormat = new SampleFormat[] { new SampleFormat() };

        public SampleFormats()
        { }
    }
    public class SampleFormat
    {
        [XmlAttribute]
        public int formatId = 1;

        [XmlAttribute]
        public string pixelResolution = "500ppi";

        [XmlAttribute]
        public string sampleFormatId = "ISO_IEC_19794_6_2005";

        [XmlAttribute]
        public string size = "640,480";

        [XmlAttribute]
        public int views = 1;
    }
    public class VideoFormats
    {
        [XmlElement]
        public VideoFormat[] VideoFormat = new VideoFormat[] { new VideoFormat() };

        public VideoFormats()
        { }
    }
    public class VideoFormat
    {
        [XmlElement]
        public FrameType[] FrameType;

        [XmlAttribute]
        public string modality = "TwoIris";

        /// <summary>
        /// Defaults to 1, matching StartCapture's default videoFormatId.
        /// </summary>
        [XmlAttribute]
        public int videoFormatId = 1;

        public VideoFormat()
        {
            // Builds two frame types, one per iris position, so each VideoFormat lists LeftIris
            // and then RightIris unless FrameType is replaced.
            FrameType = new FrameType[] { new FrameType() { biometricPosition = "LeftIris" },
                                      new FrameType() { biometricPosition = "RightIris" }
                                    };
        }

    }
    public class Connect
    {
        /// <summary>
        /// The version and application details come from Constants, so changing them there changes
        /// what Connect and APP report.
        /// </summary>
        [XmlAttribute]
        public string apiVersion = Constants.apiVersion;

        [XmlElement]
        public APP APP = new APP();
    }
    public class APP
    {
        [XmlAttribute]
        public string appName = Constants.appName;

        [XmlAttribute]
        public string appVersion = Constants.appVersion;

        [XmlAttribute]
        public string vendor = Constants.vendor;
    }

    public class Ping
    {
        [XmlAttribute]
        public string vdmName = "RenbeVex CMITech Iris Management Tool";
    }

    [XmlRoot("DeviceManagerEventResponse")]
    public class DeviceManagerEventResponse
    {
        [XmlAttribute]
        public Guid requestId;

        [XmlElement]
        public ConnectResponse ConnectResponse;

        [XmlElement]
        public Return Return;
    }

    [XmlRoot("DeviceManagerCommandRequest")]
    public class DeviceManagerCommandRequest
    {
        [XmlAttribute]
        public Guid requestId = Guid.NewGuid();
    }

    [XmlRoot("DeviceManagerCommandResponse")]
    public class DeviceManagerCommandResponse
    {
        [XmlAttribute]
        public Guid requestId;

        [XmlElement]
        public Return Return = null;
    }

    public class ConnectResponse
    {
        [XmlAttribute]
        public string apiVersion;

        [XmlAttribute]
        public string dmName;

        [XmlAttribute]
        public string dmVersion;

        [XmlAttribute]
        public int heartBeat;

        [XmlAttribute]
        public string vendor;
    }

    public class StreamRequest
    {
        public int messageType;

        public int requestCode;

        public Guid requestId;

        /// <summary>
        /// Reads a positional array. Elements 0 and 1 must be boxed ints, because the casts throw
        /// for any other type, such as a boxed long. Element 2 must be a string that Guid.Parse
        /// accepts, otherwise parsing throws. An array shorter than three elements throws
        /// IndexOutOfRangeException.
        /// </summary>
        public StreamRequest(object[] objRequest)
        {
            messageType = (int)objRequest[0];
            requestCode = (int)objRequest[1];
            requestId = Guid.Parse((string)objRequest[2]);
        }
    }
}
