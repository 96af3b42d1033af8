/*
 * Holds a LocalTouchProvider assigned in the inspector and exposes it read-only.
 */
using pellavel.ui;
using UnityEngine;

namespace rpg.ui
{
  public class GameTouchProvider : MonoBehaviour
  {
    [SerializeField]
    private LocalTouchProvider _LocalTouchProvider;

    public LocalTouchProvider localTouchProvider => this._LocalTouchProvider;
  }
}
