using UnityEngine;

/// <summary>
/// Shakes the camera about its rest position. Awake stores this as the static instance.
/// </summary>
public class CameraShake : MonoBehaviour
{
	private static CameraShake instance;

	private Vector3 restPosition;
	private float amount;
	private float endTime;
	private bool shaking;

	public static CameraShake Instance()
	{
		return instance;
	}

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// A new shake replaces the one running, from the same rest position.
	/// </summary>
	public void Shake(float amount, float duration)
	{
		if (!shaking)
		{
			restPosition = transform.localPosition;
			shaking = true;
		}
		this.amount = amount;
		endTime = Time.time + duration;
	}

	void LateUpdate()
	{
		// Holds still while the game is paused.
		if (!shaking || Time.deltaTime == 0f)
		{
			return;
		}
		if (Time.time < endTime)
		{
			transform.localPosition = restPosition + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * amount;
		}
		else
		{
			transform.localPosition = restPosition;
			shaking = false;
		}
	}
}
