using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Captures the game view at crashes for the death menu's polaroid, and at death puts the last
/// picture and the run's score on it. Awake stores this as the static instance.
/// </summary>
public class ScreenshotManager : MonoBehaviour
{
	[SerializeField]
	private Image polaroid;

	[SerializeField]
	private Text scoreText;

	private static ScreenshotManager instance;

	private Texture2D screenshot;

	public static ScreenshotManager Instance()
	{
		return instance;
	}

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Captures count frames in a row (2 for a big crash); the last one is kept.
	/// </summary>
	public void TakeScreenshot(int count)
	{
		StartCoroutine(Capture(count));
	}

	private IEnumerator Capture(int count)
	{
		for (int i = 0; i < count; i++)
		{
			// The game view can only be read once the frame has been drawn.
			yield return new WaitForEndOfFrame();
			if (screenshot != null)
			{
				Destroy(screenshot);
			}
			screenshot = ScreenCapture.CaptureScreenshotAsTexture();
		}
	}

	public void RenderScore()
	{
		if (screenshot != null)
		{
			polaroid.sprite = Sprite.Create(screenshot, new Rect(0f, 0f, screenshot.width, screenshot.height), new Vector2(0.5f, 0.5f));
		}
		scoreText.text = GameData.gamePlayScore.ToString();
	}
}
