/*
 * Static facade that picks one interstitial ad network, plus lists of more-app and rewarded-video
 * providers, from JSON parameters, and gates every request behind shared state. Init runs once: it
 * reads parameters from PlayerPrefs or a bundled resource, falling back to built-in defaults. It
 * then draws a network by weighted random choice and creates the other providers in descending
 * priority. Interstitials follow LoadAd then ShowAd per named place, each checked against the
 * no-ads flag, the experience threshold, the place's probability, a three-minute gap outside test
 * mode and whether an ad is on screen. More-app and rewarded-video calls first choose a provider
 * per place or reward, and later calls reuse that choice.
 */
using UnityEngine;
using System.Collections.Generic;

namespace pellavel.ads
{
	public static class AdManager
	{
		/// <summary>
		/// Set by SetExperience; places with checkExp load and show nothing until it is true.
		/// </summary>
		private static bool m_hasGoodExperience = false;
		/// <summary>
		/// Experience threshold: 1 until Init replaces it with adsGoodExp from the parameters,
		/// which is 3 in the defaults.
		/// </summary>
		private static int m_goodExperience = 1;
		/// <summary>
		/// When true, ShouldLoadAds and ShouldShowAds refuse every interstitial; the more-app and
		/// rewarded-video calls do not read it.
		/// </summary>
		private static bool m_noAds = false;
		/// <summary>
		/// Taken from Debug.isDebugBuild in Init; it skips the gap between shows and is passed to
		/// every provider's Init.
		/// </summary>
		private static bool m_testMode = false;
		private static bool m_initialized = false;

		private static IAdSystem m_adSystem = null;
		/// <summary>
		/// True from a successful ShowAd until any provider calls OnDismissAds; while set, it
		/// blocks LoadAd and ShowAd.
		/// </summary>
		private static bool m_onShowingAd = false;

		/// <summary>
		/// Per-place settings plus the loaded flag: prob is the chance that a LoadAd call actually
		/// requests an ad, and checkExp ties the place to the experience threshold.
		/// </summary>
		private class AdPlace
		{
			public float prob = 0f;
			public bool checkExp = true;

			/// <summary>
			/// Set by a successful LoadAd and cleared by ShowAd before the network is asked to
			/// show, so each show needs a new load.
			/// </summary>
			public bool ready = false;

			/// <summary>
			/// Lets callers write if (!place) as a null test on lookups from GetAdPlace.
			/// </summary>
			public static implicit operator bool(AdPlace r)
			{
				return r != null;
			}
		}

		/// <summary>
		/// Place name to settings; Init replaces the whole dictionary, so lookups before Init see
		/// this empty one.
		/// </summary>
		private static Dictionary<string, AdPlace> m_adPlaces = new Dictionary<string, AdPlace>();

		/// <summary>
		/// Starts at float.MinValue so the gap check never holds back the first ShowAd.
		/// </summary>
		private static float m_lastAdsTime = float.MinValue;
		/// <summary>
		/// Minimum seconds between shown interstitials (180), compared against
		/// Time.realtimeSinceStartup.
		/// </summary>
		private const float MID_ADS_TIME = 3 * 60f;

		private static List<IMoreAppAd> m_moreApps = new List<IMoreAppAd>();
		/// <summary>
		/// Provider chosen for each place by ChooseMoreApp; the other more-app calls read it.
		/// </summary>
		private static Dictionary<string, IMoreAppAd> m_currentMoreApps = new Dictionary<string, IMoreAppAd>();

		private static List<IRewardedVideoAdSystem> m_videoSystems = new List<IRewardedVideoAdSystem>();
		/// <summary>
		/// Provider chosen for each reward by ChooseRewardedVideoSystem; the show and reward-info
		/// calls read it.
		/// </summary>
		private static Dictionary<string, IRewardedVideoAdSystem> m_currentVideoSystems = new Dictionary<string, IRewardedVideoAdSystem>();

		/// <summary>
		/// Parsed ad parameters, prefilled with the default places; LoadAdParams overwrites parts
		/// of them from JSON.
		/// </summary>
		private class AdParams
		{
			public class AdPriority
			{
				public string adName;
				public float priority;

				/// <summary>
				/// Orders by descending priority, so higher values come first after Sort; equal
				/// priorities may end up in either order because List.Sort is not stable.
				/// </summary>
				public static int SortFunc(AdPriority p1, AdPriority p2)
				{
					if (p1.priority > p2.priority)
						return -1;

					if (p1.priority < p2.priority)
						return 1;

					return 0;
				}
			}

