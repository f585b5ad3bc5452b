// Stand-in for Unity's Physics, RaycastHit, Collision and QueryTriggerInteraction (UnityEngine): scene queries over colliders' world bounds (mesh colliders by triangles), and a plain step: gravity, bodies move by their velocity, wheels rest on the ground, new overlaps send enter messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
	}

	public class Collision
	{
		internal Collision(Collider other) { collider = other; }
		/// <summary>The collider that was hit.</summary>
		public Collider collider { get; }
		public GameObject gameObject { get { return collider.gameObject; } }
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;
		/// <summary>Added to the velocity of every free body that uses gravity, each step.</summary>
		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		// ---------- candidates and shape tests ----------
		internal static IEnumerable<Collider> Candidates(int mask, QueryTriggerInteraction q)
		{
			var list = Collider.all;
			if (pruned != Time.frameCount) { pruned = Time.frameCount; list.RemoveAll(c => c.destroyed); }
			for (int i = 0; i < list.Count; i++) if (Passes(list[i], mask, q)) yield return list[i];
		}
		static bool Passes(Collider c, int mask, QueryTriggerInteraction q)
		{
			// QueryTriggerInteraction.UseGlobal always lets triggers through, as in Unity with
			// Physics.queriesHitTriggers at its default of true. That setting does not exist in
			// this stub.
			return !c.destroyed && c.enabled && c.solid && (mask & (1 << c.go.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore)
				&& c.go.activeInHierarchy && !World.IsAsset(c.go);
		}
		/// <summary>Candidates near a short segment, found through the last step's grid (plus colliders made since); for the wheels' rays, where a frame-old grid will do.</summary>
		internal static IEnumerable<Collider> CandidatesNear(Vector3 a, Vector3 b, int mask, QueryTriggerInteraction q)
		{
			var area = new Bounds(a, Vector3.zero); area.Encapsulate(b);
			int x0, x1, z0, z1;
			if (lastGrid == null || !Cells(area, out x0, out x1, out z0, out z1)) { foreach (var c in Candidates(mask, q)) yield return c; yield break; }
			var seen = new HashSet<Collider>(lastWide);
			for (int x = x0; x <= x1; x++)
				for (int z = z0; z <= z1; z++) { List<Collider> l; if (lastGrid.TryGetValue((x, z), out l)) seen.UnionWith(l); }
			seen.UnionWith(Collider.fresh);
			foreach (var c in seen) if (Passes(c, mask, q)) yield return c;
		}
		static Dictionary<(int, int), List<Collider>> lastGrid;
		static List<Collider> lastWide;
		static int pruned = -1;
		static bool Usable(Collider c) { return !c.destroyed && c.enabled && c.solid && c.go.activeInHierarchy; }

		internal static bool RayHit(Collider c, Vector3 o, Vector3 d, float max, out RaycastHit hit)
		{
			hit = default;
			Bounds b = c.bounds; float t;
			if (!b.IntersectRay(new Ray(o, d), out t) || t > max) return false;
			var mc = c as MeshCollider;
			if (mc != null) return mc.RaycastMesh(o, d, max, out hit);
			if (b.Contains(o)) return false;
			Vector3 p = o + d * t;
			hit = new RaycastHit { point = p, normal = FaceNormal(b, p, d), distance = t, collider = c };
			return true;
		}
		static Vector3 FaceNormal(Bounds b, Vector3 p, Vector3 fallback)
		{
			Vector3 mn = b.min, mx = b.max, n = -fallback.normalized; float best = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				float lo = Math.Abs(p[i] - mn[i]), hi = Math.Abs(p[i] - mx[i]);
				if (lo < best) { best = lo; n = Vector3.zero; n[i] = -1f; }
				if (hi < best) { best = hi; n = Vector3.zero; n[i] = 1f; }
			}
			return n;
		}
		// A box of half size e swept from s along d: the ray from s against the bounds grown by e; shapes already overlapping at the start are not hit.
		static bool Cast(Vector3 s, Vector3 e, Vector3 dir, float max, int mask, QueryTriggerInteraction q, out RaycastHit hit)
		{
			hit = default;
			Vector3 d = dir.normalized; float best = max; bool found = false;
			if (d == Vector3.zero) return false;
			foreach (var c in Candidates(mask, q))
			{
				Bounds b = c.bounds, g = b; float t;
				g.extents += e;
				if (g.Contains(s) || !g.IntersectRay(new Ray(s, d), out t) || t > best) continue;
				Vector3 at = s + d * t, p = b.ClosestPoint(at), n = at - p;
				hit = new RaycastHit { point = p, normal = n.sqrMagnitude > 1e-12f ? n.normalized : -d, distance = t, collider = c };
				best = t; found = true;
			}
			return found;
		}
		// Closest point of triangle abc to p, by the region p projects into.
		static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
		{
			Vector3 ab = b - a, ac = c - a, ap = p - a;
			float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
			if (d1 <= 0f && d2 <= 0f) return a;
			Vector3 bp = p - b; float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
			if (d3 >= 0f && d4 <= d3) return b;
			float vc = d1 * d4 - d3 * d2;
			if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
			Vector3 cp = p - c; float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
			if (d6 >= 0f && d5 <= d6) return c;
			float vb = d5 * d2 - d1 * d6;
			if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
			float va = d3 * d6 - d5 * d4;
			if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
			float den = 1f / (va + vb + vc);
			return a + ab * (vb * den) + ac * (vc * den);
		}
		// Does the capsule (segment s0-s1, radius r) touch a triangle of the mesh? Spheres sampled along the segment.
		static bool MeshNear(MeshCollider mc, Vector3 s0, Vector3 s1, float r)
		{
			var area = new Bounds((s0 + s1) * 0.5f, Vector3.zero);
			area.Encapsulate(s0); area.Encapsulate(s1); area.extents += Vector3.one * r;
			if (!area.Intersects(mc.bounds)) return false;
			Vector3[] w = mc.WorldVertices(); int[] tris = mc.sharedMesh.tris;
			int n = Math.Max(1, (int)Math.Ceiling((s1 - s0).magnitude / Math.Max(r * 0.5f, 1e-3f)));
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				Vector3 a = w[tris[i]], b = w[tris[i + 1]], c = w[tris[i + 2]];
				var tb = new Bounds(a, Vector3.zero); tb.Encapsulate(b); tb.Encapsulate(c);
				if (!tb.Intersects(area)) continue;
				for (int k = 0; k <= n; k++)
				{
					Vector3 p = Vector3.LerpUnclamped(s0, s1, (float)k / n);
					if ((ClosestOnTriangle(p, a, b, c) - p).sqrMagnitude <= r * r) return true;
				}
			}
			return false;
		}
		// Separating-axis test of a triangle against the box [-h, h]: the box's axes, the triangle's normal and the nine edge-axis crosses.
		static readonly Vector3[] boxAxes = { Vector3.right, Vector3.up, Vector3.forward };
		static bool TriangleTouchesBox(Vector3 a, Vector3 b, Vector3 c, Vector3 h)
		{
			Vector3[] e = { b - a, c - b, a - c };
			if (Separates(Vector3.Cross(e[0], e[1]), a, b, c, h)) return false;
			foreach (var u in boxAxes)
			{
				if (Separates(u, a, b, c, h)) return false;
				foreach (var edge in e) if (Separates(Vector3.Cross(u, edge), a, b, c, h)) return false;
			}
			return true;
		}
		static bool Separates(Vector3 n, Vector3 a, Vector3 b, Vector3 c, Vector3 h)
		{
			float p0 = Vector3.Dot(a, n), p1 = Vector3.Dot(b, n), p2 = Vector3.Dot(c, n);
			float r = h.x * Math.Abs(n.x) + h.y * Math.Abs(n.y) + h.z * Math.Abs(n.z);
			return Math.Min(p0, Math.Min(p1, p2)) > r || Math.Max(p0, Math.Max(p1, p2)) < -r;
		}
		static bool CapsuleTouches(Collider c, Vector3 s0, Vector3 s1, float r)
		{
			var mc = c as MeshCollider;
			if (mc != null) return MeshNear(mc, s0, s1, r);
			Bounds g = c.bounds; float t;
			g.extents += Vector3.one * r;
			Vector3 d = s1 - s0; float len = d.magnitude;
			return g.Contains(s0) || (len > 0f && g.IntersectRay(new Ray(s0, d), out t) && t <= len);
		}

		// ---------- queries ----------
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			hitInfo = default; bool found = false;
			Vector3 d = direction.normalized;
			if (d == Vector3.zero) return false;
			foreach (var c in Candidates(layerMask, queryTriggerInteraction))
			{
				RaycastHit h;
				if (RayHit(c, origin, d, maxDistance, out h) && (!found || h.distance < hitInfo.distance)) { hitInfo = h; found = true; }
			}
			return found;
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
		}
		/// <summary>One hit per collider, in no particular order.</summary>
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			var l = new List<RaycastHit>();
			Vector3 d = direction.normalized;
			if (d == Vector3.zero) return l.ToArray();
			foreach (var c in Candidates(layerMask, queryTriggerInteraction)) { RaycastHit h; if (RayHit(c, origin, d, maxDistance, out h)) l.Add(h); }
			return l.ToArray();
		}
		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			// The sphere is swept as a cube of half size radius, which holds the sphere. Near
			// edges and corners it therefore hits sooner and farther out than Unity's sphere
			// would.
			return Cast(ray.origin, Vector3.one * radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
		}
		public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit h;
			Vector3 half = point2 - point1;
			// The capsule is swept as the axis-aligned box around both end spheres, so a slanted
			// capsule hits things that Unity's capsule would pass.
			half = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z)) * 0.5f + Vector3.one * radius;
			return Cast((point1 + point2) * 0.5f, half, direction, maxDistance, layerMask, queryTriggerInteraction, out h);
		}
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			var l = new List<Collider>();
			foreach (var c in Candidates(layerMask, queryTriggerInteraction))
			{
				var mc = c as MeshCollider;
				if (mc != null ? MeshNear(mc, position, position, radius) : c.bounds.SqrDistance(position) <= radius * radius) l.Add(c);
			}
			return l.ToArray();
		}
		public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			foreach (var c in Candidates(layerMask, queryTriggerInteraction)) if (CapsuleTouches(c, start, end, radius)) return true;
			return false;
		}
		/// <summary>Other colliders by their world bounds against the box's; mesh colliders by their triangles against the box itself.</summary>
		public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			var l = new List<Collider>();
			Vector3 ax = orientation * Vector3.right * halfExtents.x, ay = orientation * Vector3.up * halfExtents.y, az = orientation * Vector3.forward * halfExtents.z;
			var box = new Bounds(center, new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z)) * 2f);
			Quaternion inv = Quaternion.Inverse(orientation);
			foreach (var c in Candidates(layerMask, queryTriggerInteraction))
			{
				if (!box.Intersects(c.bounds)) continue;
				var mc = c as MeshCollider;
				if (mc == null) { l.Add(c); continue; }
				Vector3[] w = mc.WorldVertices(); int[] tris = mc.sharedMesh.tris;
				for (int i = 0; i + 2 < tris.Length; i += 3)
					if (TriangleTouchesBox(inv * (w[tris[i]] - center), inv * (w[tris[i + 1]] - center), inv * (w[tris[i + 2]] - center), halfExtents)) { l.Add(c); break; }
			}
			return l.ToArray();
		}

		// ---------- the step ----------
		static Dictionary<Rigidbody, (Vector3, Quaternion)> lastPose = new Dictionary<Rigidbody, (Vector3, Quaternion)>();
		static Dictionary<(int, int), (Collider, Collider)> pairs = new Dictionary<(int, int), (Collider, Collider)>();

		static int Depth(Transform t) { int d = 0; for (; t._parent != null; t = t._parent) d++; return d; }

		/// <summary>Called by the host after LateUpdate: breaks zero-force joints, gives free bodies gravity and moves them by their velocities, puts wheeled bodies back onto the ground under their wheels (no other collision response), then sends OnTriggerEnter/OnCollisionEnter for colliders whose world bounds begin to overlap.</summary>
		internal static void Step(float dt)
		{
			Joint.all.RemoveAll(j => j.destroyed);
			foreach (var j in Joint.all.ToArray())
				if (j.breakForce <= 0f && j.go.activeInHierarchy && !World.IsAsset(j.go)) Object.Destroy(j);

			Rigidbody.all.RemoveAll(b => b.destroyed);
			var bodies = Rigidbody.all.FindAll(b => b.go.activeInHierarchy && !World.IsAsset(b.go));

			// Targets first, then set parents before children, so a nested body is not carried twice.
			var moves = new List<(Rigidbody, Vector3, Quaternion, int)>();
			foreach (var b in bodies)
			{
				if (b.isKinematic || dt == 0f || HeldByParent(b)) continue;
				if (b.useGravity) b.velocity += gravity * dt;
				Vector3 v = b.velocity, w = b.angularVelocity;
				if (w.magnitude > Rigidbody.maxAngularVelocity) b.angularVelocity = w = w.normalized * Rigidbody.maxAngularVelocity;
				var k = b.constraints;
				if ((k & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
				if ((k & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
				if ((k & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
				if ((k & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
				if ((k & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
				if ((k & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
				if (v == Vector3.zero && w == Vector3.zero) continue;
				Transform t = b.transform;
				Quaternion r = t.rotation;
				if (w != Vector3.zero) r = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * r;
				moves.Add((b, t.position + v * dt, r, Depth(t)));
			}
			moves.Sort((p, q) => p.Item4.CompareTo(q.Item4));
			foreach (var m in moves) { m.Item1.transform.position = m.Item2; m.Item1.transform.rotation = m.Item3; }
			foreach (var m in moves) RestOnWheels(m.Item1);
			foreach (var j in Joint.all)
				if (j is HingeJoint h && !h.destroyed && h.go.activeInHierarchy && !World.IsAsset(h.go)) h.Measure(dt);

			// Colliders of bodies that moved (or are new) are tested against the colliders near them; earlier pairs are re-checked.
			var moving = new List<Collider>();
			var pose = new Dictionary<Rigidbody, (Vector3, Quaternion)>();
			foreach (var b in bodies)
			{
				var now = (b.transform.position, b.transform.rotation);
				pose[b] = now;
				(Vector3, Quaternion) was;
				if (!b.detectCollisions || (lastPose.TryGetValue(b, out was) && was.Item1.Equals(now.Item1) && was.Item2.Equals(now.Item2))) continue;
				foreach (var c in b.GetComponentsInChildren<Collider>()) if (Usable(c) && c.attachedRigidbody == b) moving.Add(c);
			}
			lastPose = pose;
			if (moving.Count == 0 && pairs.Count == 0) { lastGrid = null; Collider.fresh.Clear(); return; }

			var info = new Dictionary<Collider, (Bounds, Rigidbody)>();
			Collider.all.RemoveAll(c => c.destroyed);
			foreach (var c in Collider.all)
				if (Usable(c) && !World.IsAsset(c.go))
				{
					var rb = c.attachedRigidbody;
					if (rb == null || rb.detectCollisions) info[c] = (c.bounds, rb);
				}

			var now2 = new Dictionary<(int, int), (Collider, Collider)>();
			var enter = new List<(Collider, Collider)>();
			foreach (var kv in pairs)
			{
				(Bounds, Rigidbody) a, b;
				if (info.TryGetValue(kv.Value.Item1, out a) && info.TryGetValue(kv.Value.Item2, out b) && a.Item1.Intersects(b.Item1)) now2[kv.Key] = kv.Value;
			}
			// A grid of 16-unit cells over x and z finds each moving collider's neighbours; very large or far-off bounds are always tested.
			var grid = new Dictionary<(int, int), List<Collider>>();
			var wide = new List<Collider>();
			foreach (var kv in info)
			{
				int x0, x1, z0, z1;
				if (!Cells(kv.Value.Item1, out x0, out x1, out z0, out z1)) { wide.Add(kv.Key); continue; }
				for (int x = x0; x <= x1; x++)
					for (int z = z0; z <= z1; z++)
					{
						List<Collider> l;
						if (!grid.TryGetValue((x, z), out l)) grid[(x, z)] = l = new List<Collider>();
						l.Add(kv.Key);
					}
			}
			lastGrid = grid; lastWide = wide; Collider.fresh.Clear();
			foreach (var m in moving)
			{
				(Bounds, Rigidbody) a;
				if (!info.TryGetValue(m, out a)) continue;
				var near = new List<Collider>(wide);
				int x0, x1, z0, z1;
				if (!Cells(a.Item1, out x0, out x1, out z0, out z1)) near = new List<Collider>(info.Keys);
				else
					for (int x = x0; x <= x1; x++)
						for (int z = z0; z <= z1; z++) { List<Collider> l; if (grid.TryGetValue((x, z), out l)) near.AddRange(l); }
				foreach (var o in near)
				{
					var ob = info[o];
					if (o == m || ob.Item2 == a.Item2 || !a.Item1.Intersects(ob.Item1)) continue;
					int i = m.id, j = o.id;
					var key = i < j ? (i, j) : (j, i);
					if (now2.ContainsKey(key)) continue;
					now2[key] = (m, o);
					if (!pairs.ContainsKey(key)) enter.Add((m, o));
				}
			}
			// A pair that stops overlapping just drops out of the set. Unlike Unity, no
			// OnTriggerExit or OnCollisionExit is sent, and no Stay messages either.
			pairs = now2;

			foreach (var (a, b) in enter)
			{
				bool trigger = a.isTrigger || b.isTrigger;
				Rigidbody ra = info[a].Item2, rb = info[b].Item2;
				if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
				Deliver(a, ra, b, trigger);
				Deliver(b, rb, a, trigger);
			}
		}
		// Links are not simulated: a body jointed to a body it hangs under (a car's door) rides with it.
		static bool HeldByParent(Rigidbody b)
		{
			var j = b.GetComponent<Joint>();
			return j != null && j.connectedBody != null && b.transform != j.connectedBody.transform && b.transform.IsChildOf(j.connectedBody.transform);
		}

		// A wheel sunk below its radius lifts the body until the deepest one rests on its hit; velocity into the
		// ground under a touching wheel is dropped.
		static void RestOnWheels(Rigidbody b)
		{
			float lift = 0f; Vector3 up = Vector3.zero;
			var touching = new List<Vector3>();
			foreach (var wc in b.GetComponentsInChildren<WheelCollider>())
			{
				RaycastHit h;
				if (wc.attachedRigidbody != b || !wc.GroundRay(out h)) continue;
				float sunk = wc.scaledRadius - h.distance;
				if (sunk < 0f) continue;
				touching.Add(h.normal);
				if (sunk > lift) { lift = sunk; up = wc.transform.up; }
			}
			if (lift > 0f) b.transform.position += up * lift;
			Vector3 v = b.velocity;
			foreach (var n in touching) { float into = Vector3.Dot(v, n); if (into < 0f) v -= n * into; }
			b.velocity = v;
		}
		const float Cell = 16f;
		static bool Cells(Bounds b, out int x0, out int x1, out int z0, out int z1)
		{
			double a0 = Math.Floor(b.min.x / Cell), a1 = Math.Floor(b.max.x / Cell), c0 = Math.Floor(b.min.z / Cell), c1 = Math.Floor(b.max.z / Cell);
			bool ok = Math.Abs(a0) < 1e6 && Math.Abs(a1) < 1e6 && Math.Abs(c0) < 1e6 && Math.Abs(c1) < 1e6 && (a1 - a0 + 1) * (c1 - c0 + 1) <= 64;
			x0 = ok ? (int)a0 : 0; x1 = ok ? (int)a1 : 0; z0 = ok ? (int)c0 : 0; z1 = ok ? (int)c1 : 0;
			return ok;
		}
		// To the scripts on the collider's object and on its body's object, as Unity does.
		static void Deliver(Collider self, Rigidbody body, Collider other, bool trigger)
		{
			string msg = trigger ? "OnTriggerEnter" : "OnCollisionEnter";
			object arg = trigger ? (object)other : new Collision(other);
			if (!self.destroyed && self.go.activeInHierarchy) self.go.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
			if (body != null && body.go != self.go && !body.destroyed && body.go.activeInHierarchy) body.go.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
		}
	}
}
