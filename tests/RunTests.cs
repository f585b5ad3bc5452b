/*
 * Drives the run through Run commands and frames, then checks what the player meets: the track and
 * car loading, steering and score, the tornado catching a crashed car, the jump mission, pause,
 * the first-run tutorials and the continue menu with its key and ad paths. RunTest gives each test
 * one entry point. StartRun sets the tutorial flags and presses play, and Place, LandsOnTheRoad,
 * Watch and Die then act on whichever car Car.Instance() returns at that moment. Private state is
 * named by string ("curNode", "dying", "distance", "hasRocket"), so these names must follow the
 * game's fields.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Helpers for the run's tests: a run started from the menus' play button, the track's own prefabs
/// placed ahead of the car as TrackNode places them, a mission to watch, a death by crashes.
/// </summary>
public abstract class RunTest : GameTest
{
	/// <summary>
	/// Each access calls Car.Instance() again rather than keeping a reference, so after a continue
	/// or reset the tests read the car that is current then.
	/// </summary>
	protected static Car car { get { return Car.Instance(); } }
	protected static Rigidbody body { get { return car.GetComponent<Rigidbody>(); } }
	protected static AudioSource music { get { return MusicManager.Instance().GetComponent<AudioSource>(); } }

	/// <summary>The play button, with the first-run tutorials marked done unless the test wants them.</summary>
	protected void StartRun(bool tutorialsDone = true, float wait = 2f)
	{
		// With these three keys unset the tutorials stop time (timeScale 0, as the tutorial test
		// shows), and every later wait would pass with the run frozen.
		if (tutorialsDone)
			foreach (var key in new[] { "hasDoneTutorial", "hasDoneTornadoTutorial", "hasDoneMissionsTutorial" })
				PlayerPrefs.SetInt(key, 1);
		// The wait lets the run get going before the test looks; the score test passes 6 s so the
		// car has covered some distance.
		Run("click MenusManager.OnPlay", Wait(wait));
	}

	/// <summary>
	/// The invariant culture keeps the decimal point a dot in any locale, so 2.5 becomes "wait 2.5"
	/// and never "wait 2,5".
	/// </summary>
	protected static string Wait(float seconds) { return "wait " + seconds.ToString(CultureInfo.InvariantCulture); }

	/// <summary>The prefab a track node holds in that field, made as TrackNode makes it (pooled or instantiated,
	/// under the node it stands on) `ahead` metres down the track and `side` metres right of the car, 5 m up.</summary>
	protected GameObject Place(string field, float ahead, float side = 0f, int index = 0)
	{
		// Cross(up, forward) is the track's right: for forward (0,0,1) it gives (1,0,0). So ahead
		// 20 and side 2 give the car's position plus (2, 5, 20).
		var position = car.transform.position + TrackNode.forward * ahead + Vector3.Cross(Vector3.up, TrackNode.forward) * side + Vector3.up * 5f;
		// Of the nodes that have a next node, taken in number order, the last one whose forward
		// half-space holds the point is the node the point lies past. Last throws when no node
		// qualifies.
		var node = Object.FindObjectsOfType<TrackNode>().Where(n => n.nextNode != null).OrderBy(n => n.number)
			.Last(n => Vector3.Dot(position - n.transform.position, n.transform.forward) >= 0f);
		var value = Field<object>(node, field);
		// The field may hold an array (index picks one), a GameObject, or a component whose
		// GameObject is used.
		var prefab = value is GameObject[] list ? list[index] : value as GameObject ?? ((Component)value).gameObject;
		var rotation = Quaternion.LookRotation(TrackNode.forward);
		// Prefabs carrying PooledPrefab come from the object pool; others are instantiated.
		var g = prefab.GetComponent<PooledPrefab>() != null ? ObjectPoolManager.CreatePooled(prefab, position, rotation) : Object.Instantiate(prefab, position, rotation);
		g.transform.SetParent(node.transform);
		var animal = g.GetComponent<Animal>();
		// An animal is told which node made it, as it would be if the track had spawned it.
		if (animal != null) animal.creatorNode = node;
		return g;
	}

	/// <summary>Runs frames, up to that long, until the car stands on the road: a wheel on the ground and the body
	/// about its resting height above the track's middle.</summary>
	protected static bool LandsOnTheRoad(float seconds = 3f)
	{
		// Time advances by one Host.Step per frame, so with a step of 0.02 s the default 3 s
		// allows 150 frames. The check runs before each frame, so a car already on the road
		// returns true without a frame being run.
		for (float t = 0f; t < seconds; t += Host.Step)
		{
			var node = Field<TrackNode>(car, "curNode");
			// The car's progress along its current node gives the matching point on the spline,
			// which is the track's middle under the car; the out parameter may move on to the next
			// node.
			var track = node.GetPointOnSpline(node.GetProgressAlong(car.transform.position), out node);
			// Both must hold: at least one wheel grounded and the body less than 4 m above that
			// point. A grounded wheel alone could mean the car is resting on something placed
			// above the track.
			if (car.GetComponentsInChildren<WheelCollider>().Any(w => w.isGrounded) && car.transform.position.y - track.y < 4f) return true;
			Host.Frame();
		}
		return false;
	}

	/// <summary>Puts a mission of that goal in the first slot, to see it advance.</summary>
	protected static MissionsManager.Mission Watch(MissionGoal goal)
	{
		// GLOBAL scope with no modifier and an amount of 100 leaves room to count without
		// completing, and the progress stays across SetupRun, which restarts only RUN missions.
		var mission = new MissionsManager.Mission(goal, MissionScope.GLOBAL, MissionModifier.NONE, 100);
		// The mission replaces the one in slot 0 of the manager's own array, so progress the game
		// reports reaches this object.
		Field<MissionsManager.Mission[]>(MissionsManager.Instance(), "activeMissions")[0] = mission;
		return mission;
	}

	/// <summary>Full-stop crashes until the tornado has caught the car (a shield picked up on the way only
	/// delays it), then a second of the death sequence.</summary>
	protected void Die()
	{
		// Each pass checks dying first, then crashes and waits 0.1 s; at most 150 passes gives the
		// tornado about 15 s to arrive.
		for (int i = 0; i < 150 && !Field<bool>(car, "dying"); i++) Run("click Car.Slow 1", "wait 0.1");
		Run("wait 1");
	}
}

public class RunTests : RunTest
{
	[Fact]
	public void PlayLoadsTheRunWithItsTrackAndCar()
	{
		// Play is pressed directly, without StartRun, so the chosen character is the only setting
		// changed.
		GameData.selectedCharacter = "character_cowgirl";
		Run("click MenusManager.OnPlay", "wait 1");
		// Node numbers 0 to 5 must all be among the live nodes; null entries in the node list are
		// skipped.
		Assert.Subset(TrackNode.TrackNodes().Where(n => n != null).Select(n => n.number).ToHashSet(), Enumerable.Range(0, 6).ToHashSet());
		Assert.Equal("vehicle_truck", car.GetComponent<LoadedObject>().Id());
		Assert.Equal("character_cowgirl", car.GetComponentsInChildren<Character>().Single().GetComponent<LoadedObject>().Id());
		Assert.InRange(car.transform.position.x, -0.5f, 0.5f);
		// The x check keeps the car on the track's middle line.
		Assert.InRange(car.transform.position.y, 2f, 3f);   // placed 3 above the first node, come down onto its wheels
		Assert.True(LandsOnTheRoad(0.5f));
		// By this point the car has driven more than 10 m down the track.
		Assert.True(car.transform.position.z > 10f);
		Assert.Same(car.transform, Field<Transform>(Find<CameraFollow>(), "objectToFollow"));
		Assert.Equal("character_cowgirl", ((LoadedObject)GameData.tornadoCharacter).Id());   // the copy the death scene takes
		NoScriptErrors();
	}

	[Fact]
	public void DrivingSteersTheCarAndRaisesTheHudScore()
	{
		StartRun();
		int score = int.Parse(Shown("ScoreText"));
		var right = Vector3.Cross(Vector3.up, TrackNode.forward);
		var wheels = car.GetComponentsInChildren<WheelModel>();
		// Each wheel's screech source is read before steering, so the asserts see the same sources
		// across frames.
		var screeches = wheels.Select(w => Field<AudioSource>(w, "tireScreech")).ToArray();
		Assert.DoesNotContain(screeches, s => s.isPlaying);
		bool screeched = false;
		Host.HoldKey(KeyCode.LeftArrow, true);
		// The screech is OR-ed in frame by frame because it may stop before the 30 frames end.
		for (int i = 0; i < 30; i++) { Host.Frame(); screeched |= screeches.Any(s => s.isPlaying); }
		Host.HoldKey(KeyCode.LeftArrow, false);
		// A velocity component below -1 along right means the car is moving left.
		Assert.True(Vector3.Dot(body.velocity, right) < -1f);
		Assert.True(screeched);   // the tires slide in a hard turn
		Assert.Contains(wheels, w => Quaternion.Angle(w.transform.rotation, car.transform.rotation) > 10f);   // the front wheels turned with the steering
		Run("hold RightArrow 1");
		Assert.True(Vector3.Dot(body.velocity, right) > 1f);
		Run("wait 1");
		// Holding right for 1 s and waiting 1 s more must add more than 20 points to the shown
		// score.
		Assert.True(int.Parse(Shown("ScoreText")) > score + 20);
		NoScriptErrors();
	}

	[Fact]
	public void TheScoreIsDistanceTimesTheMultiplierAndTopSpeedRampsWithDistance()
	{
		// Set before play so the run starts at 3x.
		MissionsManager.multiplier = 3;
		StartRun(wait: 6f);
		float distance = Field<float>(car, "distance");
		// The score is the truncated product of multiplier and distance, with one point of slack:
		// at distance 40.5, 3 × 40.5 = 121.5, so 120 and 121 both pass.
		Assert.InRange(GameData.gamePlayScore, (int)(3f * distance) - 1, (int)(3f * distance));
		Assert.Equal("3x", Shown("MultiplierText"));
		// Lerp clamps its fraction to 0..1, so top speed is 15 up to 50 m, 16.5 at 275 m and 18
		// from 500 m on; compared to three decimals.
		Assert.Equal(Mathf.Lerp(15f, 18f, (distance - 50f) / 450f), Field<float>(car, "maxSpeed"), 3);
	}

	[Fact]
	public void TheTornadoCatchesTheCrashedCarAndTheContinueMenuShows()
	{
		GameData.selectedCharacter = "character_granny";
		StartRun();
		Die();
		Assert.True(Field<bool>(car, "dying"));
		Assert.False(CameraFollow.locked);
		Assert.NotNull(Find<DeathScene>());
		// The screenshot's score text shows the run's score.
		Assert.Equal(GameData.gamePlayScore.ToString(), Field<Text>(ScreenshotManager.Instance(), "scoreText").text);
		// The continue menu appears only after the character is parented to the camera.
		Assert.Null(Find<ContinueMenu>());
		Run("click DeathScene.ParentCharacterToCamera");
		// Three keys, and the first continue costs one.
		Assert.Equal("3", Shown("KeyCount"));
		Assert.Equal("1", Shown("KeyCost"));
		Assert.Equal("Granny", Shown("CharacterModel"));
		Assert.Null(music.clip);
		NoScriptErrors();
	}

	[Fact]
	public void TimeInTheAirCountsForTheJumpMissionUntilTheCarLandsOnTheRoad()
	{
		StartRun();
		var mission = Watch(MissionGoal.JUMP);
		// The car must be on the road first, so the jump starts from the ground.
		Assert.True(LandsOnTheRoad());
		float takeOff = Field<float>(car, "distance");
		// Lifting the car 3 m puts all its wheels in the air without a ramp.
		car.transform.position += Vector3.up * 3f;
		Run("wait 0.3");
		Assert.DoesNotContain(car.GetComponentsInChildren<WheelCollider>(), w => w.isGrounded);
		Assert.True(mission.goalProgress > 0);
		Assert.True(LandsOnTheRoad());
		float flown = Field<float>(car, "distance") - takeOff;
		Run("wait 0.1");
		// Progress is counted in whole units, so it may fall short of the distance flown: with
		// 12.6 m flown, 9.6 to 12.6 pass.
		Assert.InRange(mission.goalProgress, flown - 3f, flown);   // the distance in the air, in whole units
		NoScriptErrors();
	}

	[Fact]
	public void PauseStopsTheRunAndListsTheMissions()
	{
		StartRun();
		Run("click PauseButton.OnPressed");
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(MissionsManager.Instance().GetActiveMission(0).Stringify().Trim(), Shown("Mission1"));
		// No mission set has been completed yet, so the multiplier reads 1x.
		Assert.Equal("1x", Shown("Multiplier"));
		var position = car.transform.position;
		Run("wait 1");
		// With time stopped, a second of waiting leaves the car exactly where it was.
		Assert.Equal(position, car.transform.position);
		Run("click PauseButton.OnPressed", "wait 0.5");
		Assert.Equal(1f, Time.timeScale);
		Assert.Null(Shown("Mission1"));
		Assert.NotEqual(position, car.transform.position);
	}

	[Fact]
	public void TheFirstRunTutorialsPauseTheGameOnceEachAndAreSaved()
	{
		// The tutorial flags stay unset, and 3 s gives the first tutorial time to stop the game.
		StartRun(false, 3f);
		Assert.Equal(0f, Time.timeScale);
		Run("wait 0.2", "click PlayerHud.AdvanceTutorialViaButton", "wait 0.1");
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(1, PlayerPrefs.GetInt("hasDoneTutorial"));
		// A crash brings up the tornado tutorial, which stops time again.
		Run("click Car.Slow 0.1");
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal("Crashes will slow you down. / Don't let the tornado catch up!", Shown("TutorialText"));
		// That tutorial resumes on its own after about 4 s and saves its flag.
		Run("wait 4.1");
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(1, PlayerPrefs.GetInt("hasDoneTornadoTutorial"));
		// The missions tutorial shows only on the following run, after a reset.
		Run("click GameController.Reset", "wait 3");
		Assert.Equal("Press to see Missions List", Shown("TutorialText"));
		Run("wait 0.2", "click PauseButton.OnPressed");
		Assert.NotNull(Shown("Mission1"));
		// Closing the mission list leaves time stopped until that tutorial's own delay has passed.
		Run("wait 0.2", "click PauseButton.OnPressed");
		Assert.Null(Shown("Mission1"));
		Assert.Equal(0f, Time.timeScale);
		Run("wait 5.1");
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(1, PlayerPrefs.GetInt("hasDoneMissionsTutorial"));
		// With all three flags saved, a new run starts with nothing stopping time.
		Run("click GameController.Reset", "wait 3");
		Assert.Equal(1f, Time.timeScale);
		NoScriptErrors();
	}

	[Fact]
	public void AKeyContinueRevivesTheCarWithARocket()
	{
		StartRun();
		Die();
		Run("click DeathScene.ParentCharacterToCamera", "click ContinueMenu.KeyContinuePressed", "wait 0.5");
		// The continue cost one of three keys.
		Assert.Equal(2, GameData.keyCount);
		Assert.False(Field<bool>(car, "dying"));
		Assert.True(Field<bool>(car, "hasRocket"));
		Assert.True(CameraFollow.locked);
		Assert.Null(Find<ContinueMenu>());
		Assert.Null(Find<DeathScene>());
		Assert.Equal("GameplayLoop", music.clip.name);
		// After 6 s the rocket is spent and the car must come back down onto the road.
		Run("wait 6");
		Assert.False(Field<bool>(car, "hasRocket"));
		Assert.True(LandsOnTheRoad());
		NoScriptErrors();
	}

	[Fact]
	public void WithNoAdLoadedEachContinueDoublesTheKeyCost()
	{
		// With no ad loaded, the video button stays hidden and only keys can continue.
		AdsStandIn.Ready = false;
		StartRun();
		foreach (var cost in new[] { "1", "2" })
		{
			Die();
			Run("click DeathScene.ParentCharacterToCamera");
			Assert.False(Field<Button>(Find<ContinueMenu>(), "vidButton").gameObject.activeSelf);
			Assert.Equal(cost, Shown("KeyCost"));
			// The 7 s wait outlasts the rocket, so the next Die starts from a car driving again.
			Run("click ContinueMenu.KeyContinuePressed", "wait 7");
		}
		// The costs 1 and 2 used all three keys.
		Assert.Equal(0, GameData.keyCount);
		Die();
		Run("click DeathScene.ParentCharacterToCamera", "click ContinueMenu.KeyContinuePressed");
		// The third continue would cost 4 keys; with none left the car stays dying and the count
		// stays at 2.
		Assert.Equal("4", Shown("KeyCost"));
		Assert.True(Field<bool>(car, "dying"));
		Assert.Equal(2, GameData.continuesUsed);
	}

	[Fact]
	public void ARewardedAdContinuesForFreeOnlyAfterTheFirstDeath()
	{
		StartRun();
		Die();
		Run("click DeathScene.ParentCharacterToCamera");
		var menu = Find<ContinueMenu>();
		Assert.True(Field<Button>(menu, "vidButton").gameObject.activeSelf);
		Run("click ContinueMenu.RewardedAdPressed", "wait 0.1");
		Assert.False(Field<bool>(car, "dying"));
		// The ad continue costs no key, yet it counts as a continue: the next key cost is 2 and
		// the ad is not offered again.
		Assert.Equal(3, GameData.keyCount);
		Run("wait 7");
		Die();
		Run("click DeathScene.ParentCharacterToCamera");
		Assert.False(Field<Button>(menu, "vidButton").gameObject.activeSelf);
		Assert.Equal("2", Shown("KeyCost"));
	}

	[Fact]
	public void TheCountdownRunsOutAndALateContinueDoesNothing()
	{
		StartRun();
		Die();
		Run("click DeathScene.ParentCharacterToCamera", "wait 3.2");
		var meter = Field<Image>(Find<ContinueMenu>(), "meter");
		// Past 3.2 s of the countdown the meter is about half full, to one decimal.
		Assert.Equal(0.5f, meter.fillAmount, 1);
		Run("wait 2.6", "click ContinueMenu.KeyContinuePressed");
		// At about 5.8 s the countdown has run out, and a key continue takes no key.
		Assert.Equal(3, GameData.keyCount);
		Run("click ContinueMenu.RewardedAdPressed", "wait 0.1");
		Assert.Equal(0f, meter.fillAmount, 1);
		Assert.True(Field<bool>(car, "dying"));
		// Once opened, the death menu is found within 3.1 s.
		Run("click ContinueMenu.OpenDeathMenu", "wait 3.1");
		Assert.NotNull(Find<DeathMenu>());
	}
}
