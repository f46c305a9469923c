namespace IonApi
{
	/// <summary>
	/// An enumeration of supported protocols that can be used while sending
	/// HTTP requests to an Ion, either using HTTP or HTTPS.
	/// </summary>
	public enum IonApiProtocol
	{
        /// <summary>
        /// HTTP is zero, so an unset protocol defaults to plain HTTP.
        /// </summary>
        HTTP,
        HTTPS
    };
}