			public int adsGoodExp = 3;
			public Dictionary<string, AdPlace> adsPlaces = new Dictionary<string, AdPlace>();
			public List<AdPriority> adSystems = new List<AdPriority>();
			public List<AdPriority> moreAppPriority = new List<AdPriority>();
			public List<AdPriority> rewardedVideoPriority = new List<AdPriority>();

			public AdParams()
			{
				// Defaults: six places load with certainty behind the experience check, while the
				// three tutorial places have prob 0, so ShouldLoadAds always refuses them.
				adsPlaces.Add("app_launch", new AdPlace() { prob = 1f, checkExp = true });
				adsPlaces.Add("app_resume", new AdPlace() { prob = 1f, checkExp = true });
				adsPlaces.Add("main_menu", new AdPlace() { prob = 1f, checkExp = true });
				adsPlaces.Add("map", new AdPlace() { prob = 1f, checkExp = true });
				adsPlaces.Add("options", new AdPlace() { prob = 1f, checkExp = true });
				adsPlaces.Add("level_complete", new AdPlace() { prob = 1f, checkExp = true });
				adsPlaces.Add("tutorial_start", new AdPlace() { prob = 0f, checkExp = false });
				adsPlaces.Add("tutorial_end", new AdPlace() { prob = 0f, checkExp = false });
				adsPlaces.Add("tutorial_skip", new AdPlace() { prob = 0f, checkExp = false });
			}

			/// <summary>
			/// Only the more-app and rewarded-video lists are sorted; the order of adSystems
			/// matters only for the fallback in GetAdSystemName.
			/// </summary>
			public void SortPriorities()
			{
				moreAppPriority.Sort(AdPriority.SortFunc);
				rewardedVideoPriority.Sort(AdPriority.SortFunc);
			}

			/// <summary>
			/// Weighted random pick in which each system owns a slice of [0, total) as wide as its
			/// priority. Example: A=2 and B=1 give total 3 and bounds [2, 3]; a draw of 0.4 gives
			/// value 1.2 and picks A, while a draw of 0.8 gives 2.4 and picks B.
			/// </summary>
			public string GetAdSystemName()
			{
				float total = 0f;
				for (int i = 0; i < adSystems.Count; ++i)
					total += adSystems[i].priority;

				List<float> bounds = new List<float>(adSystems.Count);
				float sum = 0f;
				for (int i = 0; i < adSystems.Count; ++i)
				{
					bounds.Add(adSystems[i].priority + sum);
					sum += adSystems[i].priority;
				}

				float value = pellavel.math.Random.Default.nextFloat * total;
				for (int i = 0; i < adSystems.Count; ++i)
				{
					if (value < bounds[i])
						return adSystems[i].adName;
				}

				// Reached when value is not below the last bound or when the list is empty; an
				// empty list yields an empty name.
				if (adSystems.Count <= 0)
					return "";

				return adSystems[0].adName;
			}

			/// <summary>
			/// Removes every entry with this name, so Init's retry loop can't draw it again.
			/// </summary>
			public void RemoveAdSystem(string name)
			{
				adSystems.RemoveAll((AdPriority ad) => ad.adName == name);
			}
		}

		private static IAdSystem CreateAdSystem(string adSystemName)
		{
			return null;
		}

		/// <summary>
		/// Runs once and later calls return at once, so parameters saved by SetAdsParams take
		/// effect only on a later run.
		/// </summary>
		public static void Init()
		{
			if (m_initialized)
				return;

			AdParams adps = LoadAdParams();

			// No stored or bundled parameters parsed, so the defaults apply: the built-in places,
			// with no ad systems, no more-app providers and no video providers.
			if (adps == null)
			{
				adps = new AdParams ();
			}

			m_goodExperience = adps.adsGoodExp;
			m_adPlaces = adps.adsPlaces;

			m_testMode = Debug.isDebugBuild;

			bool enableLogging = Debug.isDebugBuild;

			// Draws names until one creates a system. Each failed name is removed, so the loop
			// ends once the list is empty; m_adSystem then stays null, and LoadAd and ShowAd
			// return false.
			while (m_adSystem == null && adps.adSystems.Count > 0)
			{
				string adSystemName = adps.GetAdSystemName();
				m_adSystem = CreateAdSystem (adSystemName);
				if (m_adSystem != null) {
					m_adSystem.Init (OnDismissAds, m_testMode, enableLogging);
					break;
				}
				
				adps.RemoveAdSystem(adSystemName);
			}

			// init more applications
			InitMoreApp(adps, enableLogging);

			// init rewarded videos
			InitVideoRewards(adps, enableLogging);

			// Set last; until then, the public calls that check it return their failure value.
			m_initialized = true;
		}

