/*
 * Selects this object through UI.Select whenever it is enabled or Focus is called.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace rpg.ui
{
  public class UINavigationFocus : MonoBehaviour
  {
    private void OnEnable()
    {
      Focus();
    }

    public void Focus()
    {
      UI.Select(gameObject);
    }
  }
}
