using System;

namespace IonApi
{
	/// <summary>
	/// An exception issued within the Ion API Client.
	/// </summary>
	public class IonApiException : Exception
	{
		public IonApiException()
		{
		}

		public IonApiException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// The wrapped exception stays reachable through InnerException.
		/// </summary>
		public IonApiException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
