namespace IonApi
{
	/// <summary>
	/// An enumeration of supported HTTP methods that can be sent to an Ion.
	/// </summary>
	public enum IonApiHttpMethod
	{
		/// <summary>
		/// Get is zero, so an unset method defaults to Get.
		/// </summary>
		Get,
		Post
	};
}
