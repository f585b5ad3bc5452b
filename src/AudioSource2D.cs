/*
 * Plays non-positional one-shot clips through a single AudioSource. The last instance to run Awake
 * becomes the target, and calls made before any Awake are ignored.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class AudioSource2D : MonoBehaviour
{
    [SerializeField]
    private AudioSource audioSource;

    private static AudioSource2D audioSource2D;

    void Awake()
    {
        audioSource2D = this;
    }

    public static void PlayClip(AudioClip clip, float volumeScale = 1f)
    {
        if (audioSource2D != null)
        {
            audioSource2D.audioSource.PlayOneShot(clip, volumeScale);
        }
    }
}
