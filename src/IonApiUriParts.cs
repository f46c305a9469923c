namespace IonApi
{
	/// <summary>
	/// This public class defines various parts of an uri used for Ion
	/// API calls, most often used for testing.  To cluster the definitions
	/// for clarity public classes are used.
	/// </summary>
	public class IonApiUriParts
	{
		#region IonApiUriParts:Protocols

		/// <summary>
		/// Lower-case scheme names for the start of a request URI.
		/// </summary>
		public const string ION_API_URL_PART_HTTP = "http";
		public const string ION_API_URL_PART_HTTPS = "https";

		#endregion

		#region IonApiUriParts:Services

		/// <summary>
		/// Each service name carries the .ion suffix and names one area of the API.
		/// </summary>
		public const string ION_API_URL_PART_SERVICES_APPLICATION = "application.ion";
		public const string ION_API_URL_PART_SERVICES_CONFIG = "configuration.ion";
		public const string ION_API_URL_PART_SERVICES_DEVICE = "device.ion";
		public const string ION_API_URL_PART_SERVICES_IO = "io.ion";
		public const string ION_API_URL_PART_SERVICES_MEDIA = "media.ion";
		public const string ION_API_URL_PART_SERVICES_SECURITY = "security.ion";
		public const string ION_API_URL_PART_SERVICES_SYSTEM = "system.ion";
		public const string ION_API_URL_PART_SERVICES_DISTRIBUTEDNETWORK = "dnetwork.ion";
        public const string ION_API_URL_PART_SERVICES_BLUETOOTH = "bluetooth.ion";
        
		#endregion

		#region IonApiUriParts:Request Types

		/// <summary>
		/// The two request kinds; IonApiRequestType has a member for each.
		/// </summary>
		public const string ION_API_URL_PART_SELECT = "sel";
		public const string ION_API_URL_PART_ACTION = "action";

		#endregion
	}
}
