// Stand-in for UnityEngine's physics and camera (Collider, BoxCollider, CharacterController, Physics, Camera):
// axis-aligned boxes only, written from what the game's scripts call. No simulation, no gravity.
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider : Behaviour
    {
        public bool isTrigger { get; set; }

        internal abstract void GetBox(out Vector3 min, out Vector3 max);

        internal bool Overlaps(Collider other)
        {
            GetBox(out Vector3 a0, out Vector3 a1);
            other.GetBox(out Vector3 b0, out Vector3 b1);
            for (int i = 0; i < 3; i++)
                if (a1[i] < b0[i] || b1[i] < a0[i]) return false;
            return true;
        }

        protected void Box(Vector3 center, Vector3 size, out Vector3 min, out Vector3 max)
        {
            Vector3 c = transform.TransformPoint(center), s = Vector3.Scale(size, transform.lossyScale) * 0.5f;
            s = new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            min = c - s;
            max = c + s;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override void GetBox(out Vector3 min, out Vector3 max) => Box(center, size, out min, out max);
    }

    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        /// <summary>
        /// Unity's CharacterController collides as a capsule, but this one is tested as the box
        /// around that capsule, radius * 2 wide and deep and height tall, so its corners reach past
        /// the real shape.
        /// </summary>
        internal override void GetBox(out Vector3 min, out Vector3 max) =>
            Box(center, new Vector3(radius * 2f, height, radius * 2f), out min, out max);

        // Moves on the ground plane by speed × deltaTime.
        public bool SimpleMove(Vector3 speed)
        {
            // Unity's SimpleMove also applies gravity, stops at colliders and returns whether the
            // controller is grounded; this one passes through everything, ignores y and always
            // returns true.
            transform.position += new Vector3(speed.x, 0f, speed.z) * Time.deltaTime;
            return true;
        }
    }

    public static class Physics
    {
        // The nearest enabled collider along the ray within maxDistance; one that holds the ray's origin is not hit.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            float best = maxDistance;
            bool hit = false;
            foreach (var c in Object.FindObjectsOfType<Collider>().Where(c => c.enabled))
            {
                c.GetBox(out Vector3 min, out Vector3 max);
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                for (int i = 0; i < 3 && near <= far; i++)
                {
                    float o = ray.origin[i], d = ray.direction[i];
                    if (Mathf.Abs(d) < 1e-8f) { if (o < min[i] || o > max[i]) near = float.PositiveInfinity; continue; }
                    float t0 = (min[i] - o) / d, t1 = (max[i] - o) / d;
                    near = Mathf.Max(near, Mathf.Min(t0, t1));
                    far = Mathf.Min(far, Mathf.Max(t0, t1));
                }
                if (near > far || near < 0f || near > best) continue;
                best = near;
                hit = true;
                hitInfo = new RaycastHit { collider = c, distance = near, point = ray.GetPoint(near) };
            }
            return hit;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            Object.FindObjectsOfType<Collider>().Where(c =>
            {
                if (!c.enabled) return false;
                c.GetBox(out Vector3 min, out Vector3 max);
                var nearest = new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
                return Vector3.Distance(nearest, position) <= radius;
            }).ToArray();
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        // Perspective ray through a screen point, over Screen.width × Screen.height.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), aspect = (float)Screen.width / Screen.height;
            var local = new Vector3((pos.x / Screen.width * 2f - 1f) * tan * aspect, (pos.y / Screen.height * 2f - 1f) * tan, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }
    }
}
