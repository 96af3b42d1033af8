namespace Unity.Cloud.UserReporting {
	using Unity.Cloud.UserReporting.Client;
	using Unity.Screenshots;

	/// <summary>
	/// Provides hints on how the screenshot should be scaled to best preserve relevant information.
	/// </summary>
	public enum UserReportAppearanceHint {
		/// <summary>
		/// Normal scaling algorithm should be applied.
		/// </summary>
		Normal,

		/// <summary>
		/// The screenshot is mostly landscape.
		/// </summary>
		Landscape,

		/// <summary>
		/// The screenshot is mostly portrait.
		/// </summary>
		Portrait,

		/// <summary>
		/// The screenshot is very fine and detailed, so more conservative scaling operation should be applied.
		/// </summary>
		Large,
	}

	/// <summary>
	/// Indicates urgency of a log event.
	/// </summary>
	public enum UserReportEventLevel {
		/// <summary>
		/// Indicates an information event, notable but not requiring user attention.
		/// </summary>
		Info,

		/// <summary>
		/// Indicates a success event, notable but not requiring user attention.
		/// </summary>
		Success,

		/// <summary>
		/// Indicates a warning event, which has a good chance of revealing a bug or another issue.
		/// </summary>
		Warning,

		/// <summary>
		/// Indicates an error event which definitely reveals a bug.
		/// </summary>
		Error
	}
}
