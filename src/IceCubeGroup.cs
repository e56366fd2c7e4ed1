/*
 * Ice cube group that picks ice prefabs and sets up the container's Rotater after the cubes are
 * placed.
 */
using Generation;
using Generation.Randomness;
using UnityEngine;

class IceCubeGroup : ObstacleCubeGroup<IceCubeParameters> {
  public IceCubeGroup(SurfaceVertex surfaceVertex, ProviderPoint centerPoint, int cubeCount, IceCubeParameters parameters) : base(surfaceVertex, centerPoint, cubeCount, parameters) { }

  protected override Vector2 CubeSize() {
    return IceCubeData.CubeSize;
  }

  protected override void OnInstantiate(IceCubeParameters parameters, GameObject container, IRandomizer randomizer) {
    // A rotation speed range with maximum 0 or less disables the rotator and skips all random
    // draws below.
    var rotating = parameters.rotationSpeed.maximum > 0;
    var rotater = container.GetComponent<Rotater>();
    rotater.enabled = rotating;

    if (rotating) {
      // A Custom angle type starts the rotator at 0, leaving the container's custom rotation as
      // the starting pose; otherwise the start angle is random.
      rotater.angle = parameters.initialAngleType == ObstacleParameters.InitialAngleType.Custom ? 0 : randomizer.Int(0, 360, false);
      rotater.speed = randomizer.Int(parameters.rotationSpeed);

      // Constant gives no speed modulation, HoldOpen gives -0.5 and HoldClosed gives 0.5, all at a
      // fixed frequency of 2.
      rotater.speedModAmount = parameters.rotationAcceleration == IceCubeParameters.Acceleration.Constant ? 0 : parameters.rotationAcceleration == IceCubeParameters.Acceleration.HoldOpen ? -0.5f : 0.5f;
      rotater.speedModFrequency = 2f;
      rotater.speedModPhase = 0;

      // The direction is drawn whatever the setting, so the randomizer advances by the same amount
      // for all three direction choices.
      var clockwise = randomizer.Float(0f, 1f) >= 0.5f;
      switch (parameters.rotationDirection) {
      case IceCubeParameters.Direction.Random:
        rotater.clockwise = clockwise;
        break;
      case IceCubeParameters.Direction.Clockwise:
        rotater.clockwise = true;
        break;
      case IceCubeParameters.Direction.CounterClockwise:
        rotater.clockwise = false;
        break;
      }

      rotater.Initialize();
    }
  }

  protected override GameObject GetContainer(Generation.Level.Prefabs prefabs) {
    return prefabs.iceCubeContainer;
  }

  protected override GameObject GetCube(Generation.Level.Prefabs prefabs, bool endCube, bool softCube) {
    // Each of the four combinations of end and soft maps to its own prefab.
    return endCube ? (softCube ? prefabs.iceCubeSoftEnd : prefabs.iceCubeHardEnd) : softCube ? prefabs.iceCubeSoft : prefabs.iceCubeHard;
  }
}
