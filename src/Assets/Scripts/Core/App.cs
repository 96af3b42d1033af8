using UnityEngine;

namespace rpg
{
  public static class App
  {
    public static void Init()
    {
      if (!Main.loaded)
        new GameObject("@main").AddComponent<Main>();
    }

    public static void OnBeginFrame()
    {
    }

    public static void OnEndFrame()
    {
    }

    public static void OnApplicationPause(bool pause)
    {
    }

    public static void OnApplicationQuit()
    {
    }

    public static void Error(string message)
    {
      Debug.LogError(message);
    }
  }
}
