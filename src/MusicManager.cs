/*
 * Plays one music track at a time through a single AudioSource, kept across scene loads with a
 * static instance. When something is audible and immediate is false, PlayTrack starts fadeOut,
 * which ramps the volume to zero and calls PlayTrack again; with the volume now zero, that call
 * takes the direct switch path. Each track plays the first clip of its array, and only GAMEPLAY
 * enables the low-pass filter, whose cutoff SetLowPassFilter sets. PlayStartTransition moves to
 * the transition only while the intro is current.
 */
using UnityEngine;

public class MusicManager : MonoBehaviour
{
    public enum MusicTrack { INTRO, INTRO_TRANSITION, GAMEPLAY, OUTRO, NONE };

    [SerializeField]
    private AudioSource audioSource;

    [SerializeField]
    private AudioClip[] introLoop;

    [SerializeField]
    private AudioClip[] introTransition;

    [SerializeField]
    private AudioClip[] gameplayLoop;

    [SerializeField]
    private AudioClip[] outro;

	[SerializeField]
	private AudioLowPassFilter lowPassFilter;
	
    private MusicTrack currentTrack = MusicTrack.NONE;

    /// <summary>
    /// Read from the inspector setting in Awake and restored on every track switch, undoing fades
    /// and the outro's lower volume.
    /// </summary>
    private float defaultVolume;

    private static MusicManager instance;

    private bool transitioning;

    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(this.gameObject);

        defaultVolume = audioSource.volume;
    }

    void Update()
    {
    }

    public static MusicManager Instance()
    {
        return instance;
    }

    /// <summary>
    /// Lerp clamps its fraction at 1, so the loop ends once fadeTime has passed: with fadeTime 2,
    /// the volume is half after 1 s and zero from 2 s on. Only gameplay keeps looping during the
    /// fade, so other clips stop at their end instead of restarting.
    /// </summary>
    private System.Collections.IEnumerator fadeOut(float fadeTime, MusicTrack track)
    {
        float startTime = Time.time;
        float startVolume = audioSource.volume;

        switch(currentTrack)
        {
            case MusicTrack.GAMEPLAY:
                audioSource.loop = true;
                break;
            default:
                audioSource.loop = false;
                break;
        }

        while(audioSource.volume > 0f)
        {
            yield return new WaitForEndOfFrame();

            audioSource.volume = Mathf.Lerp(startVolume, 0f, (Time.time - startTime) / fadeTime);
        }

        // Volume is zero now, so PlayTrack skips the fade check and switches directly.
        PlayTrack(track);
    }

    /// <summary>
    /// Has no effect unless the intro is current; with no clip loaded it switches at once.
    /// </summary>
    public void PlayStartTransition()
    {
        if(currentTrack == MusicTrack.INTRO)
        {
            if (audioSource.clip == null)
            {
                PlayTrack(MusicTrack.INTRO_TRANSITION, true);
                return;
            }
            float quarter = audioSource.clip.length / 16;
            float waitTime = audioSource.time - Mathf.Floor(audioSource.time / quarter)*quarter;

            waitTime = 0f;
            
            StartCoroutine(WaitThenPlayTrack(waitTime, MusicTrack.INTRO_TRANSITION, true));
        }
    }

    /// <summary>
    /// Rechecks the track after the wait, so a switch made during the delay cancels this one.
    /// </summary>
    private System.Collections.IEnumerator WaitThenPlayTrack(float waitTime, MusicTrack track, bool immediate)
    {
        yield return new WaitForSeconds(waitTime);

        if(currentTrack == MusicTrack.INTRO)
            PlayTrack(track, immediate);
    }

    public void PlayTrack(MusicTrack track, bool immediate = false)
    {
        if(!immediate && currentTrack != MusicTrack.NONE && audioSource.isPlaying && audioSource.volume > 0f)
        {
            float fadeTime = 0.25f;

            // The intro fades out over 2 s, every other track over 0.25 s.
            if(currentTrack == MusicTrack.INTRO)
                fadeTime = 2f;

            StartCoroutine(fadeOut(fadeTime, track));
            return;
        }

        // Volume and filter are reset first, so each case only sets what differs from the
        // defaults.
        audioSource.volume = defaultVolume;

		lowPassFilter.enabled = false;
		
        switch(track)
        {
            case MusicTrack.INTRO:
                audioSource.clip = introLoop[0];
                audioSource.loop = true;
                break;
            case MusicTrack.INTRO_TRANSITION:
                audioSource.clip = introTransition[0];
                audioSource.loop = false;
                break;
            case MusicTrack.GAMEPLAY:
                audioSource.clip = gameplayLoop[0];
                audioSource.loop = true;
				lowPassFilter.enabled = true;
                break;
            case MusicTrack.OUTRO:
                audioSource.clip = outro[0];
                audioSource.loop = false;
                // The outro plays at a fixed 0.4 rather than the default volume.
                audioSource.volume = 0.4f;
                break;
            // NONE, or any other value, stops playback and returns before the shared Play call.
            default:
                audioSource.clip = null;
                audioSource.loop = false;
                audioSource.Stop();
                audioSource.volume = 0f;
                currentTrack = MusicTrack.NONE;
                return;
        }

        audioSource.time = 0;
        audioSource.Play();
        currentTrack = track;
    }

    public void SetLowPassFilter(float t)
    {
		// Lerp clamps t to 0..1: 0 gives 6000 Hz, 1 gives 1000 Hz and 0.5 gives 3500 Hz.
		lowPassFilter.cutoffFrequency = Mathf.Lerp(6000,1000,t);
    }

    private string TrackName()
    {
        if (audioSource.clip == null)
            return "(no track)";

        return audioSource.clip.name;
    }

    /// <summary>
    /// Rotates the track's clip array one step left, so [A, B, C] becomes [B, C, A], and resumes
    /// the new first clip at the same fraction of its length plus 0.05 s. It acts only while the
    /// current clip is the array's first, and it changes the array in place.
    /// </summary>
    private void AlternateTrack()
    {
        AudioClip[] clips;

        switch (currentTrack)
        {
            case MusicTrack.INTRO:
                clips = introLoop;
                break;
            case MusicTrack.GAMEPLAY:
                clips = gameplayLoop;
                break;
            case MusicTrack.OUTRO:
                clips = outro;
                break;
            default:
                return;
        }

        if (audioSource.clip == clips[0])
        {
            float t = audioSource.time / audioSource.clip.length;

            AudioClip first = clips[0];
            for (int i = 1; i < clips.Length; ++i)
            {
                clips[i - 1] = clips[i];
            }
            clips[clips.Length - 1] = first;

            audioSource.clip = clips[0];
            audioSource.time = t * clips[0].length + 0.05f;
            audioSource.Play();
        }
    }
}
