// Stand-in for Unity's Mesh and MeshFilter (UnityEngine): vertex/triangle data with bounds and normals; MeshFilter.mesh copies a shared mesh on first access.
using System;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		internal Vector3[] verts = new Vector3[0];
		internal int[] tris = new int[0];
		Vector3[] norms = new Vector3[0];
		Vector2[] uvs = new Vector2[0];
		Color32[] cols = new Color32[0];
		internal MeshFilter owner;

		public Mesh() { }
		public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
		public int[] triangles { get { return (int[])tris.Clone(); } set { tris = value == null ? new int[0] : (int[])value.Clone(); RecalculateBounds(); } }
		public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }
		public Color32[] colors32 { get { return (Color32[])cols.Clone(); } set { cols = value == null ? new Color32[0] : (Color32[])value.Clone(); } }
		public Bounds bounds { get; set; }

		void RecalculateBounds()
		{
			if (verts.Length == 0) { bounds = default; return; }
			var b = new Bounds(verts[0], Vector3.zero);
			foreach (var v in verts) b.Encapsulate(v);
			bounds = b;
		}
		/// <summary>Per-vertex normals: the sum of the adjoining faces' normals, normalised.</summary>
		public void RecalculateNormals()
		{
			var n = new Vector3[verts.Length];
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				int a = tris[i], b = tris[i + 1], c = tris[i + 2];
				Vector3 f = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]).normalized;
				n[a] += f; n[b] += f; n[c] += f;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			norms = n;
		}
		internal Mesh Copy()
		{
			var m = new Mesh { verts = verts, tris = tris, norms = norms, uvs = uvs, cols = cols, bounds = bounds };
			m.name = name + " Instance";
			return m;
		}
	}

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		/// <summary>The filter's own mesh: made on first access (a copy of the shared mesh, or a new one when there is none).</summary>
		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null || sharedMesh.owner != this) { sharedMesh = sharedMesh == null ? new Mesh() : sharedMesh.Copy(); sharedMesh.owner = this; }
				return sharedMesh;
			}
			set { sharedMesh = value; }
		}
	}
}
