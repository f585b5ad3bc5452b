using UnityEngine;
using UnityEngine.UI;

public class MissionsList : MonoBehaviour
{
	// One line for each of the three active missions.
	[SerializeField]
	private Text[] missionTexts;
	[SerializeField]
	private Text multiplierText;

	public void OpenMenu()
	{
		for (int i = 0; i < missionTexts.Length; ++i)
		{
			missionTexts[i].text = MissionsManager.Instance().GetActiveMission(i).Stringify();
		}
		multiplierText.text = MissionsManager.multiplier.ToString() + "x";
	}
}
