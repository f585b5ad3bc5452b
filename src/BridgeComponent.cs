/*
 * Stretches a piece between two points, first splitting it into 2^(subdivide-1) clones; e.g.
 * subdivide 3 gives 4 pieces, each spanning a quarter.
 */
using UnityEngine;

public class BridgeComponent : MonoBehaviour {
	[SerializeField] Transform endTransform;
	[SerializeField] int subdivide = 1;

	public void Fit(Vector3 p0, Vector3 p1) {
		subdivide--;
		if (subdivide > 0) {
			BridgeComponent component = Instantiate(this);
			component.transform.SetParent(transform.parent);
			
			Vector3 mid = Vector3.Lerp(p0, p1, 0.5f);
			Fit(mid, p0);
			component.Fit(p1, mid);
			return;
		}
		
		float currentDist = Vector3.Distance(transform.position, endTransform.position);
		float newDist = Vector3.Distance(p0, p1);		
		
		// Multiplies the z scale by the wanted length over the current distance from the pivot to
		// endTransform, so this works from any starting scale.
		transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z * newDist / currentDist);
		transform.position = p0;
		transform.rotation = Quaternion.LookRotation(p1 - p0);
	}
}
