// Stand-in for UnityEngine.Camera, Plane and GeometryUtility (Unity is not run here): an orthographic camera that
// converts screen, viewport and world points from its transform, orthographicSize and the screen size.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        float? _aspect;

        // The enabled camera tagged "MainCamera" in the level; of several, the one drawn last (the highest depth), the
        // first found of equals.
        public static Camera main
        {
            get { return Object.FindObjectsOfType<Camera>().Where(c => c.enabled && c.CompareTag("MainCamera")).OrderByDescending(c => c.depth).FirstOrDefault(); }
        }

        // The game's cameras are all orthographic; the conversions below are orthographic whatever this says.
        [field: SerializeField] public bool orthographic { get; set; } = true;
        [field: SerializeField] public float orthographicSize { get; set; } = 5f;
        [field: SerializeField] public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        [field: SerializeField] public int cullingMask { get; set; } = -1;
        [field: SerializeField] public float depth { get; set; }
        [field: SerializeField] public float nearClipPlane { get; set; } = 0.3f;
        [field: SerializeField] public float farClipPlane { get; set; } = 1000f;
        [field: SerializeField] public RenderTexture targetTexture { get; set; }

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        // Width over height of what it renders to, unless the code sets it.
        public float aspect
        {
            get { return _aspect ?? (float)pixelWidth / pixelHeight; }
            set { _aspect = value; }
        }

        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            var local = new Vector3((p.x * 2f - 1f) * orthographicSize * aspect, (p.y * 2f - 1f) * orthographicSize, p.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3(local.x / (orthographicSize * aspect) * 0.5f + 0.5f, local.y / orthographicSize * 0.5f + 0.5f, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            return ViewportToWorldPoint(new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
    }

    // What a camera clears before it draws: Depth keeps what the cameras drawn before it drew.
    public enum CameraClearFlags
    {
        Skybox = 1,
        Depth = 3,
    }

    public struct Plane
    {
        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -Vector3.Dot(normal, inPoint);
        }

        public Vector3 normal { get; set; }
        public float distance { get; set; }

        public float GetDistanceToPoint(Vector3 point) { return Vector3.Dot(normal, point) + distance; }
    }

    public static class GeometryUtility
    {
        // The six planes of an orthographic camera's box (left, right, bottom, top, near, far), normals pointing in.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            // The planes always form an orthographic box, even when orthographic is false; Unity
            // builds a perspective frustum for a perspective camera.
            Transform t = camera.transform;
            Vector3 right = t.rotation * Vector3.right, up = t.rotation * Vector3.up, forward = t.rotation * Vector3.forward;
            Vector3 c = t.position;
            float w = camera.orthographicSize * camera.aspect, h = camera.orthographicSize;
            return new[]
            {
                new Plane(right, c - right * w),
                new Plane(-right, c + right * w),
                new Plane(up, c - up * h),
                new Plane(-up, c + up * h),
                new Plane(forward, c + forward * camera.nearClipPlane),
                new Plane(-forward, c + forward * camera.farClipPlane),
            };
        }

        // False when the box lies wholly behind one of the planes.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane p in planes)
            {
                Vector3 n = p.normal, e = bounds.extents;
                float reach = Mathf.Abs(n.x) * e.x + Mathf.Abs(n.y) * e.y + Mathf.Abs(n.z) * e.z;
                if (p.GetDistanceToPoint(bounds.center) + reach < 0f) return false;
            }
            return true;
        }
    }
}
