// Stand-in for the SteamManager helper script that ships with Steamworks.NET: starts Steam on Awake; Initialized stays false here.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	static SteamManager s_instance;
	bool m_initialized;

	public static bool Initialized { get { return s_instance != null && s_instance.m_initialized; } }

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

	void OnDestroy()
	{
		if (s_instance == this) s_instance = null;
	}
}