		public static void SetNoAdsMode(bool enable)
		{
			m_noAds = enable;
		}

		/// <summary>
		/// Compares against the threshold current at the time of the call. Before Init that
		/// threshold is 1, and the result is not recomputed when Init changes it. Example: with
		/// goodExp 3, SetExperience(2) leaves checkExp places blocked.
		/// </summary>
		public static void SetExperience(int value)
		{
			m_hasGoodExperience = value >= m_goodExperience;
		}

		public static void ManualUpdate()
		{
			foreach (IRewardedVideoAdSystem videoSystem in m_videoSystems)
			{
				videoSystem.ManualUpdate();
			}
		}

		/// <summary>
		/// An already loaded place returns true without a new request, and the random draw in
		/// ShouldLoadAds may decline even when every other check passes.
		/// </summary>
		public static bool LoadAd(string adPlace)
		{
			if (!m_initialized || m_adSystem == null)
				return false;

			AdPlace place = GetAdPlace(adPlace);
			if (!place)
				return false;

			if (place.ready)
				return true;

			if (m_onShowingAd)
				return false;

			if (!ShouldLoadAds (adPlace))
				return false;

			bool ready = m_adSystem.LoadAd (adPlace);
			place.ready = ready;
			return ready;
		}

		/// <summary>
		/// Order matters here: the ready flag is cleared before the network call, and m_lastAdsTime
		/// is stamped even if the network fails to show. A failed show therefore still starts the
		/// 180-second gap and needs a fresh LoadAd.
		/// </summary>
		public static bool ShowAd(string adPlace)
		{
			if (!m_initialized || m_adSystem == null)
				return false;

			AdPlace place = GetAdPlace(adPlace);
			if (!place)
				return false;

			if (!place.ready)
				return false;

			float time = Time.realtimeSinceStartup;

			if (!m_testMode) {
				// Example: a show at 100 s blocks any other show until 280 s.
				if (m_lastAdsTime + MID_ADS_TIME > time)
					return false;
			}

			if (m_onShowingAd)
				return false;

			if (!ShouldShowAds (adPlace))
				return false;

			place.ready = false;

			bool show = m_adSystem.ShowAd (adPlace);
			m_onShowingAd = show;

			m_lastAdsTime = time;

			return show;
		}

		/// <summary>
		/// Returns null for a null or empty name or for an unknown place.
		/// </summary>
		private static AdPlace GetAdPlace(string place)
		{
			if (string.IsNullOrEmpty(place))
				return null;

			AdPlace pl;
			if (!m_adPlaces.TryGetValue(place, out pl))
				return null;

			return pl;
		}

		/// <summary>
		/// Every provider receives this as its dismissal callback, so a dismissal from any provider
		/// clears the showing flag.
		/// </summary>
		private static void OnDismissAds()
		{
			m_onShowingAd = false;
		}

		/// <summary>
		/// Probability draw: with prob 0.25, about one call in four requests an ad, and a prob of 0
		/// or below always refuses.
		/// </summary>
		private static bool ShouldLoadAds(string adPlace)
		{
			if (m_noAds)
				return false;

			AdPlace place = GetAdPlace(adPlace);
			if (!place)
				return false;

			if (place.checkExp && !m_hasGoodExperience)
				return false;

			float prob = place.prob;

			if (prob <= 0f)
				return false;

			return pellavel.math.Random.Default.nextFloat <= prob;
		}

		/// <summary>
		/// Same gates as ShouldLoadAds without the random draw, so a loaded ad is refused only if
		/// no-ads mode or the experience check changed after loading.
		/// </summary>
		private static bool ShouldShowAds(string adPlace)
		{
			if (m_noAds)
				return false;

			AdPlace place = GetAdPlace(adPlace);
			if (!place)
				return false;

			if (place.checkExp && !m_hasGoodExperience)
				return false;

			return true;
		}

