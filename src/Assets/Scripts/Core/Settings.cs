/*
 * Keeps the player's preferences as a data contract: game options, graphics options, language,
 * name, input state, social data, sound and music volume and the server config URL. Defaults come
 * from the property initializers, and the OnDeserialized hook puts back the two nested groups when
 * loaded data leaves them null. GraphicsSettings.Apply pushes the graphics values into Unity's
 * quality and screen settings.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using UnityEngine;
using pellavel.unity;

namespace rpg
{
  [DataContract]
  public class Settings
  {
    [DataContract]
    public class GameSettings
    {
      [DataMember] public bool autoAttack { get; set; } = true;
      [DataMember] public bool showCoopIndicator { get; set; } = true;
      [DataMember] public bool friendlyKick { get; set; }
      [DataMember] public bool showMoveStick { get; set; } = true;
      [DataMember] public bool allowCrossplay { get; set; } = true;
    }

    [DataContract]
    public class GraphicsSettings
    {
      [DataMember] public bool bloom { get; set; } = true;
      [DataMember] public bool colorGrading { get; set; } = true;
      [DataMember] public bool fullscreen { get; set; } = true;
      [DataMember] public bool vsynk { get; set; } = true;
      [DataMember] public App.AntiAlliazingMode antiAliasingMode { get; set; } = App.AntiAlliazingMode.X2;
      [DataMember] public int resolutionIndex { get; set; } = -1;

      /// <summary>
      /// False on mobile and console platforms; there availableResolutions is empty and Apply
      /// leaves resolution and fullscreen untouched.
      /// </summary>
      public bool resolutionChangesSupported { get { return !Application.isMobilePlatform && !Platform.console; } }
      public Resolution[] availableResolutions { get { return resolutionChangesSupported ? Screen.resolutions : new Resolution[0]; } }
      public App.AntiAlliazingMode maxPlatformSupportedAntialiazing { get { return Application.isMobilePlatform ? App.AntiAlliazingMode.X2 : App.AntiAlliazingMode.X8; } }

      public App.AntiAlliazingMode ClampMaxAntialiazing(App.AntiAlliazingMode mode)
      {
        // Relies on the enum order: on mobile any mode above X2 becomes X2, elsewhere the cap is
        // X8.
        return mode > maxPlatformSupportedAntialiazing ? maxPlatformSupportedAntialiazing : mode;
      }

      public void Apply()
      {
        QualitySettings.vSyncCount = vsynk ? 1 : 0;
        var aa = ClampMaxAntialiazing(antiAliasingMode);
        // Off means no multisampling; otherwise the mode's integer value n gives 1 << n samples,
        // so a value of 3 gives 8.
        QualitySettings.antiAliasing = aa == App.AntiAlliazingMode.Off ? 0 : 1 << (int)aa;
        if (!resolutionChangesSupported)
          return;
        var resolutions = availableResolutions;
        // An index out of range, including the default -1, falls back to the last entry and is
        // written back; with 5 resolutions it becomes 4, with none it becomes -1.
        if (resolutionIndex < 0 || resolutionIndex >= resolutions.Length)
          resolutionIndex = resolutions.Length - 1;
        // Still -1 only when the list is empty, so then only the fullscreen flag is set.
        if (resolutionIndex >= 0)
          Screen.SetResolution(resolutions[resolutionIndex].width, resolutions[resolutionIndex].height, fullscreen);
        else
          Screen.fullScreen = fullscreen;
      }
    }

    [DataMember] public string language { get; set; }
    [DataMember] public string playerName { get; private set; }
    [DataMember] public GameSettings game { get; private set; } = new GameSettings();
    [DataMember] public string serverConfigUrl { get; set; } = GlobalParams.QH_SITE_URL + "/config.json";
    [DataMember] public GraphicsSettings graphics { get; private set; } = new GraphicsSettings();
    [DataMember] public GameInput.State input { get; set; }
    [DataMember] public object social { get; set; }
    [DataMember, DefaultValue(1f)] public float soundVolume { get; set; } = 1;
    [DataMember, DefaultValue(1f)] public float musicVolume { get; set; } = 1;

    /// <summary>
    /// Restores the nested groups when the loaded data lacks them, since their initializers may not
    /// run during deserialization.
    /// </summary>
    [OnDeserialized]
    void OnDeserialized(StreamingContext context)
    {
      if (game == null) game = new GameSettings();
      if (graphics == null) graphics = new GraphicsSettings();
    }

    public void SetPlayerName(string name)
    {
      playerName = name;
    }
  }
}
