/*
 * Builds navigation over this object each time it is enabled, using the mode set in the inspector,
 * and selects the first element.
 */
using UnityEngine;

namespace rpg.ui
{
  public class UINavigation : MonoBehaviour
  {
    [SerializeField] private NavigationBuilder.NavigationMode _NavigationMode;

    private void OnEnable()
    {
      BuildNavigation();
    }

    public void BuildNavigation()
    {
      var nav = new NavigationBuilder(gameObject);
      nav.BuildNavigation(_NavigationMode, 0).SelectFirst();
    }
  }
}
