using UnityEngine;

/// <summary>
/// Two-bone IK for a character's limb (upper, lower, end), e.g. a hand on the steering wheel: once
/// set up, the limb bends each frame so its end reaches the target, keeping the bend on the side the
/// middle joint already points to.
/// </summary>
public class SimpleIKSolver : MonoBehaviour
{
	[SerializeField]
	private Transform upper;

	[SerializeField]
	private Transform lower;

	[SerializeField]
	private Transform end;

	[SerializeField]
	private Transform target;

	private float upperLength;
	private float lowerLength;
	private bool ready;

	/// <summary>
	/// Measures the limb in its current pose and starts following the target.
	/// </summary>
	public void SetUp()
	{
		upperLength = Vector3.Distance(upper.position, lower.position);
		lowerLength = Vector3.Distance(lower.position, end.position);
		ready = true;
		Solve();
	}

	void LateUpdate()
	{
		if (ready)
		{
			Solve();
		}
	}

	private void Solve()
	{
		Vector3 root = upper.position;
		Vector3 toTarget = target.position - root;
		float dist = Mathf.Clamp(toTarget.magnitude, Mathf.Abs(upperLength - lowerLength) + 0.001f, upperLength + lowerLength - 0.001f);

		Vector3 axis = Vector3.Cross(lower.position - root, toTarget);
		if (axis.sqrMagnitude < 0.000001f)
		{
			axis = upper.right;
		}

		// Law of cosines: the angle at the root between the target and the middle joint.
		float cos = (upperLength * upperLength + dist * dist - lowerLength * lowerLength) / (2f * upperLength * dist);
		float angle = Mathf.Acos(Mathf.Clamp(cos, -1f, 1f)) * Mathf.Rad2Deg;
		Vector3 middle = root + Quaternion.AngleAxis(-angle, axis.normalized) * toTarget.normalized * upperLength;

		upper.rotation = Quaternion.FromToRotation(lower.position - root, middle - root) * upper.rotation;
		lower.rotation = Quaternion.FromToRotation(end.position - lower.position, target.position - lower.position) * lower.rotation;
	}
}
