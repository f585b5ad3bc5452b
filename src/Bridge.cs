/*
 * Builds a bridge from four corner points: p0–p2 and p1–p3 are its sides, and p0–p1 and p2–p3 are
 * its ends. Create places random frame, pillar and board prefabs, each stretched by
 * BridgeComponent.Fit. It then builds a collision mesh with ramps at both ends and lowered lips
 * along the sides. It can also add end markers, a train, an invisible wall and a line of coins
 * between the end midpoints a and b. Bump limits how often the random bump sounds play by how far
 * apart the bumps are.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Bridge : MonoBehaviour {
	[SerializeField] BridgeComponent[] pillars;
	[SerializeField] BridgeComponent[] boards;
	[SerializeField] BridgeComponent[] frames;
	[SerializeField] float boardSpacing = 1;
	[SerializeField] float stepUp = 0.2f;
	[SerializeField] float stepIn = 0.2f;
	[SerializeField] float maxExtra;
	[SerializeField] bool flare;

	[SerializeField] GameObject endPoint;
	[SerializeField] float expand = 0.5f;
	[SerializeField] float elongate;
	
	[SerializeField] GameObject trainObj;
	[SerializeField] InvisibleWall blockerObj;
	[SerializeField] GameObject coinObj;
	[SerializeField] AudioClip[] bumpSounds;
	
	/// <summary>
	/// Kept in local space, like the bump positions compared with it.
	/// </summary>
	Vector3 lastBumpPos = Vector3.up * 1000;
	const float minBumpDist = 25;
	
	public void Bump(Vector3 position) {
		if (bumpSounds.Length == 0) return;
		Vector3 transPos = transform.InverseTransformPoint(position);
		// minBumpDist is compared with a squared distance, so the bump point must move at least 5
		// local units before another sound plays; bumps 3 units apart stay silent.
		if(Vector3.SqrMagnitude(lastBumpPos - transPos) >= minBumpDist) {
			AudioSource2D.PlayClip(bumpSounds[UnityEngine.Random.Range(0, bumpSounds.Length)], 1f);
			lastBumpPos = transPos;
		}
	}
	
	public void Create(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, bool trainWithHorn = false) {
		// a and b are the midpoints of the two ends, and the end markers, train and coins are
		// placed from them.
		Vector3 a = Vector3.Lerp(p0, p1, 0.5f);
		Vector3 b = Vector3.Lerp(p2, p3, 0.5f);
		// The sign of this normal depends on corner order, so it is flipped to point upward before
		// it is used as an up vector.
		Vector3 normal = Vector3.Cross(p1 - p2, p2 - p0).normalized;
	
		//extend
		if (elongate > 0) {
			// Each side is lengthened at both ends by elongate times its own length; e.g. elongate
			// 0.1 on a 20-unit side moves each end 2 units out, making the side 24.
			Vector3 v0 ,v1;
			v0 = p2 - p0;
			v1 = p3 - p1;
			p0 -= v0 * elongate;
			p1 -= v1 * elongate;
			p2 += v0 * elongate;
			p3 += v1 * elongate;
		}
	
		// One randomly chosen frame per side, stretched from p0 to p2 and from p1 to p3.
		BridgeComponent frame = Instantiate(frames[UnityEngine.Random.Range(0, frames.Length)], transform.position, transform.rotation);
		frame.transform.SetParent(transform);
		frame.Fit(p0, p2);
		frame = Instantiate(frames[UnityEngine.Random.Range(0, frames.Length)], transform.position, transform.rotation);
		frame.transform.SetParent(transform);
		frame.Fit(p1, p3);
		
		if (pillars.Length > 0) {
			Instantiate(pillars[UnityEngine.Random.Range(0, pillars.Length)], p0, Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0)).transform.SetParent(transform);
			Instantiate(pillars[UnityEngine.Random.Range(0, pillars.Length)], p1, Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0)).transform.SetParent(transform);
			Instantiate(pillars[UnityEngine.Random.Range(0, pillars.Length)], p2, Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0)).transform.SetParent(transform);
			Instantiate(pillars[UnityEngine.Random.Range(0, pillars.Length)], p3, Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0)).transform.SetParent(transform);
		}
		
		// Boards start half a spacing in from the first end and run to the far end.
		Vector3 start0 = p0 + ((p2 - p0).normalized * boardSpacing/2f);
		Vector3 end0 = p2;
		Vector3 start1 = p1 + ((p3 - p1).normalized * boardSpacing/2f);
		Vector3 end1 = p3;
		
		float dist0 = Vector3.Distance(end0, start0);
		float dist1 = Vector3.Distance(end1, start1);
		// The shorter side sets the count; e.g. with sides of 20 and spacing 1 the distance is
		// 19.5, giving 19 boards and a lerp step of 1/19. A count of 0 gives an infinite step, so
		// only the board at lerp 0 is made.
		int numBoards = (int)(Mathf.Min(dist0, dist1) / boardSpacing);

		// Width directions at each end, blended per board so the random extra pushes both board
		// ends outward.
		Vector3 curslerp0 = (p1 - p0).normalized;
		Vector3 curslerp1 = (p3 - p2).normalized;
		for (float lerp = 0; lerp <= 1; lerp += 1f/numBoards) {
			BridgeComponent board = Instantiate(boards[UnityEngine.Random.Range(0, boards.Length)], transform.position, transform.rotation);
			board.transform.SetParent(transform);
			float extra = UnityEngine.Random.Range(0, maxExtra);
			Vector3 side = Vector3.Lerp(curslerp0, curslerp1, lerp);
			board.Fit(
				Vector3.Lerp(start0, end0, lerp) - side * extra,
				Vector3.Lerp(start1, end1, lerp) + side * extra);
		}
		
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>(vertices.Count);
		List<int> indicies = new List<int>();
		Vector3 startp0 = (p1 - p0).normalized;
		Vector3 startp1 = (p3 - p2).normalized;
		// From here the corners are widened by expand along each end edge; the boards above used
		// the unwidened points.
		p0 -= startp0 * expand;
		p1 += startp0 * expand;
		p2 -= startp1 * expand;
		p3 += startp1 * expand;
		
		// Vertices 0–3 are the widened corners; 4–7 are the same corners moved stepIn along their
		// side and stepUp along the side-by-width cross product.
		vertices.Add(p0);
		vertices.Add(p1);
		vertices.Add(p2);
		vertices.Add(p3);

		//stepine
		float stheight = 3;
		Vector3 slerp0 = (p2-p0).normalized;
		Vector3 slerp1 = (p3-p1).normalized;
		
		Vector3 stnormal0 = Vector3.Cross(slerp0, p1 - p0).normalized;
		Vector3 stnormal1 = Vector3.Cross(slerp1, p1 - p0).normalized;
		Vector3 stnormal2 = Vector3.Cross(slerp0, p3 - p2).normalized;
		Vector3 stnormal3 = Vector3.Cross(slerp1, p3 - p2).normalized;
		
		vertices.Add(p0 + stepIn * slerp0 + stepUp * stnormal0);
		vertices.Add(p1 + stepIn * slerp1 + stepUp * stnormal1);
		vertices.Add(p2 - stepIn * slerp0 + stepUp * stnormal2);
		vertices.Add(p3 - stepIn * slerp1 + stepUp * stnormal3);

		//main quad0
		indicies.Add(0);
		// Three quads span the width: a ramp from 0-1 up to 4-5, the deck from 4-5 to 6-7, and a
		// ramp from 6-7 down to 2-3.
		indicies.Add(4);
		indicies.Add(1);
		
		indicies.Add(1);
		indicies.Add(4);
		indicies.Add(5);

		//main quad1
		indicies.Add(4);
		indicies.Add(6);
		indicies.Add(5);
		
		indicies.Add(5);
		indicies.Add(6);
		indicies.Add(7);

		//main quad2
		indicies.Add(6);
		indicies.Add(2);
		indicies.Add(7);
		
		indicies.Add(7);
		indicies.Add(2);
		indicies.Add(3);

		//lip quad
		vertices.Add(p0 - stnormal0 * stheight + (flare ? (p0 - p1).normalized * 4 : Vector3.zero));
		vertices.Add(p1 - stnormal1 * stheight + (flare ? (p1 - p0).normalized * 4 : Vector3.zero));
		vertices.Add(p2 - stnormal2 * stheight + (flare ? (p2 - p3).normalized * 4 : Vector3.zero));
		vertices.Add(p3 - stnormal3 * stheight + (flare ? (p3 - p2).normalized * 4 : Vector3.zero));
		
		// Vertices 8–11 sit stheight (3) units below the corners, against the step normals; with
		// flare they also move 4 units outward along the end edges. These triangles fan from 9
		// along the p1 side, through 1, 5, 7, 3 and 11.
		indicies.Add(9);
		indicies.Add(1);
		indicies.Add(5);
		
		indicies.Add(9);
		indicies.Add(5);
		indicies.Add(7);
		
		indicies.Add(9);
		indicies.Add(7);
		indicies.Add(3);
		
		indicies.Add(9);
		indicies.Add(3);
		indicies.Add(11);

		//quad0
		indicies.Add(8);
		indicies.Add(4);
		indicies.Add(0);
		
		indicies.Add(8);
		indicies.Add(6);
		indicies.Add(4);

		
		indicies.Add(8);
		indicies.Add(2);
		indicies.Add(6);	
		
		indicies.Add(8);
		indicies.Add(10);
		indicies.Add(2);

		// The corners were built in world space, but the mesh is in this object's local space.
		for (int i = 0; i < vertices.Count; i++) vertices[i] = transform.InverseTransformPoint(vertices[i]);
		Mesh mesh0 = new Mesh();
		mesh0.vertices = vertices.ToArray();
		mesh0.triangles = indicies.ToArray();
		mesh0.uv = uvs.ToArray();
		mesh0.RecalculateNormals();
		
		// The mesh is given to the MeshCollider only, not to any renderer here.
		GetComponent<MeshCollider>().sharedMesh = mesh0;

		if (endPoint != null) {
			if (normal.y < 0) normal = -normal;
			// Each end marker faces outward: the one at a looks away from b, and the one at b
			// looks away from a.
			GameObject go = Instantiate(endPoint, a, Quaternion.LookRotation(a - b, normal));
			go.transform.SetParent(transform);
			go = Instantiate(endPoint, b, Quaternion.LookRotation(b - a, normal));
			go.transform.SetParent(transform);
			
			if (trainObj != null) {
				bool onFirst = UnityEngine.Random.Range(0, 2) == 0;
				// t in [-1, 0.5] places the train anywhere from one bridge length beyond the
				// chosen end up to the midpoint, facing away from the far end.
				GameObject trainGameObject = Instantiate(trainObj, Vector3.LerpUnclamped(onFirst ? a : b, onFirst ? b : a, UnityEngine.Random.Range(-1.0f, 0.5f)), Quaternion.LookRotation(onFirst ? a - b : b - a, normal));
				trainGameObject.transform.SetParent(transform);
				
				if (trainWithHorn) {
					Train train = trainGameObject.GetComponent<Train>();
					if (train != null) {
						train.EnableHorn();
					}
				}
			}
			
			if (blockerObj != null) {
				InvisibleWall wallInstance = Instantiate(blockerObj);
				// The wall is centred on the corner average and oriented by the averaged end-edge
				// vector and the normal. It is sized by the mean end width and the mean side
				// length.
				wallInstance.Fit((p0 + p1 + p2 + p3)/4, (p0 - p1 + (p2 - p3)) / 2, normal, (Vector3.Distance(p0, p1) + Vector3.Distance(p2, p3)) / 2, (Vector3.Distance(p0, p2) + Vector3.Distance(p1, p3)) / 2, 10);
				wallInstance.transform.SetParent(transform);
			}
		}
		
		if (coinObj != null) {
			float dist = Vector3.Distance(a, b);
			// One coin every 2.5 units starting at a, stopping before b; a and b 20 units apart
			// give an increment of 0.125 and 8 coins. If a and b coincide, the step is infinite
			// and only one coin is placed.
			float increment = 2.5f / dist;
			float curLerp = 0;
			while (curLerp < 1) {
				GameObject coin = Instantiate(coinObj, Vector3.Lerp(a, b, curLerp) + Vector3.up * 1f, Quaternion.LookRotation((a - b).normalized));
				coin.transform.SetParent(transform);
				curLerp += increment;
			}
		}
	}
}
