using UnityEngine;

/// <summary>
/// The tornado's sound, and the music muffled, as strongly as the tornado is close: 0 far away, up
/// to 1.2 as it closes in, 5 at death.
/// </summary>
public class TornadoEffect : MonoBehaviour
{
	/// <summary>
	/// Scales the sound volume; Car lowers it for the outro.
	/// </summary>
	public static float volumePremultiply = 1f;

	[SerializeField]
	private AudioSource tornadoSound;

	private static TornadoEffect instance;

	public static TornadoEffect Instance()
	{
		return instance;
	}

	void Awake()
	{
		instance = this;
		// Statics outlive the scene, so a new run starts at full volume after the last outro.
		volumePremultiply = 1f;
	}

	public void SetStrength(float strength)
	{
		tornadoSound.volume = Mathf.Clamp01(strength * volumePremultiply);
		MusicManager.Instance().SetLowPassFilter(strength);
	}
}
