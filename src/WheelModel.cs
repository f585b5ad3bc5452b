using UnityEngine;

/// <summary>
/// A car's wheel; its screech sound is turned off while the car dies and on again after a continue.
/// </summary>
public class WheelModel : MonoBehaviour
{
	[SerializeField]
	private AudioSource tireScreech;

	public void EnableTireScreeches()
	{
		tireScreech.mute = false;
	}

	public void DisableTireScreeches()
	{
		tireScreech.mute = true;
	}
}