		/// <summary>
		/// Checks the JSON by parsing it and stores it under ads.params only when parsing yields
		/// parameters; the running configuration is left as it is.
		/// </summary>
		public static void SetAdsParams(string jsonString)
		{
			if (string.IsNullOrEmpty(jsonString))
				return;

			AdParams adps = LoadAdParams ( jsonString );
			if (adps == null)
				return;

			PlayerPrefs.SetString ("ads.params", jsonString);
			PlayerPrefs.Save ();
		}

		/// <summary>
		/// Stored parameters win over the bundled Core/pellavel_data resource, and an unparsable
		/// stored string falls through to the resource; null means neither source gave parameters.
		/// </summary>
		private static AdParams LoadAdParams()
		{
			string jsonString = PlayerPrefs.GetString ("ads.params");
			if (!string.IsNullOrEmpty (jsonString)) {
				AdParams res = LoadAdParams ( jsonString );
				if (res != null)
					return res;
			}

			TextAsset jsonTextAsset = Resources.Load<TextAsset> ("Core/pellavel_data");
			if (!jsonTextAsset || string.IsNullOrEmpty(jsonTextAsset.text))
				return null;

			jsonString = jsonTextAsset.text;
			// The text was already copied into jsonString, so the asset can be unloaded before
			// parsing.
			Resources.UnloadAsset (jsonTextAsset);

			return LoadAdParams (jsonString);
		}

		/// <summary>
		/// Expected shape: a root ads object, then an object per Platform.name holding ads
		/// (goodExp, places, priorities), moreApp and rewardedVideo. A missing root or platform
		/// object gives null, missing sections keep the defaults, and any exception is logged and
		/// also gives null.
		/// </summary>
		private static AdParams LoadAdParams(string jsonString)
		{
			try {
				JsonData json = JsonData.ParseJson (jsonString);
				JsonData jsonAds;
				if (!json || !json.GetObject ("ads", out jsonAds))
					return null;

				string platformName = pellavel.unity.Platform.name;
				JsonData jsonPlatform;
				if (!jsonAds.GetObject (platformName, out jsonPlatform))
					return null;

				AdParams adps = new AdParams ();

				JsonData jsonInterstitial;
				if (jsonPlatform.GetObject ("ads", out jsonInterstitial)) {
					jsonInterstitial.GetInt ("goodExp", out adps.adsGoodExp);

					JsonData jsonPlaces;
					if (jsonInterstitial.GetObject ("places", out jsonPlaces)) {
						// A places object replaces all default places, even if none of its entries
						// turns out valid.
						adps.adsPlaces.Clear ();

						foreach (JsonValue value in jsonPlaces.GetObjectEmumerator ()) {
							string placeName;
							JsonData jsonPlace;
							// Skips entries without a key or an object value, and skips duplicate
							// names, so the first entry for a name wins.
							if (!value.GetPairKey (out placeName) || adps.adsPlaces.ContainsKey (placeName) || !value.GetPairValue_Object (out jsonPlace))
								continue;

							AdPlace place = new AdPlace ();
							double prob;
							bool checkExp;
							// A place needs both prob and checkExp; an entry missing either is
							// dropped.
							if (jsonPlace.GetDouble ("prob", out prob) && jsonPlace.GetBool ("checkExp", out checkExp)) {
								place.prob = (float)prob;
								place.checkExp = checkExp;
								adps.adsPlaces.Add (placeName, place);
							}
						}
					}

					JsonData jsonPriorities;
					if (jsonInterstitial.GetObject ("priorities", out jsonPriorities)) {
						foreach (JsonValue value in jsonPriorities.GetObjectEmumerator ()) {
							if (!value.isPair)
								continue;

							AdParams.AdPriority priority = new AdParams.AdPriority ();
							// Only positive weights enter the network draw; zero or negative
							// entries are skipped.
							if (!value.GetPairValue_Float (out priority.priority) || priority.priority <= 0f)
								continue;

							value.GetPairKey (out priority.adName);
							adps.adSystems.Add (priority);
						}
					}
				}

				JsonData jsonMoreApp;
				if (jsonPlatform.GetObject ("moreApp", out jsonMoreApp)) {
					foreach (JsonValue value in jsonMoreApp.GetObjectEmumerator ()) {
						if (!value.isPair)
							continue;

						AdParams.AdPriority priority = new AdParams.AdPriority ();
						// Non-positive priorities are kept here, but InitMoreApp skips them.
						if (!value.GetPairValue_Float (out priority.priority))
							continue;

						value.GetPairKey (out priority.adName);
						adps.moreAppPriority.Add (priority);
					}
				}

				JsonData jsonRewardedVideo;
				if (jsonPlatform.GetObject ("rewardedVideo", out jsonRewardedVideo)) {
					foreach (JsonValue value in jsonRewardedVideo.GetObjectEmumerator ()) {
						if (!value.isPair)
							continue;

						AdParams.AdPriority priority = new AdParams.AdPriority ();
						// Non-positive priorities are kept here, but InitVideoRewards skips them.
						if (!value.GetPairValue_Float (out priority.priority))
							continue;

						value.GetPairKey (out priority.adName);
						adps.rewardedVideoPriority.Add (priority);
					}
				}

				// Sorting here makes Init create the more-app and video providers in descending
				// priority, which is the order the Choose methods scan.
				adps.SortPriorities ();
				return adps;
			}
			catch (System.Exception e) {
				LOG.Exception ("ads", e);
				return null;
			}
		}

