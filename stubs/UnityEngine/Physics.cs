// Stand-in for the Unity engine API: raycasts against mesh colliders, and rigidbodies that fall under gravity.
namespace UnityEngine {
	public struct RaycastHit {
		public Vector3 point;
		public float distance;
		public Collider collider;
		public Transform transform => collider == null ? null : collider.transform;
	}

	public static class Physics {
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
			hitInfo = default;
			bool any = false;
			foreach (var g in Engine.s_scene) {
				if (!g.activeInHierarchy) continue;
				foreach (var c in g.m_components)
					if (c is Collider col && col.Raycast(ray, out var h, maxDistance)) { hitInfo = h; maxDistance = h.distance; any = true; }
			}
			return any;
		}
	}

	public class Collider : Component {
		public bool enabled { get; set; } = true;
		internal virtual Mesh shape => null;

		// Tests the front faces of the mesh in local space: the map is affine, so the ray parameter is the world distance.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
			hitInfo = default;
			var mesh = shape;
			if (!enabled || mesh == null || !gameObject.activeInHierarchy) return false;
			var t = transform;
			var o = t.InverseTransformPoint(ray.origin);
			var d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
			if (!HitsBox(o, d, mesh.bounds, maxDistance)) return false;
			Vector3[] v = mesh.verts;
			int[] tri = mesh.tris;
			float best = maxDistance;
			int hit = -1;
			for (int i = 0; i + 2 < tri.Length; i += 3) {
				Vector3 a = v[tri[i]], e1 = v[tri[i + 1]] - a, e2 = v[tri[i + 2]] - a, p = Vector3.Cross(d, e2);
				float det = Vector3.Dot(e1, p);
				if (det <= 1e-12f) continue;
				var s = o - a;
				float u = Vector3.Dot(s, p) / det;
				if (u < 0 || u > 1) continue;
				var q = Vector3.Cross(s, e1);
				float w = Vector3.Dot(d, q) / det;
				if (w < 0 || u + w > 1) continue;
				float dist = Vector3.Dot(e2, q) / det;
				if (dist >= 0 && dist <= best) { best = dist; hit = i; }
			}
			if (hit < 0) return false;
			hitInfo = new RaycastHit { point = ray.origin + ray.direction * best, distance = best, collider = this };
			return true;
		}

		static bool HitsBox(Vector3 o, Vector3 d, Bounds b, float maxDistance) {
			float lo = 0, hi = maxDistance;
			Vector3 min = b.min, max = b.max;
			for (int i = 0; i < 3; i++) {
				float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
				float mn = i == 0 ? min.x : i == 1 ? min.y : min.z, mx = i == 0 ? max.x : i == 1 ? max.y : max.z;
				if (Mathf.Abs(di) < 1e-12f) { if (oi < mn - 1e-4f || oi > mx + 1e-4f) return false; continue; }
				float t0 = (mn - oi) / di, t1 = (mx - oi) / di;
				if (t0 > t1) { var x = t0; t0 = t1; t1 = x; }
				lo = Mathf.Max(lo, t0 - 1e-4f); hi = Mathf.Min(hi, t1 + 1e-4f);
				if (lo > hi) return false;
			}
			return true;
		}
	}

	public class MeshCollider : Collider {
		public Mesh sharedMesh { get; set; }
		internal override Mesh shape => sharedMesh;
	}

	public class Rigidbody : Component {
		public Vector3 velocity { get; set; }
		public bool useGravity { get; } = true;
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius) {
			var d = transform.position - explosionPosition;
			float dist = d.magnitude;
			// The force is added straight to velocity with no mass or time step in this stub,
			// while Unity applies it as a force scaled by the body's mass.
			if (dist <= explosionRadius) velocity += (dist > 0 ? d / dist : Vector3.up) * explosionForce * (1 - dist / explosionRadius);
		}
	}
}
