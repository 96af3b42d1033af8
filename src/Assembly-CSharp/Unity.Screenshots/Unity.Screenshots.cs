namespace Unity.Screenshots {
	using UnityEngine;

	/// <summary>
	/// Indicates if the screenshot should be transformed before it is sent to the server.
	/// </summary>
	public enum ScreenshotType {
		/// <summary>
		/// In the original, uncompressed form.
		/// </summary>
		Raw,

		/// <summary>
		/// In the PNG compressed form, existing PNG will be reused if available, lossless compression is applied otherwise.
		/// </summary>
		Png,
	}
}