		private static IMoreAppAd CreateMoreAppAd(string adSystemName)
		{
			return null;
		}

		/// <summary>
		/// Records the first provider, in priority order, that shows badges, or else the first that
		/// is available at zero badges. When neither exists it returns false but leaves the first
		/// provider recorded, so GetMoreAppBadges and ShowMoreApp still use that provider.
		/// </summary>
		private static bool ChooseMoreApp(string adPlace)
		{
			if (!m_initialized || m_moreApps.Count == 0)
				return false;

			if (!m_currentMoreApps.ContainsKey (adPlace))
				m_currentMoreApps.Add (adPlace, null);

			m_currentMoreApps[adPlace] = m_moreApps[0];

			foreach (IMoreAppAd moreApp in m_moreApps) {
				if (moreApp.GetMoreAppBadges (adPlace) != 0) {
					m_currentMoreApps[adPlace] = moreApp;
					return true;
				}
			}

			foreach (IMoreAppAd moreApp in m_moreApps) {
				if (moreApp.MoreAppAvailableWhenZero (adPlace)) {
					m_currentMoreApps[adPlace] = moreApp;
					return true;
				}
			}

			return false;
		}

		private static void InitMoreApp(AdParams adps, bool enableLogging)
		{
			// Creates providers in sorted order and leaves out those that fail to create, so index
			// 0 of m_moreApps is the highest-priority provider that was created.
			foreach (AdParams.AdPriority priority in adps.moreAppPriority) {
				if (priority.priority <= 0f)
					continue;

				IMoreAppAd moreApp = CreateMoreAppAd (priority.adName);
				if (moreApp != null) {
					moreApp.Init (OnDismissAds, m_testMode, enableLogging);
					m_moreApps.Add (moreApp);
				}
			}
		}

		/// <summary>
		/// Reads the provider recorded by ChooseMoreApp, so it returns 0 for a place until
		/// LoadMoreApp has run for it.
		/// </summary>
		public static int GetMoreAppBadges(string adPlace)
		{
			if (!m_initialized)
				return 0;

			IMoreAppAd moreApp = GetMoreAds (adPlace);
			if (moreApp == null)
				return 0;

			return moreApp.GetMoreAppBadges (adPlace);
		}

		public static bool MoreAppAvailableWhenZero(string adPlace)
		{
			if (!m_initialized)
				return false;

			IMoreAppAd moreApp = GetMoreAds (adPlace);
			if (moreApp == null)
				return false;

			return moreApp.MoreAppAvailableWhenZero (adPlace);
		}

		public static bool LoadMoreApp(string adPlace)
		{
			if (!m_initialized)
				return false;

			if (!ChooseMoreApp (adPlace))
				return false;

			IMoreAppAd moreApp = GetMoreAds (adPlace);
			return moreApp != null && moreApp.LoadMoreApp (adPlace);
		}

		/// <summary>
		/// Needs an earlier LoadMoreApp for the place; without one no provider is recorded and it
		/// returns false.
		/// </summary>
		public static bool ShowMoreApp(string adPlace)
		{
			if (!m_initialized)
				return false;

			IMoreAppAd moreApp = GetMoreAds (adPlace);
			return moreApp != null && moreApp.ShowMoreApp (adPlace);
		}

