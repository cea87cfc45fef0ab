/*
 * Declares one call that yields a 2D position, which PivotMarker reads while dragging.
 */
using UnityEngine;

namespace IxroDor.Pka {
  internal interface IInputService {
    Vector2 GetPosition();
  }
}
