namespace IonApi
{
	/// <summary>
	/// Internal delegate used for signaling result events for 
	/// IonApiClient instances.
	/// </summary>
	internal delegate void IonApiResultDelegate(IonApiCallStatus callStatus, IonApiResultArgs args);
    /// <summary>
    /// part is null when the keep-alive timeout reports Error.
    /// </summary>
    internal delegate void IonApiMultipartDelegate(IonApiCallStatus callStatus, byte [] part);
}