		private static IMoreAppAd GetMoreAds(string place)
		{
			if (string.IsNullOrEmpty (place))
				return null;

			IMoreAppAd moreApp;
			if (!m_currentMoreApps.TryGetValue (place, out moreApp))
				return null;

			return moreApp;
		}

		private static IRewardedVideoAdSystem CreateRewardedVideoAdSystem(string adSystemName)
		{
			return null;
		}

		private static void InitVideoRewards(AdParams adps, bool enableLogging)
		{
			foreach (AdParams.AdPriority priority in adps.rewardedVideoPriority) {
				if (priority.priority <= 0f)
					continue;

				IRewardedVideoAdSystem videoSystem = CreateRewardedVideoAdSystem (priority.adName);
				if (videoSystem != null) {
					videoSystem.Init (OnDismissAds, m_testMode, enableLogging);
					m_videoSystems.Add (videoSystem);
				}
			}
		}

		/// <summary>
		/// Records the first provider, in priority order, that has a video for the reward. A new
		/// reward starts as null, and if no provider has a video, an earlier choice for that reward
		/// is kept.
		/// </summary>
		private static bool ChooseRewardedVideoSystem(string reward)
		{
			if (!m_initialized || m_videoSystems.Count == 0)
				return false;

			if (!m_currentVideoSystems.ContainsKey (reward))
				m_currentVideoSystems.Add (reward, null);

			foreach (IRewardedVideoAdSystem videoSystem in m_videoSystems) {
				if (videoSystem.IsVideoAvailable (reward)) {
					m_currentVideoSystems[reward] = videoSystem;
					return true;
				}
			}

			return false;
		}

		public static bool isRewardedVideoSupported
		{
			// Does not check initialization; before Init the list is empty, so it reads false.
			get { return m_videoSystems.Count != 0; }
		}

		public static bool onVideo
		{
			get
			{
				if (!m_initialized)
					return false;

				foreach (IRewardedVideoAdSystem videoSystem in m_videoSystems) {
					if (videoSystem.onVideo)
						return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Call this before the currency, amount and show calls for a reward, because only this
		/// path records which provider serves that reward.
		/// </summary>
		public static bool IsVideoAvailable(string reward)
		{
			if (!m_initialized)
				return false;

			if (!ChooseRewardedVideoSystem (reward))
				return false;

			IRewardedVideoAdSystem videoSystem = m_currentVideoSystems[reward];
			return videoSystem != null && videoSystem.IsVideoAvailable (reward);
		}

		/// <summary>
		/// Sums the pending reward from all providers, not only the chosen one; DropVideoReward
		/// likewise clears it on all of them.
		/// </summary>
		public static int GetVideoReward(string reward)
		{
			if (!m_initialized)
				return 0;

			int amount = 0;
			foreach (IRewardedVideoAdSystem videoSystem in m_videoSystems) {
				amount += videoSystem.GetVideoReward (reward);
			}
			return amount;
		}

		public static void DropVideoReward(string reward)
		{
			if (!m_initialized)
				return;

			foreach (IRewardedVideoAdSystem videoSystem in m_videoSystems) {
				videoSystem.DropVideoReward (reward);
			}
		}

		public static string GetVideoRewardCurrencyName(string reward)
		{
			if (!m_initialized)
				return "";

			IRewardedVideoAdSystem videoSystem;
			if (!m_currentVideoSystems.TryGetValue (reward, out videoSystem) || videoSystem == null)
				return "";

			return videoSystem.GetVideoRewardCurrencyName (reward);
		}

		public static int GetVideoRewardAmount(string reward)
		{
			if (!m_initialized)
				return 0;

			IRewardedVideoAdSystem videoSystem;
			if (!m_currentVideoSystems.TryGetValue (reward, out videoSystem) || videoSystem == null)
				return 0;

			return videoSystem.GetVideoRewardAmount (reward);
		}

		/// <summary>
		/// Uses the provider recorded by IsVideoAvailable and returns false if none was recorded.
		/// </summary>
		public static bool ShowRewardedVideo(string reward)
		{
			if (!m_initialized)
				return false;

			IRewardedVideoAdSystem videoSystem;
			if (!m_currentVideoSystems.TryGetValue (reward, out videoSystem) || videoSystem == null)
				return false;

			return videoSystem.ShowRewardedVideo (reward);
		}
	}
}
