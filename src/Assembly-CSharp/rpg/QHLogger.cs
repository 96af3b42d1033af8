/*
 * Records start-up, scene-loading, cleanup, frame and Steam milestones in the pellavel log and in
 * Unity's crash-report user metadata. Init logs the version, platform and store, then hardware and
 * screen details. The scene, cleanup, frame and Steam hooks each overwrite one fixed metadata key,
 * so a crash report carries only the latest value per key. The bool overload converts to text, and
 * every metadata write ends in one string overload that catches and logs exceptions.
 */
using UnityEngine;
using System;

namespace rpg
{
    public static class QHLogger
    {
        const string SCENE_START_LOADING = "scene_start_loading";
        const string SCENE_LOADING_COMPLETE = "scene_loading_complete";
        const string ON_CLEANUP_SCENE = "on_cleaup_scene";
        const string CURRENT_FRAME = "current_frame";
        const string STEAM_INITIALIZED = "steam_initialized";
        const string STEAM_AUTHORIZED = "steam_authorized";

        public static void Init()
        {
            pellavel.LOG.Log("Quest Hunter v" + Application.version);
            pellavel.LOG.Log("platform: " + pellavel.unity.Platform.name + ", store: " + pellavel.unity.Platform.store);
            LogSystemInfo();
            LogScreenInfo();
        }

        public static void StartLoadScene(string sceneName)
        {
            SetMetadata(SCENE_START_LOADING, sceneName);
            pellavel.LOG.Log("load scene " + sceneName);
        }

        public static void SceneLoadingComplete(string sceneName)
        {
            SetMetadata(SCENE_LOADING_COMPLETE, sceneName);
            pellavel.LOG.Log(sceneName + " loading complete");
        }

        public static void OnCleanupScene(bool on)
        {
            // True is stored when cleanup starts and false when it ends, so a crash with true
            // recorded happened mid-cleanup.
            SetMetadata(ON_CLEANUP_SCENE, on);
            pellavel.LOG.Log(on ? "start cleanup" : "cleanup done");
        }

        public static void OnSteamInitialided()
        {
            pellavel.LOG.Log("Steam initialization done");
            SetMetadata(STEAM_INITIALIZED, true);
        }

        public static void OnSteamAuthorized(bool authorized)
        {
            SetMetadata(STEAM_AUTHORIZED, authorized);
        }

        /// <summary>
        /// Stamps the same frame number into the log and the crash metadata, so both can be matched
        /// against each other.
        /// </summary>
        public static void SetCurrentFrame()
        {
            int frame = Time.frameCount;
            pellavel.LOG.SetCurrentFrame(frame);
            SetMetadata(CURRENT_FRAME, frame.ToString());
        }

        static void LogSystemInfo()
        {
            // The verbatim format string keeps its line breaks, so each field prints on its own
            // line after a leading newline.
            pellavel.LOG.Log(string.Format(@"
d_model        :{0}
d_type         :{1}
d_uid          :{2}
g_did          :{3}
gd_name        :{4}
gd_type        :{5}
gd_vendor      :{6}
gd_vendorid    :{7}
gd_version     :{8}
gd_shaderlevel :{9}
gd_memorysize  :{10}
os             :{11}
osf            :{12}
p_type         :{13}
p_freq         :{14}
s_memorysize   :{15}
",
SystemInfo.deviceModel
, SystemInfo.deviceType
, SystemInfo.deviceUniqueIdentifier
, SystemInfo.graphicsDeviceID
, SystemInfo.graphicsDeviceName
, SystemInfo.graphicsDeviceType
, SystemInfo.graphicsDeviceVendor
, SystemInfo.graphicsDeviceVendorID
, SystemInfo.graphicsDeviceVersion
, SystemInfo.graphicsShaderLevel
, SystemInfo.graphicsMemorySize
, SystemInfo.operatingSystem
, SystemInfo.operatingSystemFamily
, SystemInfo.processorType
, SystemInfo.processorFrequency
, SystemInfo.systemMemorySize
));
        }

        static void LogScreenInfo()
        {
            pellavel.LOG.Log(string.Format("screen {0}x{1}  safeArea={2}",
                                       Screen.width, Screen.height,
                                       Screen.safeArea.ToString()));
        }


        static void SetMetadata(string key, bool value)
        {
            // bool.ToString yields "True" or "False" as the stored metadata value.
            SetMetadata(key, value.ToString());
        }

        static void SetMetadata(string key, string value)
        {
            // A failure in the crash-report call is only logged, so the caller's logging step
            // still completes.
            try {
                UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata(key, value);
            } catch (Exception ex) {
                pellavel.LOG.Exception("QHLogger.SetMetadata:", ex);
            }
        }
    }
}
