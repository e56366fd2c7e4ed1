/*
 * Serializable ice cube obstacle settings: the shared obstacle settings plus a cube count
 * adjustment and the rotation speed range, acceleration style and direction.
 */
using System;
using Generation;
using UnityEngine;

namespace Generation {
  [Serializable]
  public class IceCubeParameters : ObstacleParameters {
    public float cubeCountAdjust;
    public Acceleration rotationAcceleration = Acceleration.HoldClosed;
    public Range rotationSpeed = new Range(10, 20);
    public Direction rotationDirection;

    public enum Acceleration {
      Constant,
      HoldClosed,
      HoldOpen
    }

    public enum Direction {
      Random,
      Clockwise,
      CounterClockwise
    }
  }
}
