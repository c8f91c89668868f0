using System.DirectoryServices.Protocols;

namespace ZalteRo
{
	/// <summary>
	/// A stream request {eea}: message type, request code, and the request ID that the response echoes.
	/// </summary>
	class ImageBERRequest
	{
		public string RequestId { get; set; }

		/// <summary>
		/// Reads the request from the front of the buffer; bytes after it are left alone.
		/// </summary>
		public void Deserialize(byte[] encodedData)
		{
			RequestId = (string)BerConverter.Decode("{eea}", encodedData)[2];
		}
	}

	/// <summary>
	/// The return part of a stream response.
	/// </summary>
	class ImageBERReturn
	{
		public int ReturnValue { get; set; }
		public int FailureReason { get; set; }
	}
}
