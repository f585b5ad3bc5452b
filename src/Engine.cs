/*
 * Shakes the engine model and scales its exhaust particles by a strength value. Update wobbles the
 * local rotation around the rotation saved in Start. SetStrength squares its input before storing
 * it and sets each exhaust's maximum emission rate, so an input of 0.5 gives 0.25 of
 * maxExhaustRate.
 */
using UnityEngine;

public class Engine : MonoBehaviour {
    [SerializeField]
    private ParticleSystem[] exhausts;
    [SerializeField]
    private int maxExhaustRate;
    private Quaternion startRotation;
    private float strength = 0.0f;

	// Use this for initialization
	void Start () {
		startRotation = transform.localRotation;
	}
	
	// Update is called once per frame
	void Update () {
		
		// At strength 0 both axes swing ±1 degree, with a sine argument advancing 50 radians per
		// second. At strength 1 the frequency doubles and the swings grow to ±4 degrees about
		// forward and ±10 degrees about up.
		transform.localRotation = startRotation * Quaternion.Euler(
			Vector3.forward * Mathf.Sin(Time.time *
			 (50.0f + strength * 50.0f)) * (1.0f + strength * 3.0f) +
            Vector3.up * Mathf.Sin(Time.time *
             (50.0f + strength * 50.0f)) * (1.0f + strength * 9.0f));
    }

    public void SetStrength (float strength) {
        strength *= strength;
        this.strength = strength;
        foreach (ParticleSystem e in exhausts) {
            var emission = e.emission;
            var rate = emission.rate;
            rate.constantMax =
                Mathf.LerpUnclamped(0.0f, maxExhaustRate, strength);
            emission.rate = rate;
        }
    }
}
