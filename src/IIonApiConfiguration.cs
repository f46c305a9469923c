using System;
using System.Collections.Generic;

namespace IonApi
{
	public interface IIonApiConfiguration
	{
		// Attribute indexer

		string this[String name] { get; set; }

		// Attributes

		List<string> AttributePossibleValues(string name);
		void RegisterAttribute(string name, string componentName, string value);
	}

    /// <summary>
    /// Call status information delivered in result events 
    /// signaled by IonApiClient instances.
    /// </summary>
    public enum IonApiCallStatus
	{
		/// <summary>
		/// Invalid is zero, so an unset status reads as Invalid.
		/// </summary>
		Invalid,
		Completed,
		Cancelled,
		Error,
		Multipart
	};
}
