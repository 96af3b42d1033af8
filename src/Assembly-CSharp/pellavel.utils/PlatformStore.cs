namespace pellavel.utils
{
	public static class PlatformStore
	{
		// the review prompt is a mobile store's; the standalone build's store has none
		public static void RequestStoreReview()
		{
			LOG.Log("PlatformStore: no store review on ", pellavel.unity.Platform.name);
		}
	}
}
