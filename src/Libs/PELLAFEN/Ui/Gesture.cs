/*
 * Plain data struct for one recognized gesture: which kind it was, integer x and y coordinates and
 * one float value.
 */
using System;

namespace pellavel.ui {

  public struct Gesture {
    public enum Type{
      None,
      Tap, 

      Swipe_Left, 
      Swipe_Right, 
      Swipe_Up, 
      Swipe_Down,

      Swipe_LeftDiagonal,
      Swipe_RightDiagonal,

      ZoomIn,
      ZoomOut
    }
    public Type type;

    public int x;
    public int y;
    public float value;
  }
}
