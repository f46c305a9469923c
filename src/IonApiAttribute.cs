namespace IonApi
{
	/// <summary>
	/// Instances of this class are used by the Ion API Client 
	/// to provide RPC results.
	/// </summary>
	public class IonApiAttribute
	{
		#region IonApiAttribute:Members

		/// <summary>
		/// New instances count as read from the device and unchanged until these flags are set
		/// otherwise.
		/// </summary>
		public bool FromServer = true;
		public bool Changed = false;

		public string ComponentName { get; set; }
		public string Name { get; set; }
		public string Value { get; set; }
		public string PossibleVals { get; set; } // Pipe-separated possible values used primarily for combo boxes.
        public string PossibleValSeparator { get; set; } // This may be a specific character (if a pipe character is present in one of the possible values, for example.)
        public string MeasuringUnit { get; set; }

		#endregion
	}
}
