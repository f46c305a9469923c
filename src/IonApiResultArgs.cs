/*
 * Holds what result callbacks receive: IonApiResultArgs carries a response's content type and
 * payload, and the context classes pair an HTTP request and response with the delegate to call,
 * the multipart one adding a part reader and per-part delegate.
 */
using System.Collections.Generic;

namespace IonApi
{
	/// <summary>
	/// Encapsulates arguments used in result events 
	/// signaled by IonApiClient instances.
	/// </summary>
	internal class IonApiResultArgs
	{
		#region IonApiResultArgs:Members

		public string ContentType { get; set; }
		public string XmlPayload { get; set; }
		public byte[] DataPayload { get; set; }
		public string Filename { get; set; }

		#endregion

		#region IonApiResultArgs:Constructors

		/// <summary>
		/// All four properties start as null, so a consumer checks for null before reading a
		/// payload the call did not fill.
		/// </summary>
		public IonApiResultArgs()
		{
			ContentType = null;
			XmlPayload = null;
			DataPayload = null;
			Filename = null;
		}

		#endregion
	}

    internal class IonApiCallbackContext
	{
		public System.Net.HttpWebRequest Request { get; set; }
		public System.Net.HttpWebResponse Response { get; set; }
		public IonApiResultDelegate Callback { get; set; }
	}

    internal class IonApiMultipartCallbackContext
	{
		public System.Net.HttpWebRequest Request { get; set; }
		public System.Net.HttpWebResponse Response { get; set; }
		public IonApiResultDelegate Callback { get; set; }
		public IonApiHelperMultipart MultipartReader { get; set; }
		public IonApiMultipartDelegate MultipartCallback { get; set; }
	}

	internal class IonApiCallbackUploadContext : IonApiCallbackContext
	{
		public List<string> Files { get; set; }
	}
}
