// Stand-in for Unity's Collider, BoxCollider, MeshCollider, WheelCollider and WheelHit (UnityEngine): shapes known by their world bounds; mesh colliders by their triangles.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		internal static readonly List<Collider> all = new List<Collider>();
		// made since the last physics step's grid
		internal static readonly List<Collider> fresh = new List<Collider>();
		public Collider() { all.Add(this); fresh.Add(this); }

		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (var t = transform; t != null; t = t._parent) { var rb = t.go.GetComponent<Rigidbody>(); if (rb != null) return rb; }
				return null;
			}
		}
		/// <summary>World-space axis-aligned bounds of the shape.</summary>
		public Bounds bounds
		{
			get
			{
				Bounds local;
				if (!LocalBox(out local)) return new Bounds(transform.position, Vector3.zero);
				// the transform is affine: its origin and axes give the box's exact world bounds
				Transform t = transform;
				Vector3 o = t.TransformPoint(Vector3.zero), x = t.TransformPoint(Vector3.right) - o, y = t.TransformPoint(Vector3.up) - o, z = t.TransformPoint(Vector3.forward) - o;
				Vector3 c = local.center, e = local.extents;
				var size = new Vector3(Math.Abs(x.x) * e.x + Math.Abs(y.x) * e.y + Math.Abs(z.x) * e.z, Math.Abs(x.y) * e.x + Math.Abs(y.y) * e.y + Math.Abs(z.y) * e.z, Math.Abs(x.z) * e.x + Math.Abs(y.z) * e.y + Math.Abs(z.z) * e.z);
				return new Bounds(o + x * c.x + y * c.y + z * c.z, size * 2f);
			}
		}
		internal virtual bool LocalBox(out Bounds b) { b = default; return false; }
		/// <summary>Wheels are ray sensors: queries and contacts pass them by.</summary>
		internal virtual bool solid { get { return true; } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override bool LocalBox(out Bounds b) { b = new Bounds(center, size); return true; }
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		internal override bool LocalBox(out Bounds b)
		{
			b = sharedMesh != null ? sharedMesh.bounds : default;
			return sharedMesh != null;
		}
		internal Vector3[] WorldVertices()
		{
			var v = sharedMesh.verts; var w = new Vector3[v.Length];
			for (int i = 0; i < v.Length; i++) w[i] = transform.TransformPoint(v[i]);
			return w;
		}
		/// <summary>Nearest front-facing triangle along the ray (as Unity's queries, back faces are not hit).</summary>
		internal bool RaycastMesh(Vector3 o, Vector3 d, float max, out RaycastHit hit)
		{
			hit = default;
			Vector3[] v = sharedMesh.verts; int[] tris = sharedMesh.tris;
			Vector3 lo = transform.InverseTransformPoint(o), ld = transform.InverseTransformPoint(o + d) - lo;
			Vector3 s = transform.lossyScale;
			bool flip = s.x * s.y * s.z < 0f;
			float best = max; int found = -1;
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				Vector3 v0 = v[tris[i]], e1 = v[tris[i + 1]] - v0, e2 = v[tris[i + 2]] - v0;
				Vector3 p = Vector3.Cross(ld, e2);
				float det = Vector3.Dot(e1, p);
				if (flip ? det >= 0f : det <= 0f) continue;
				float inv = 1f / det;
				Vector3 q = lo - v0;
				float u = Vector3.Dot(q, p) * inv;
				if (u < 0f || u > 1f) continue;
				q = Vector3.Cross(q, e1);
				float w = Vector3.Dot(ld, q) * inv;
				if (w < 0f || u + w > 1f) continue;
				float t = Vector3.Dot(e2, q) * inv;
				if (t < 0f || t > best) continue;
				best = t; found = i;
			}
			if (found < 0) return false;
			Vector3 a = transform.TransformPoint(v[tris[found]]);
			Vector3 n = Vector3.Cross(transform.TransformPoint(v[tris[found + 1]]) - a, transform.TransformPoint(v[tris[found + 2]]) - a).normalized;
			if (Vector3.Dot(n, d) > 0f) n = -n;
			hit = new RaycastHit { point = o + d * best, normal = n, distance = best, collider = this };
			return true;
		}
	}

	public class WheelCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		const float suspensionDistance = 0.3f;
		public float motorTorque { get; set; }
		public float steerAngle { get; set; }
		internal override bool solid { get { return false; } }
		internal override bool LocalBox(out Bounds b) { b = new Bounds(center, Vector3.one * radius * 2f); return true; }
		/// <summary>A ray down from the wheel's centre, as long as the radius and suspension, hits a collider outside the wheel's own body.</summary>
		public bool isGrounded
		{
			get { RaycastHit h; return GroundRay(out h); }
		}
		/// <summary>The wheel's centre, resting on the ground under it (or hanging at full suspension), turned by the steer angle.</summary>
		public void GetWorldPose(out Vector3 pos, out Quaternion quat)
		{
			RaycastHit h;
			Vector3 up = transform.up;
			pos = GroundRay(out h) ? h.point + up * scaledRadius : transform.TransformPoint(center) - up * suspensionDistance * Math.Abs(transform.lossyScale.y);
			quat = steered;
		}
		/// <summary>Whether the wheel is on the ground; the hit's sideways slip is the speed of the body at the wheel across the steered wheel, in metres a second.</summary>
		public bool GetGroundHit(out WheelHit hit)
		{
			hit = default;
			RaycastHit h;
			if (!GroundRay(out h)) return false;
			Rigidbody body = attachedRigidbody;
			Vector3 v = body == null ? Vector3.zero : body.velocity + Vector3.Cross(body.angularVelocity, h.point - body.transform.position);
			hit = new WheelHit { sidewaysSlip = Vector3.Dot(v, steered * Vector3.right) };
			return true;
		}
		Quaternion steered { get { return transform.rotation * Quaternion.Euler(0f, steerAngle, 0f); } }
		internal float scaledRadius { get { return radius * Math.Abs(transform.lossyScale.y); } }
		// The last ray, reused while the frame and the wheel's place are the same.
		int rayFrame = -1; Vector3 rayOrigin, rayDown; bool rayFound; RaycastHit rayHit;
		/// <summary>The nearest hit of that ray.</summary>
		internal bool GroundRay(out RaycastHit hit)
		{
			hit = default;
			if (!enabled || !gameObject.activeInHierarchy) return false;
			Vector3 o = transform.TransformPoint(center), down = -transform.up;
			if (rayFrame == Time.frameCount && rayOrigin.Equals(o) && rayDown.Equals(down)) { hit = rayHit; return rayFound; }
			float len = (radius + suspensionDistance) * Math.Abs(transform.lossyScale.y) + 0.05f;
			Rigidbody own = attachedRigidbody;
			bool found = false;
			RaycastHit h;
			foreach (var c in Physics.CandidatesNear(o, o + down * len, Physics.AllLayers, QueryTriggerInteraction.Ignore))
				if (own == null || c.attachedRigidbody != own)
					if (Physics.RayHit(c, o, down, len, out h) && (!found || h.distance < hit.distance)) { hit = h; found = true; }
			rayFrame = Time.frameCount; rayOrigin = o; rayDown = down; rayFound = found; rayHit = hit;
			return found;
		}
	}

	public struct WheelHit
	{
		public float sidewaysSlip { get; set; }
	}
}
