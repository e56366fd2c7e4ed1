// Stand-in for UnityEngine.Camera and CameraClearFlags (the engine is not available here): Unity's perspective projection over the whole screen, written from the game's calls; it draws nothing.
namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Depth = 3
    }

    public class Camera : Behaviour
    {
        private static readonly Matrix4x4 FlipZ = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f, 1f, -1f));
        private float customAspect = -1f;
        private bool customProjection;
        private Matrix4x4 projection;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public bool useOcclusionCulling { get; set; } = true;
        public RenderTexture targetTexture { get; set; }

        public float aspect
        {
            get { return customAspect > 0f ? customAspect : (float)Screen.width / Screen.height; }
            set { customAspect = value; }
        }

        public Matrix4x4 projectionMatrix
        {
            get { return customProjection ? projection : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane); }
            // Unity keeps a set matrix until ResetProjectionMatrix, which this stub lacks, so
            // fieldOfView and clip planes stop counting for good.
            set { projection = value; customProjection = true; }
        }

        // Camera space is right-handed: the camera looks down -z there and down +z in the world.
        public Matrix4x4 worldToCameraMatrix
        {
            get { return FlipZ * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
        }

        /// <summary>
        /// Unity draws the view into targetTexture or the screen here; this stub leaves both
        /// untouched.
        /// </summary>
        public void Render()
        {
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint(position);
            Vector3 clip = projectionMatrix.MultiplyPoint(view);
            return new Vector3((clip.x + 1f) * 0.5f, (clip.y + 1f) * 0.5f, -view.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }

        // z of the result is the distance in front of the camera given in position.z.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 near, far;
            ViewLine(ScreenToViewportPoint(position), out near, out far);
            float t = (-position.z - near.z) / (far.z - near.z);
            return worldToCameraMatrix.inverse.MultiplyPoint(near + (far - near) * t);
        }

        // The ray starts on the near plane; the viewport z is ignored, as in Unity.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near, far;
            ViewLine(position, out near, out far);
            Matrix4x4 cameraToWorld = worldToCameraMatrix.inverse;
            Vector3 origin = cameraToWorld.MultiplyPoint(near);
            return new Ray(origin, cameraToWorld.MultiplyPoint(far) - origin);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        // The camera-space points where the line through a viewport point meets the near and far planes.
        private void ViewLine(Vector3 viewport, out Vector3 near, out Vector3 far)
        {
            Matrix4x4 unproject = projectionMatrix.inverse;
            near = unproject.MultiplyPoint(new Vector3(viewport.x * 2f - 1f, viewport.y * 2f - 1f, -1f));
            far = unproject.MultiplyPoint(new Vector3(viewport.x * 2f - 1f, viewport.y * 2f - 1f, 1f));
        }
    }
}
