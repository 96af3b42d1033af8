/*
 * A component whose only member is an empty Awake, so it adds no behaviour.
 */
using UnityEngine;

namespace rpg.ui
{
  public class GamepadMap : MonoBehaviour
  {
    private void Awake()
    {
    }
  }
}
