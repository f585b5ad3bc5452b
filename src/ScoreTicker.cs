using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a score as a whole number (TestSphere's debug display).
/// </summary>
public class ScoreTicker : MonoBehaviour
{
	[SerializeField]
	private Text scoreText;

	public void SetScore(float score)
	{
		scoreText.text = Mathf.FloorToInt(score).ToString();
	}
}
