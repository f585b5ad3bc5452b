using UnityEngine;

/// <summary>
/// A car's wheel model: each frame it takes its wheel collider's pose, and its tire screeches while
/// the wheel slides sideways on the ground. The screech is turned off while the car dies and on
/// again after a continue.
/// </summary>
public class WheelModel : MonoBehaviour
{
	[SerializeField]
	private WheelCollider wheelCollider;

	[SerializeField]
	private AudioSource tireScreech;

	// Sideways slip past which the tire screeches.
	[SerializeField]
	private float screechSlip = 4f;

	void Update()
	{
		Vector3 position;
		Quaternion rotation;
		wheelCollider.GetWorldPose(out position, out rotation);
		transform.position = position;
		transform.rotation = rotation;

		WheelHit hit;
		bool sliding = !tireScreech.mute && wheelCollider.GetGroundHit(out hit) && Mathf.Abs(hit.sidewaysSlip) > screechSlip;
		if (sliding && !tireScreech.isPlaying)
		{
			tireScreech.Play();
		}
		else if (!sliding && tireScreech.isPlaying)
		{
			tireScreech.Stop();
		}
	}

	public void EnableTireScreeches()
	{
		tireScreech.mute = false;
	}

	public void DisableTireScreeches()
	{
		tireScreech.mute = true;
	}
}
