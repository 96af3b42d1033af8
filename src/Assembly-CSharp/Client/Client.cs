namespace Unity.Cloud.UserReporting.Client {
	/// <summary>
	/// Chooses when to gather, if ever.
	/// </summary>
	public enum MetricsGatheringMode {
		/// <summary>
		/// Gathers metrics automatically based upon UserReporting settings.
		/// </summary>
		Automatic,

		/// <summary>
		/// Gathers metrics during or just before calling Send.
		/// </summary>
		Manual,

		/// <summary>
		/// Gathering of metrics is disables, devices will not appear in the list of devices.
		/// </summary>
		Disabled,
	}
}
