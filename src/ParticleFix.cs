/*
 * Wraps one ParticleSystem. Play advances the simulation by a short interval before the first
 * play, or before every play when clearOnEveryPlay is set. Every call does nothing when no system
 * is assigned.
 */
using UnityEngine;

public class ParticleFix : MonoBehaviour
{
	[SerializeField]
	private ParticleSystem particleSystem;

	[SerializeField]
	private bool playOnAwake;

	[SerializeField]
	private bool clearOnEveryPlay;

	private const float smallInterval = 0.005f;
	private bool firstPlay = true;

	private void Awake()
	{
		if (particleSystem != null)
		{
			if (playOnAwake)
			{
				Play ();
			}
		}
	}

	public void Play(bool withChildren = true)
	{
		if (particleSystem != null)
		{
			if (firstPlay || clearOnEveryPlay)
			{
				particleSystem.Simulate (smallInterval);
			}
			particleSystem.Play (withChildren);
			firstPlay = false;
		}
	}

	public void Stop(bool withChildren = true)
	{
		if (particleSystem != null)
		{
			particleSystem.Stop (withChildren);
		}
	}

	public bool IsPlaying()
	{
		if (particleSystem != null)
		{
			return particleSystem.isPlaying;
		}
		return false;
	}
}
