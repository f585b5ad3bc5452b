using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The surface of a river crossing: a strip stretched between the crossing's first and last rows of
/// track vertices.
/// </summary>
public class Water : MonoBehaviour
{
	/// <summary>
	/// start and end are world points, one per track column; they are stored in this object's local
	/// space, on its MeshFilter and MeshCollider.
	/// </summary>
	public void Polygonize(List<Vector3> start, List<Vector3> end, MeshCollider track)
	{
		int count = Mathf.Min(start.Count, end.Count);
		Vector3[] verts = new Vector3[count * 2];
		Vector2[] uvs = new Vector2[count * 2];
		int[] tris = new int[(count - 1) * 6];

		for (int j = 0; j < count; j++)
		{
			float u = (float)j / (count - 1);
			verts[j] = transform.InverseTransformPoint(start[j]);
			verts[count + j] = transform.InverseTransformPoint(end[j]);
			uvs[j] = new Vector2(u, 0f);
			uvs[count + j] = new Vector2(u, 1f);
		}

		// Same winding as the track's cells, so the surface faces the same way.
		for (int j = 0; j < count - 1; j++)
		{
			tris[j * 6 + 0] = j;
			tris[j * 6 + 1] = count + j;
			tris[j * 6 + 2] = j + 1;
			tris[j * 6 + 3] = j + 1;
			tris[j * 6 + 4] = count + j;
			tris[j * 6 + 5] = count + j + 1;
		}

		Mesh mesh = new Mesh();
		mesh.vertices = verts;
		mesh.triangles = tris;
		mesh.uv = uvs;
		mesh.RecalculateNormals();

		GetComponent<MeshFilter>().mesh = mesh;
		GetComponent<MeshCollider>().sharedMesh = mesh;
	}
}
