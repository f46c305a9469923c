namespace IonApi
{
	/// <summary>
	/// This public class defines hardware specific users that may exist
	/// in Ion.
	/// </summary>
	public class IonApiUsers
	{
		/// <summary>
		/// Account names defined by the hardware, given as exact lower-case strings.
		/// </summary>
		public const string ION_API_USER_ADMIN = "admin";
		public const string ION_API_USER_SYSTEM = "system";
	}
}
