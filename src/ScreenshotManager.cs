using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Captures the car at crashes for the death menu's polaroid, and at death puts the last
/// picture and the run's score on it. Awake stores this as the static instance.
/// </summary>
public class ScreenshotManager : MonoBehaviour
{
	[SerializeField]
	private Image polaroid;

	[SerializeField]
	private Text scoreText;

	[SerializeField]
	private Camera screenshotCamera;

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
	/// Captures count frames in a row (2 for a big crash); the last one is kept. The picture is
	/// taken through the screenshot camera, which CameraFollow keeps with the car, so the HUD and
	/// tutorials are not in it.
	/// </summary>
	public void TakeScreenshot(int count)
	{
		StartCoroutine(Capture(count));
	}

	private IEnumerator Capture(int count)
	{
		for (int i = 0; i < count; i++)
		{
			// One picture a frame, once the frame's scene is in place.
			yield return new WaitForEndOfFrame();
			if (screenshot != null)
			{
				Destroy(screenshot);
			}
			RenderTexture target = new RenderTexture(Screen.width, Screen.height, 24);
			screenshotCamera.targetTexture = target;
			screenshotCamera.Render();
			RenderTexture.active = target;
			screenshot = new Texture2D(Screen.width, Screen.height);
			screenshot.ReadPixels(new Rect(0f, 0f, Screen.width, Screen.height), 0, 0);
			screenshot.Apply();
			RenderTexture.active = null;
			screenshotCamera.targetTexture = null;
			Destroy(target);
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
