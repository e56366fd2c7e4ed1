// Stand-in for UnityEngine.Physics (the engine is not available here): the queries the game calls, which find nothing yet, and the step the engine loop runs.
namespace UnityEngine
{
    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        public const int AllLayers = -1;

        public static int solverIterationCount { get; set; } = 6;

        public static bool Raycast(Ray ray, float maxDistance, int layerMask = DefaultRaycastLayers)
        {
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask = DefaultRaycastLayers)
        {
            return new RaycastHit[0];
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            return new Collider[0];
        }

        // One fixed step, run by the engine loop after the FixedUpdate messages.
        internal static void Simulate(float dt)
        {
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
            {
                body.ApplyForces(dt);
            }
        }
    }
}
