using UnityEngine;

public class PauseButton : MonoBehaviour
{
	[SerializeField]
	private GameObject pausePanel;

	// The missions list has to turn on to create the data
	[SerializeField]
	private MissionsList missionsList;

	public void OnPressed()
	{
		// 0 means no tutorial is running, 1 means the tutorial has just passed its done button,
		// anything else means the tutorial is still mid-sequence.
		switch (PlayerHud.Instance ().AdvanceMissionsTutorialViaButton ()) {
		case 0:
			GameController.TogglePause ();
			if (GameController.paused) {
				pausePanel.SetActive (true);
				missionsList.OpenMenu ();
			} else {
				pausePanel.SetActive (false);
			}
			break;
		// The game is already paused by the tutorial, so only the panel is toggled, not the pause
		// state.
		case 1:
			// Player is pausing AFTER the done button
			if (pausePanel.activeSelf) {
				pausePanel.SetActive (false);
			} else {
				pausePanel.SetActive (true);
				missionsList.OpenMenu ();
			}
			break;
		default:
			// Ignore the press because we're still in the middle of the mission tutorial sequence
			break;
		}
	}
}
