using System.Collections;
using UnityEngine;

/// <summary>
/// Runs a routine as a coroutine on a runner object of its own, so it goes on while the object that
/// asked for it is deactivated in its pool. The runner is a scene object: jobs end with the scene.
/// </summary>
public class Job
{
	private class JobRunner : MonoBehaviour
	{
	}

	private static JobRunner runner;

	private JobRunner owner;
	private Coroutine coroutine;

	public Job(IEnumerator routine, bool shouldStart)
	{
		if (shouldStart)
		{
			if (runner == null)
			{
				runner = new GameObject("Jobs").AddComponent<JobRunner>();
			}
			owner = runner;
			coroutine = owner.StartCoroutine(routine);
		}
	}

	public void Kill()
	{
		if (owner != null && coroutine != null)
		{
			owner.StopCoroutine(coroutine);
		}
		coroutine = null;
	}
}
