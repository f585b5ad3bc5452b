/*
 * Turns on a smoke particle object and plays this object's audio source.
 */
using UnityEngine;

public class CrateSmoke : MonoBehaviour {

    [SerializeField]
    GameObject particleSystem;

    public void smokeOn()
    {
        particleSystem.SetActive(true);
    }

    void soundOn()
    {
        AudioSource source = GetComponent<AudioSource>();
        source.Play();
    }
}
