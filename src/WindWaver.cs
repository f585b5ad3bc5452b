using UnityEngine;

/// <summary>
/// Sways the object about its rest pose, as plants do in the wind. Nothing moves until Init.
/// </summary>
public class WindWaver : MonoBehaviour
{
	[SerializeField]
	private float angle = 3f;

	[SerializeField]
	private float speed = 1.5f;

	private Quaternion restRotation;
	private float phase;
	private bool initialized;

	/// <summary>
	/// Takes the current pose as rest; called after the object has snapped to the track.
	/// </summary>
	public void Init()
	{
		restRotation = transform.localRotation;
		phase = Random.Range(0f, 2f * Mathf.PI);
		initialized = true;
	}

	void Update()
	{
		if (!initialized)
		{
			return;
		}
		float t = Time.time * speed + phase;
		transform.localRotation = restRotation * Quaternion.Euler(Mathf.Sin(t) * angle, 0f, Mathf.Sin(t * 0.7f) * angle);
	}
}
