// Stands in for the Unity engine: colliders, bodies and physics queries (boxes tested against axis-aligned bounds; no simulation).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force, Acceleration, Impulse }
	public enum RigidbodyConstraints { FreezeRotation = 112 }
	[System.Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

	public partial class PhysicMaterial : Object { }

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		/// <summary>
		/// Always the collider's transform in this stub, unlike Unity, which gives the transform of
		/// the hit collider's attached rigidbody when there is one.
		/// </summary>
		public Transform transform => collider != null ? collider.transform : null;
	}

	public partial class Collision
	{
		public Vector3 relativeVelocity;
	}

	public partial class ControllerColliderHit
	{
		public Collider collider;
		public Vector3 moveDirection;
	}

	public partial class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public PhysicMaterial sharedMaterial { get; set; }

		protected virtual Bounds localBox => new Bounds(Vector3.zero, Vector3.zero);

		public Bounds bounds
		{
			get
			{
				Bounds l = localBox;
				Transform t = transform;
				Bounds b = new Bounds(t.TransformPoint(l.center), Vector3.zero);
				Vector3 e = l.extents;
				for (int i = 0; i < 8; i++)
					b.Encapsulate(t.TransformPoint(l.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
				return b;
			}
		}

		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody r = t.GetComponent<Rigidbody>();
					if (r != null) return r;
				}
				return null;
			}
		}

		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			Bounds b = bounds;
			Vector3 mn = b.min, mx = b.max;
			return new Vector3(Mathf.Clamp(position.x, mn.x, mx.x), Mathf.Clamp(position.y, mn.y, mx.y), Mathf.Clamp(position.z, mn.z, mx.z));
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default;
			return Physics.Cast(this, ray.origin, ray.direction, Vector3.zero, maxDistance, ref hitInfo);
		}

		// Capsule-shaped bounds in local space; axis 0, 1, 2 = x, y, z.
		internal static Bounds Capsule(Vector3 center, float radius, float height, int axis)
		{
			Vector3 s = new Vector3(radius * 2f, radius * 2f, radius * 2f);
			s[axis] = Mathf.Max(height, radius * 2f);
			return new Bounds(center, s);
		}
	}

	public partial class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		protected override Bounds localBox => new Bounds(center, size);
	}

	public partial class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		protected override Bounds localBox => new Bounds(center, Vector3.one * (radius * 2f));
	}

	public partial class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;
		protected override Bounds localBox => Capsule(center, radius, height, direction);
	}

	public partial class CharacterController : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		protected override Bounds localBox => Capsule(center, radius, height, 1);

		// Moves axis by axis (y, x, z), stopping at the bounds of the solid colliders in the way.
		public CollisionFlags Move(Vector3 motion)
		{
			CollisionFlags f = CollisionFlags.None;
			if (enabled)
				for (int a = 0; a < 3; a++)
				{
					int axis = a == 0 ? 1 : a == 1 ? 0 : 2;
					float d = motion[axis];
					if (d == 0f) continue;
					Bounds me = bounds;
					float allowed = d;
					foreach (Collider c in Physics.Live(-1))
					{
						if (c.isTrigger || c.gameObject == gameObject || Physics.Ignored(this, c)) continue;
						Bounds o = c.bounds;
						bool across = true;
						for (int k = 0; k < 3; k++)
							if (k != axis && (me.max[k] <= o.min[k] || me.min[k] >= o.max[k])) across = false;
						if (!across) continue;
						float gap = d > 0 ? o.min[axis] - me.max[axis] : o.max[axis] - me.min[axis];
						if (d > 0 ? gap >= -1e-4f && gap < allowed : gap <= 1e-4f && gap > allowed)
						{
							allowed = d > 0 ? Mathf.Max(gap, 0f) : Mathf.Min(gap, 0f);
							f |= axis != 1 ? CollisionFlags.Sides : d < 0 ? CollisionFlags.Below : CollisionFlags.Above;
						}
					}
					Vector3 step = Vector3.zero;
					step[axis] = allowed;
					transform.position += step;
				}
			return f;
		}
	}

	public partial class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public bool detectCollisions { get; set; } = true;
		public RigidbodyConstraints constraints { get; set; }

		static Vector3 Change(Vector3 f, ForceMode mode, float mass)
		{
			switch (mode)
			{
				case ForceMode.Force: return f * (Time.fixedDeltaTime / mass);
				case ForceMode.Acceleration: return f * Time.fixedDeltaTime;
				case ForceMode.Impulse: return f / mass;
				default: return f;
			}
		}

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			// The velocity changes at once in this stub, unlike Unity, which gathers added forces
			// and applies them at the next physics step.
			if (!isKinematic) velocity += Change(force, mode, mass);
		}

		/// <summary>
		/// The position is ignored here, so no torque results, unlike Unity, which also adds a
		/// torque when the position is off the centre of mass.
		/// </summary>
		public void AddForceAtPosition(Vector3 force, Vector3 position) => AddForce(force);

		public void AddTorque(Vector3 torque)
		{
			// Torque is scaled by mass alone here and written to the angular velocity at once,
			// unlike Unity, which uses the body's inertia tensor and applies it at the next
			// physics step.
			if (!isKinematic) angularVelocity += Change(torque, ForceMode.Force, mass);
		}

		public void AddTorque(float x, float y, float z) => AddTorque(new Vector3(x, y, z));

		// Full force at the centre, falling off linearly to none at the radius (no falloff when the radius is 0).
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f)
		{
			Vector3 p = transform.position, dir = p - (explosionPosition - Vector3.up * upwardsModifier);
			float dist = (p - explosionPosition).magnitude;
			if (explosionRadius > 0f && dist > explosionRadius) return;
			float k = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
			AddForce(dir.normalized * (explosionForce * k));
		}

		public bool IsSleeping() => velocity.sqrMagnitude < 0.0001f && angularVelocity.sqrMagnitude < 0.0001f;

		// Sweeps the body's solid colliders along the direction and reports the nearest collider in the way.
		public bool SweepTest(Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity)
		{
			hitInfo = default;
			bool any = false;
			RaycastHit h = default;
			h.distance = maxDistance;
			foreach (Collider mine in GetComponentsInChildren<Collider>())
			{
				if (!mine.enabled || mine.isTrigger) continue;
				Bounds b = mine.bounds;
				foreach (Collider c in Physics.Live(-1))
				{
					if (c.isTrigger || c.attachedRigidbody == this) continue;
					if (Physics.Cast(c, b.center, direction, b.extents, h.distance, ref h)) { any = true; hitInfo = h; }
				}
			}
			return any;
		}
	}

	public partial class Joint : Component
	{
		public Rigidbody connectedBody { get; set; }
	}

	public partial class CharacterJoint : Joint { }

	public static partial class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		static readonly HashSet<(Collider, Collider)> s_ignored = new HashSet<(Collider, Collider)>();

		public static void IgnoreCollision(Collider collider1, Collider collider2) { s_ignored.Add((collider1, collider2)); s_ignored.Add((collider2, collider1)); }

		internal static bool Ignored(Collider a, Collider b) => s_ignored.Contains((a, b));

		// Enabled colliders of active objects whose layer is in the mask.
		internal static List<Collider> Live(int layerMask)
		{
			return new List<Collider>(Object.FindObjectsOfType<Collider>()).FindAll(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);
		}

		// Moves a box of the given half extents from origin along direction; a hit nearer than hit.distance is kept in hit.
		internal static bool Cast(Collider c, Vector3 origin, Vector3 direction, Vector3 half, float maxDistance, ref RaycastHit hit)
		{
			Bounds o = c.bounds;
			Vector3 dir = direction.normalized;
			if (dir == Vector3.zero) return false;
			Vector3 mn = o.min - half, mx = o.max + half;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = -1;
			for (int k = 0; k < 3; k++)
			{
				if (Mathf.Abs(dir[k]) < 1e-8f)
				{
					if (origin[k] < mn[k] || origin[k] > mx[k]) return false;
					continue;
				}
				float t1 = (mn[k] - origin[k]) / dir[k], t2 = (mx[k] - origin[k]) / dir[k];
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				if (t1 > tmin) { tmin = t1; axis = k; }
				if (t2 < tmax) tmax = t2;
			}
			if (axis < 0 || tmin > tmax || tmin < 0f || tmin > maxDistance || (hit.collider != null && tmin >= hit.distance)) return false;
			Vector3 n = Vector3.zero;
			n[axis] = dir[axis] > 0 ? -1f : 1f;
			Vector3 p = origin + dir * tmin;
			hit.point = half == Vector3.zero ? p : c.ClosestPointOnBounds(p);
			hit.normal = n;
			hit.distance = tmin;
			hit.collider = c;
			return true;
		}

		static bool Cast(Vector3 origin, Vector3 direction, Vector3 half, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default;
			bool any = false;
			foreach (Collider c in Live(layerMask)) any |= Cast(c, origin, direction, half, maxDistance, ref hitInfo);
			return any;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
			=> Cast(origin, direction, Vector3.zero, out _, maxDistance, layerMask);

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
			=> Cast(origin, direction, Vector3.zero, out hitInfo, maxDistance, layerMask);

		public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
			=> Cast(ray.origin, ray.direction, Vector3.zero, out _, maxDistance, layerMask);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
			=> Cast(ray.origin, ray.direction, Vector3.zero, out hitInfo, maxDistance, layerMask);

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in Live(layerMask))
			{
				RaycastHit h = default;
				if (Cast(c, origin, direction, Vector3.zero, maxDistance, ref h)) hits.Add(h);
			}
			return hits.ToArray();
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
			=> RaycastAll(ray.origin, ray.direction, maxDistance, layerMask);

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
			=> Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask);

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
			=> Cast(origin, direction, Vector3.one * radius, out hitInfo, maxDistance, layerMask);

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
			=> Live(layerMask).FindAll(c => c.bounds.SqrDistance(position) <= radius * radius).ToArray();

		// True when the segment start-end, widened by the radius, meets any bounds.
		public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers)
		{
			Vector3 d = end - start, half = Vector3.one * radius;
			foreach (Collider c in Live(layerMask))
			{
				Bounds b = c.bounds;
				b.Expand(radius * 2f);
				RaycastHit h = default;
				if (b.Contains(start) || b.Contains(end) || Cast(c, start, d, half, d.magnitude, ref h)) return true;
			}
			return false;
		}
	}
}
