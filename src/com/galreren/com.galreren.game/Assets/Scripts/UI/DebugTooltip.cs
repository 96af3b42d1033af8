/*
 * Shows a text line, or nothing when given null or empty text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui { 
  public class DebugTooltip : MonoBehaviour {

    [SerializeField] private Text _Text;

    public void SetText(string text) {
      _Text.text = !string.IsNullOrEmpty(text) ? text : "";
    }

  }
}
