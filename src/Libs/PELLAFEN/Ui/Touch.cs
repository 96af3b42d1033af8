/*
 * One touch: a finger ID, its phase and a position.
 */
using UnityEngine;

namespace pellavel.ui {

  public struct Touch {
    public enum Phase {
      Begin,
      Move,
      End,
      Abort
    }

    public int id;
    public Phase phase;
    public Vector2 pos;
  }
}
