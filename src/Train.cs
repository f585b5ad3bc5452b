using UnityEngine;

/// <summary>
/// A train crossing the track, moving along its forward. Its cars are obstacles below it.
/// </summary>
public class Train : MonoBehaviour
{
	[SerializeField]
	private float speed = 15f;

	[SerializeField]
	private AudioSource horn;

	/// <summary>
	/// Wide crossings get a train that sounds its horn.
	/// </summary>
	public void EnableHorn()
	{
		horn.Play();
	}

	void Update()
	{
		transform.position += transform.forward * speed * Time.deltaTime;
	}
}
