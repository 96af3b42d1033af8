/*
 * Callback signature that receives a finger id, its touch phase, a 2D position and a time delta.
 */
using UnityEngine;

namespace pellavel.ui {
  public delegate void ProcessTouchDelegate( int fingerId, Touch.Phase phase, Vector2 position, float deltaTime );
}
