// Stand-in for the SteamManager helper script that ships with Steamworks.NET: the first ask starts it (an object kept across
// scenes), its Awake starts Steam, and each frame it hands Steam's results to their callbacks.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	static SteamManager s_instance;
	bool m_initialized;

	public static bool Initialized
	{
		get
		{
			if (s_instance == null) new GameObject("SteamManager").AddComponent<SteamManager>();
			return s_instance.m_initialized;
		}
	}

	void Awake()
	{
		if (s_instance != null)
		{
			Destroy(gameObject);
			return;
		}
		s_instance = this;
		DontDestroyOnLoad(gameObject);
		m_initialized = SteamAPI.Init();
	}

	void Update()
	{
		if (m_initialized) SteamAPI.RunCallbacks();
	}

	void OnDestroy()
	{
		if (s_instance == this) s_instance = null;
	}
}
