/*
 * Keeps one MonoBehaviour alive across scene loads and forwards frame, pause and quit callbacks to
 * App; a second instance is destroyed in Awake, and loaded reports whether one exists.
 */
using UnityEngine;

namespace rpg
{
  public class Main : MonoBehaviour
  {
    public static bool loaded
    {
      get { return m_instance != null; }
    }

    static Main m_instance;

    void Awake()
    {
      if (m_instance)
      {
        App.Error("Main already exists");
        DestroyImmediate(gameObject);
        return;
      }

      m_instance = this;
      name = "@main";
      DontDestroyOnLoad(gameObject);
    }

    void Update()
    {
      App.OnBeginFrame();
    }

    void LateUpdate()
    {
      App.OnEndFrame();
    }

    void OnApplicationPause(bool pause)
    {
      App.OnApplicationPause(pause);
    }

    void OnApplicationQuit()
    {
      App.OnApplicationQuit();
    }
  }
}
