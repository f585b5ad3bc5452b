using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Sets up a run when the Gameplay scene starts (the track settings and first nodes, the car, the
/// camera and the music) and handles pause, continue and play again. Awake stores this as the
/// static instance.
/// </summary>
public class GameController : MonoBehaviour
{
	[SerializeField]
	private TrackNode firstNode;

	[SerializeField]
	private int nodesAhead = 5;

	[SerializeField]
	private CameraFollow cameraFollow;

	// Track settings, copied into TrackNode's statics at the start of each run.
	[SerializeField]
	private float nodeSpacing = 30f;
	[SerializeField]
	private float width = 30f;
	[SerializeField]
	private int segmentDivisions = 12;
	[SerializeField]
	private int contourDivisions = 10;
	[SerializeField]
	private float maxLocalPitch = 0f;
	[SerializeField]
	private float maxGlobalPitch = 0f;
	[SerializeField]
	private float maxLocalYaw = 3f;
	[SerializeField]
	private AnimationCurve mainContour;
	[SerializeField]
	private float maxRoll = 2f;
	[SerializeField]
	private float maxHeight = 0.5f;

	public static bool paused;
	public static GameState gameState = GameState.PLAY;

	private static GameController instance;

	private Car car;

	public static GameController Instance()
	{
		return instance;
	}

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		// Statics outlive the scene: a run starts unpaused whatever the last one left.
		Unpause();

		TrackNode.nodeSpacing = nodeSpacing;
		TrackNode.width = width;
		TrackNode.segmentDivisions = segmentDivisions;
		TrackNode.contourDivisions = contourDivisions;
		TrackNode.maxLocalPitch = maxLocalPitch;
		TrackNode.maxGlobalPitch = maxGlobalPitch;
		TrackNode.maxLocalYaw = maxLocalYaw;
		TrackNode.mainContour = mainContour;
		TrackNode.maxRoll = maxRoll;
		TrackNode.maxHeight = maxHeight;

		TrackNode.ResetTrackNodes();
		TrackNode.AddTrackNode(firstNode);
		TrackNode node = firstNode;
		for (int i = 0; i < nodesAhead; i++)
		{
			node = node.CreateNext();
		}

		GameData.ResetGamePlayData();
		MissionsManager.Instance().SetupRun(null);

		car = Car.Load(GameData.selectedVehicle);
		car.transform.position = firstNode.transform.position + firstNode.transform.up * car.verticalOffset;
		car.transform.rotation = firstNode.transform.rotation;

		// CharacterSplatRig copies the selected character at death: its asset when Resources gave
		// one, else the PrefabDirectory's copy, kept out of sight under an inactive holder (a copy
		// of it is made active again).
		LoadedObject character = LoadedObject.Create("Prefabs/Characters", GameData.selectedCharacter);
		if (character.prefab != null)
		{
			GameData.tornadoCharacter = character.prefab;
			Destroy(character.gameObject);
		}
		else
		{
			GameObject holder = new GameObject("TornadoCharacter");
			holder.SetActive(false);
			character.transform.SetParent(holder.transform, false);
			GameData.tornadoCharacter = character;
		}

		cameraFollow.SetFollowObject(car.transform);

		MusicManager.Instance().PlayTrack(MusicManager.MusicTrack.GAMEPLAY);
	}

	public static void Pause()
	{
		paused = true;
		gameState = GameState.PAUSE;
		Time.timeScale = 0f;
	}

	public static void Unpause()
	{
		paused = false;
		gameState = GameState.PLAY;
		Time.timeScale = 1f;
	}

	public static void TogglePause()
	{
		if (paused)
		{
			Unpause();
		}
		else
		{
			Pause();
		}
	}

	/// <summary>
	/// Revives the car where it died (the continue menu, for keys or an ad).
	/// </summary>
	public void Continue()
	{
		car.Continue();
	}

	/// <summary>
	/// Play again: a new run in a freshly loaded Gameplay scene.
	/// </summary>
	public void Reset()
	{
		SceneManager.LoadScene("Gameplay");
	}
}
