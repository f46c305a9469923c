using System;

namespace IonApi
{
	/// <summary>
	/// Instances of this class are used by the Ion API Client 
	/// to provide events.
	/// </summary>
	public class IonApiEvent
	{
		#region IonApiEvent:Members

		public DateTime Timestamp { get; set; }
		public string Source { get; set; }
		public string Type { get; set; }
		/// <summary>
		/// The event body is held as an XML string, not as parsed elements.
		/// </summary>
		public string InnerXml { get; set; }

		#endregion
	}
}
