// Stand-in for Unity's Plane (UnityEngine): a normal and a distance from the origin.
namespace UnityEngine
{
	public struct Plane
	{
		Vector3 n; float d;
		public Plane(Vector3 inNormal, Vector3 inPoint) { n = inNormal.normalized; d = -Vector3.Dot(n, inPoint); }
		public Vector3 normal { get { return n; } }
		float Distance(Vector3 p) { return Vector3.Dot(n, p) + d; }
		public bool GetSide(Vector3 p) { return Distance(p) > 0f; }
		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, n), ndot = -Vector3.Dot(ray.origin, n) - d;
			if (Mathf.Approximately(vdot, 0f)) { enter = 0f; return false; }
			enter = ndot / vdot;
			return enter > 0f;
		}
	}
}
