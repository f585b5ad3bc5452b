using UnityEngine;

/// <summary>
/// The visible and audible effect of a power-up on the car (rocket flames, magnet glow), switched on
/// and off as the power-up starts and ends.
/// </summary>
public class RocketEffects : MonoBehaviour
{
	[SerializeField]
	private GameObject[] effectObjects;

	[SerializeField]
	private ParticleSystem[] particles;

	[SerializeField]
	private AudioSource sound;

	public void StartEffect()
	{
		foreach (GameObject go in effectObjects)
		{
			go.SetActive(true);
		}
		foreach (ParticleSystem ps in particles)
		{
			ps.Play();
		}
		if (sound != null)
		{
			sound.Play();
		}
	}

	public void StopEffect()
	{
		foreach (GameObject go in effectObjects)
		{
			go.SetActive(false);
		}
		foreach (ParticleSystem ps in particles)
		{
			ps.Stop();
		}
		if (sound != null)
		{
			sound.Stop();
		}
	}
}
