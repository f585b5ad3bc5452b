/*
 * The first collision with a Player-layer object plays the impact clip once and flings the door
 * along the parent Barn's forward at speed 50.
 */
using UnityEngine;

public class BarnDoor : MonoBehaviour {
	[SerializeField] AudioClip impactSound;
	bool bashed;

	private void OnCollisionEnter(Collision other) {
		if(!bashed && other.gameObject.layer == LayerMask.NameToLayer("Player")) {
			AudioSource2D.PlayClip(impactSound, 1f);
			GetComponent<Rigidbody>().velocity = GetComponentInParent<Barn>().transform.forward * 50f;
			bashed = true;
		}
	}
}
