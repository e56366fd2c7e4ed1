/*
 * Describes one row of cubes around a centre point and instantiates it from pooled prefabs inside
 * a container. The container is placed at the centre and rotated toward either the surface normal
 * or a custom angle. Subclasses choose the cube size, container and cube prefabs. OnInstantiate
 * runs after the container is positioned and before CubeContainer.Initialize.
 */
using System.Collections.Generic;
using Generation;
using Level = Generation.Level;
using Generation.Randomness;
using Generation.Text;
using UnityEngine;
using Random = System.Random;

public abstract class ObstacleCubeGroup<T> where T : ObstacleParameters {
  private SurfaceVertex surfaceVertex;
  public readonly ProviderPoint centerPoint;
  private readonly T parameters;

  public ObstacleCubeGroup(SurfaceVertex surfaceVertex, ProviderPoint centerPoint, int cubeCount, T parameters) {
    this.surfaceVertex = surfaceVertex;
    this.cubeCount = cubeCount;
    this.centerPoint = centerPoint;
    this.parameters = parameters;
  }

  public int cubeCount { get; private set; }

  public List<GameObject> InstantiateCubes(Object owner, IRandomizer randomizer, Level.Prefabs prefabs) {
    var all = new List<GameObject>(cubeCount);

    // Soft middle band: for 7 cubes the band runs from index 2 to 4, for 6 cubes from 2 to 3, and
    // for 1 cube it covers the only cube.
    var emptyDeceleratedMiddle = Mathf.FloorToInt(cubeCount * 0.5f) - 1;
    var emptyDeceleratedMiddleEnd = cubeCount % 2 == 0 ? emptyDeceleratedMiddle + 1: emptyDeceleratedMiddle + 2;

    var containerGameObject = SingletonManager.PoolManager.Take(GetContainer(prefabs), owner);

    for (var i = 0; i < cubeCount; i++) {
      var softCube = parameters.breakability == ObstacleParameters.Breakability.FullyBreakable || (parameters.breakability == ObstacleParameters.Breakability.Default && i >= emptyDeceleratedMiddle && i <= emptyDeceleratedMiddleEnd);
      // The first and last cubes are end cubes; a single cube is both.
      var endCube = (i == 0 || i == cubeCount - 1);
      var cube = SingletonManager.PoolManager.Take(GetCube(prefabs, endCube, softCube), owner);
      cube.transform.parent = containerGameObject.transform;

      // Offsets centre the row; for 4 cubes they are -1.5, -0.5, 0.5 and 1.5 cube heights along
      // local x.
      var offset = i - (cubeCount - 1) / 2.0f;
      cube.transform.localPosition = Vector3.right * CubeSize().y * offset;
      // Only the first cube is turned 180 degrees about z.
      cube.transform.localRotation = i == 0 ? Quaternion.Euler(0, 0, 180): Quaternion.identity;

      all.Add(cube);
    }

    containerGameObject.transform.position = centerPoint.position;
    // The container's up axis points along the computed direction, while its forward stays on
    // world z.
    containerGameObject.transform.rotation = Quaternion.LookRotation(Vector3.forward, CalculateContainerDirection());

    OnInstantiate(parameters, containerGameObject, randomizer);

    // The container is added last, after all of its cubes.
    all.Add(containerGameObject);
    containerGameObject.GetComponent<CubeContainer>().Initialize();
    return all;
  }

  private Vector3 CalculateContainerDirection() {
    switch (parameters.initialAngleType) {
    case ObstacleParameters.InitialAngleType.Custom:
      // A custom angle rotates the x axis by initialAngle degrees around z; 90 yields straight up.
      return Quaternion.AngleAxis(parameters.initialAngle, Vector3.forward) * Vector3.right;
    default:
      return MathUtils.MakeDirectionFromNormal(surfaceVertex.normal);
    }
  }

  protected abstract Vector2 CubeSize();

  protected abstract void OnInstantiate(T parameters, GameObject container, IRandomizer randomizer);

  public void DebugDraw(Color color, Vector2 positionPathOffset) {
    // The three cubes around halfCubeCount are drawn white.
    var halfCubeCount = Mathf.FloorToInt(cubeCount * 0.5f);
    var cubeSize = CubeSize();
    var rotatedDir = (Vector2)CalculateContainerDirection();
    
    var rotatedNormal = MathUtils.MakeNormalFromDirection(rotatedDir);

    var rot_v_inc = rotatedDir * cubeSize.x;
    var rot_n_inc = rotatedNormal * cubeSize.y;

    for (var i = 0; i < cubeCount; i++) {
      Color color1;
      if (i >= halfCubeCount - 1 && i <= halfCubeCount + 1) color1 = Color.white;
      else color1 = color;

      // Each box is shifted along the rotated normal by i minus half the count, and back half a
      // cube width along the direction.
      var v = centerPoint.position + positionPathOffset + rot_n_inc * (i - cubeCount / 2.0f) - rot_v_inc / 2.0f;

      if (i == 0) UnityEngine.Debug.DrawLine(v, v + rot_v_inc, color1);

      UnityEngine.Debug.DrawLine(v, v + rot_n_inc, color1);
      UnityEngine.Debug.DrawLine(v + rot_v_inc, v + rot_v_inc + rot_n_inc, color1);
      UnityEngine.Debug.DrawLine(v + rot_n_inc, v + rot_v_inc + rot_n_inc, color1);
    }
  }

  protected abstract GameObject GetContainer(Level.Prefabs prefabs);

  protected abstract GameObject GetCube(Level.Prefabs prefabs, bool endCube, bool softCube);
}
