/*
 * Shows the child ControlInfo entries that match a requested set of control types and hides the
 * rest. The whole panel is hidden when none of them match.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI; 

namespace rpg.ui { 

  public class ControlInfoPanel : MonoBehaviour {

    private ControlInfo[] m_infos;

    /// <summary>
    /// Called without arguments, GetComponentsInChildren skips inactive objects, so only entries
    /// that are active at Awake are ever found. Each one is refreshed and then hidden.
    /// </summary>
    private void Awake() {
      m_infos = GetComponentsInChildren<ControlInfo>();
      foreach (var i in m_infos) {
        i.UpdateInfo();
        i.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// A null array hides everything, and a type with no matching child is skipped.
    /// </summary>
    public void UpdateInfos(ControlInfo.ControlType[] types) {
      m_currentInfos.ForEach(i => i.gameObject.SetActive(false));
      m_currentInfos.Clear();

      if (types != null) {
        foreach (var t in types) {
          ControlInfo info = GetInfo(t);
          if (info != null) {
            info.gameObject.SetActive(true);
            info.UpdateInfo();
            m_currentInfos.Add(info);
          }
        }
      }
      gameObject.SetActive(m_currentInfos.Count > 0);
    }

    private ControlInfo GetInfo(ControlInfo.ControlType type) {
      // Returns the first child with that type, or null if there is none.
      return m_infos.FirstOrDefault(i => i.type == type);
    }

    private List<ControlInfo> m_currentInfos = new List<ControlInfo>(8);

  }
}
