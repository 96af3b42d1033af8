/*
 * Sets global shader state. Init turns the editor-mode keyword off, sets an editor ambient colour,
 * applies the default lighting and caches the highlight colour property ID. SetShaderParams picks
 * a light profile from GlobalParams, toggles the XRAY keyword and pushes light intensity, ambient,
 * outline width, x-ray settings and the sepia matrix as shader globals. It reads
 * GlobalParams.instance and GlobalParams.map, so both must be available when Init runs.
 */
using UnityEngine;

namespace rpg
{
    public static class Shaders
    {
        static int m_highlightColor;
        public static int highlightColor { get { return m_highlightColor; } }

        internal static void Init()
        {
            Shader.DisableKeyword("PELLAVEL_EDITOR_MODE");

            float x = 100f;
            Shader.SetGlobalColor("_EditorAmbient", new Color(x, x, x));

            SetShaderParams(false, false, false);

            // Cached property ID, so per-material calls can skip the string lookup.
            m_highlightColor = Shader.PropertyToID("_HighlightColor");
        }

        public static void SetShaderParams(
            bool dungeon,
            bool interior,
            bool storyComplete)
        {
            var gp = GlobalParams.instance;
            // Dungeon lighting wins; the story-complete profile applies only outside interiors;
            // e.g. storyComplete with interior true falls back to _Lights.
            var light = (dungeon) ? gp._LightsDungeon :
                storyComplete && !interior ? gp._LightsStoryComplete :
                gp._Lights;

            if (dungeon)
            {
                Shader.DisableKeyword("PELLAVEL_XRAY");
            }
            else
            {
                Shader.EnableKeyword("PELLAVEL_XRAY");
            }

            Shader.SetGlobalFloat("_MaxLightsIntensity", light._MaxIntensity);
            SetAmbientColor(light._Ambient);
            Shader.SetGlobalFloat("_Outline", gp._OutlineMaterials._Width);
            // Packs minimum distance, range width and its reciprocal; e.g. min 2 and max 10 give
            // (2, 8, 0.125, 0).
            Vector4 xray = Vector4.zero;
            xray.x = gp._XRayMaterials._MinDist;
            xray.y = gp._XRayMaterials._MaxDist - gp._XRayMaterials._MinDist;
            xray.z = 1f / (gp._XRayMaterials._MaxDist - gp._XRayMaterials._MinDist);
            Shader.SetGlobalColor("_XRayColor", gp._XRayMaterials._Color);
            // The Vector4 converts implicitly to Color, so all four packed values reach the
            // shader.
            Shader.SetGlobalColor("_XRayParams", xray);
            Shader.SetGlobalVector("_DungeonWallParams", Vector4.one);
            Shader.SetGlobalMatrix("_SepiaColorMatrix", GlobalParams.map.sepiaColorMatrix);
        }

        public static void SetAmbientColor(Color color)
        {
            Shader.SetGlobalColor("_Ambient", color);
        }
    }
}
