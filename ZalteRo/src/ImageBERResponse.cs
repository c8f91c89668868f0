/*
 * Carries an image response (message type, request ID, a return value with a failure reason, and a
 * biometric sample of format text and data bytes) and converts it to and from BER through
 * BerConverter. Serialize and Deserialize share one layout: an outer sequence of an integer and a
 * string, then a sequence of two integers, then a sequence of a string and an octet string.
 */
using System;
using System.DirectoryServices.Protocols;

namespace ZalteRo
{
	class ImageBERResponse
	{
		private BERMessageType _messageType;
		private string _requestId;
		private ImageBERReturn _retrn;
		private ImageBERBiometricSample _sample;

		public BERMessageType MessageType { get { return(_messageType); } set { _messageType = value; } }
		public string RequestId { get { return(_requestId); } set { _requestId = value; } }
		public ImageBERReturn Return { get { return(_retrn); } set { _retrn = value; } }
		public ImageBERBiometricSample BiometricSample { get { return(_sample); } set { _sample = value; } }

		public enum BERMessageType
		{
			Request = 0,
			Response = 1
		}
		
		public ImageBERResponse()
		{
			MessageType = BERMessageType.Response;
		}
		public byte[] Serialize()
		{
			// Return and BiometricSample must be set before this call, since the constructor sets
			// only MessageType. The array order must stay in step with the format string and with
			// the indexes Deserialize reads.
			object[] objects = new object[] { (int) MessageType, RequestId, Return.ReturnValue, Return.FailureReason, BiometricSample.Format, BiometricSample.Data };
			return(BerConverter.Encode("{is{ii}{so}}", objects));
		}

		public bool Deserialize(byte[] encodedData)
		{
			try
			{
				// Decoding errors yield false before any property is assigned, because Decode
				// throws before the reads below run.
				object[] objects = BerConverter.Decode("{ia{ii}{aO}}", encodedData);
				MessageType = (BERMessageType)objects[0];
				RequestId = (string)objects[1];
				Return = new ImageBERReturn();
				Return.ReturnValue = (int)objects[2];
				Return.FailureReason = (int)objects[3];
				BiometricSample = new ImageBERBiometricSample();
				BiometricSample.Format = (string)objects[4];
				BiometricSample.Data = (byte[])objects[5];
				return(true);
			}
			catch(ArgumentNullException)
			{
				return(false);
			}
			catch(ArgumentException)
			{
				return(false);
			}
			catch(BerConversionException)
			{
				return(false);
			}
			finally
			{
				encodedData = null;
			}
		}

	};
}
