/*
 * Feeds up to twelve lights to shaders through global _Light{i}Pos and _Light{i}Color properties.
 * Slot 0 holds the single non-ranged light and slots 1–11 the ranged lights, re-sorted each
 * ManualUpdate so lights that are on and nearest the camera win. Reinit must run first, because it
 * allocates the property-ID arrays that every other method indexes. AddLight and RemoveLight keep
 * each light in the manager at most once.
 */
using UnityEngine;
using System.Collections.Generic;

namespace rpg
{
    public class SimpleLightManager
    {
        const int LIGHT_COUNT = 12; // one non-ranged light + 11 ranged

        SLData m_light = null;
        List<SLData> m_rangedLights = new List<SLData>();

        int[] m_lightPosIDs;
        int[] m_lightColorIDs;

        /// <summary>
        /// Static because Compare is static and passed to List.Sort; it holds the camera position
        /// for the current sort.
        /// </summary>
        static Vector3 m_camPos = Vector3.zero;

        public void Reinit()
        {
            m_lightPosIDs = new int[LIGHT_COUNT];
            m_lightColorIDs = new int[LIGHT_COUNT];
            for (int i = 0; i < LIGHT_COUNT; ++i) {
                string key = "_Light" + i;
                m_lightPosIDs[i] = Shader.PropertyToID(key + "Pos");
                m_lightColorIDs[i] = Shader.PropertyToID(key + "Color");
                Shader.SetGlobalColor(m_lightColorIDs[i], Color.black);
            }
            // Only ranged lights are cleared; a non-ranged light already registered stays.
            m_rangedLights.Clear();
        }

        public void AddLight(SimpleLight l)
        {
            if (!l) {
                return;
            }

            // Adding a light that is already registered is ignored, so a light is never held
            // twice.
            if (m_light != null &&
                m_light.light == l) {
                return;
            }

            foreach (var lit in m_rangedLights) {
                if (lit.light == l) {
                    return;
                }
            }

            AddLightInt(l);
        }

        public void RemoveLight(SimpleLight l)
        {
            if (!l) {
                return;
            }

            if (m_light != null &&
                m_light.light == l) {
                m_light = null;
                return;
            }

            for (int i = 0, e = m_rangedLights.Count; i < e; ++i) {
                if (m_rangedLights[i].light == l) {
                    m_rangedLights.RemoveAt(i);
                    return;
                }
            }
        }

        public void SwitchOffAllLights()
        {
            for (int i = 0; i < LIGHT_COUNT; ++i ) {
                Shader.SetGlobalColor(m_lightColorIDs[i], Color.black);
                Shader.SetGlobalVector(m_lightPosIDs[i], Vector4.zero);
            }
        }

        public void ManualUpdate(Vector3 cameraPos)
        {
            m_camPos = cameraPos;

            // Compare puts lights that are on first, then sorts by distance minus range. A light
            // 10 units away with range 4 scores 6 and comes before a light 7 away with range 0.
            m_rangedLights.Sort(Compare);

            if (m_light != null) {
                SetLight(m_light, 0);
            }

            // At most 11 ranged lights fit. With 3 ranged lights, slots 1–3 are filled and the
            // loop below blanks slots 4–11.
            int len = Mathf.Min(m_rangedLights.Count, LIGHT_COUNT-1);
            for (int i = 0; i < len; ++i ) {
                SetLight(m_rangedLights[i], i + 1);
            }

            for (int i = len + 1; i < LIGHT_COUNT; ++i) {
                SwitchOffLight(i);
            }
        }

        void AddLightInt(SimpleLight l)
        {
            var ranged = l as SimpleLightRanged;
            // The cast yields null for a plain SimpleLight, which sends it to the non-ranged
            // branch.
            if (ranged) {
                SLData d = new SLData();
                d.light = ranged;
                d.lightRanged = ranged;
                d.ranged = true;
                // The range is copied at add time and used only for sorting; SetLight reads _Range
                // live.
                d.range = ranged._Range;
                d.transform = ranged.transform;
                m_rangedLights.Add(d);
            } else {
                // Only the first non-ranged light is kept; later ones are ignored after the
                // warning.
                if (m_light != null) {
                    pellavel.LOG.Warning("more then one non-ranged light found");
                    return;
                }
                m_light = new SLData();
                m_light.light = l;
                m_light.transform = l.transform;
            }
        }

        void SetLight(SLData l, int index)
        {
            var lt = l.light;

            if (!lt.on) {
                SwitchOffLight(index);
                return;
            }

            // The Vector3 to Vector4 conversion leaves w at 0, which is what the non-ranged light
            // sends.
            Vector4 pos = l.transform.position;

            if (l.ranged) {
                float r = l.lightRanged._Range;
                // w carries the inverse squared range, so range 5 gives 0.04.
                pos.w = 1 / (r * r);
            }

            Shader.SetGlobalVector(m_lightPosIDs[index], pos);

            // Intensity is folded into the colour, so shaders get one premultiplied value.
            var c = lt.color * lt.intensity;
            Shader.SetGlobalColor(m_lightColorIDs[index], c);
        }

        void SwitchOffLight(int index)
        {
            Shader.SetGlobalColor(m_lightColorIDs[index], Color.black );
            Shader.SetGlobalVector(m_lightPosIDs[index], Vector4.zero);
        }

        static int Compare(SLData d1, SLData d2)
        {
            // Lights that are switched on always sort ahead of lights that are off, whatever their
            // distance.
            if (d1.light.on != d2.light.on) {
                return d1.light.on ? -1 : 1;
            }

            float dist1 = (d1.transform.position - m_camPos).magnitude - d1.range;
            float dist2 = (d2.transform.position - m_camPos).magnitude - d2.range;

            if (dist1 < dist2) {
                return -1;
            }

            if (dist1 > dist2) {
                return 1;
            }

            return 0;
        }

        class SLData
        {
            public SimpleLight light;
            public SimpleLightRanged lightRanged;
            public bool ranged;
            public float range;
            public Transform transform;
        }
    }
}
