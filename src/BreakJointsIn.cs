/*
 * After breakTime seconds from Start, zeroes the break force of every FixedJoint on this object
 * and its children. BreakJoints can also be called directly to do this at once.
 */
using UnityEngine;
using System.Collections;

public class BreakJointsIn : MonoBehaviour {
	[SerializeField] float breakTime;
	
	private void Start () {
		StartCoroutine(WaitThenBreak(breakTime));
	}
	
	IEnumerator WaitThenBreak(float waitTime) {
		yield return new WaitForSeconds(waitTime);
		BreakJoints();
	}
	
	public void BreakJoints() {
		foreach(FixedJoint joint in GetComponentsInChildren<FixedJoint>()) {
			joint.breakForce = 0;
		}
	}
}
