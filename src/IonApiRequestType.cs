using System;

namespace IonApi
{
	/// <summary>
	/// An enumeration of supported request types that can be 
	/// sent to an Ion (select or action).
	/// </summary>
	public enum IonApiRequestType
	{
		/// <summary>
		/// Select is zero, so an unset request type defaults to Select.
		/// </summary>
		Select,
		Action
	};
}
