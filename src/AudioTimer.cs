/*
 * Pulses speakers and plays particle bursts in time with the audio by comparing audioSource.time
 * with eight evenly spaced beat times.
 */
using UnityEngine;

public class AudioTimer : MonoBehaviour
{
    [SerializeField]
    private AudioSource audioSource;

    [SerializeField]
    private Transform[] speakerTransforms;

    [SerializeField]
    private ParticleSystem[] particleSystems;

    private float[] bangs;

    private int nextBangInd;

    void Start()
    {
        bangs = new float[8];
        for (int i = 0; i < bangs.Length; i++)
        {
            // Beat i is at i / 8 × 10.112 s, so beat 1 is at 1.264 s.
            bangs[i] = i / (float)bangs.Length * 10.112f;
        }
    }
    void Update()
    {
        if (audioSource.time >= bangs[nextBangInd])
        {
            // A beat fires only before the next one is due. The last beat's successor wraps to 0,
            // so the last beat fires whenever it is reached.
            if (audioSource.time < bangs[(nextBangInd + 1) % bangs.Length] || nextBangInd == bangs.Length - 1)
            {
                foreach (var speakerTransform in speakerTransforms)
                {
                    speakerTransform.localScale = Vector3.one * 1.5f;
                }

                foreach (var particleSystem in particleSystems)
                {
                    particleSystem.Play();
                }

                nextBangInd = (nextBangInd + 1) % bangs.Length;
            }
        }
    }
}
