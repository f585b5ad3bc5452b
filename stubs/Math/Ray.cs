// Stand-in for Unity's Ray (UnityEngine): an origin and a normalised direction.
namespace UnityEngine
{
	public struct Ray
	{
		Vector3 dir;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
		public Vector3 origin { get; set; }
		public Vector3 direction { get { return dir; } set { dir = value.normalized; } }
		public override string ToString() { return "Origin: " + origin + ", Dir: " + dir; }
	}
}
