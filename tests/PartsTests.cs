using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The small parts, each through its own component on the object the game has it on (the
/// vehicle, a track piece, the camera, the prize crate), or on a small object built after launch.</summary>
public class PartsTests : RunTest
{
	static T Make<T>(Vector3 position = default) where T : Component
	{
		var g = new GameObject(typeof(T).Name);
		g.transform.position = position;
		return typeof(T) == typeof(Transform) ? g.GetComponent<T>() : g.AddComponent<T>();
	}

	static AudioClip Clip(float seconds) { return AudioClip.Create("clip", (int)(44100 * seconds), 1, 44100, false); }

	static void Near(Vector3 expected, Vector3 actual) { Assert.True(Vector3.Distance(expected, actual) < 0.01f, expected + " != " + actual); }

	[Fact]
	public void LerperMovesThenTurnsAndCallsBackOnceBothArrive()
	{
		var lerper = Make<Lerper>();   // 5 units and 45 degrees a second
		int done = 0;
		lerper.Setup(new Vector3(0, 0, 5), Quaternion.Euler(0, 90, 0), () => done++);
		lerper.Lerp();
		Run("wait 0.5");
		Assert.InRange(lerper.transform.position.z, 2f, 3f);
		Assert.Equal(Quaternion.identity, lerper.transform.rotation);   // turning starts at 0.6 s
		Run("wait 2");
		Assert.Equal(0, done);
		Run("wait 0.5");
		Assert.Equal(1, done);
		Near(new Vector3(0, 0, 5), lerper.transform.position);
		Near(Vector3.right, lerper.transform.forward);
	}

	/// <summary>How far inside the plane the point is (negative: outside).</summary>
	static float Inside(Plane plane, Vector3 point)
	{
		plane.Raycast(new Ray(point, plane.normal), out float enter);
		return -enter;
	}

	[Fact]
	public void PointAtFacesItsTargetAndTheCameraIsHeldInsideTheTrackThenEasesHome()
	{
		var target = Make<Transform>(new Vector3(10, 0, 0));
		var pointer = Make<PointAt>().Set("targetTransform", target).Set("upReference", Make<Transform>());
		Run("wait 0.1");
		Near(Vector3.right, pointer.transform.forward);

		StartRun();
		var camera = Find<KeepInside>().transform;   // the main camera, below the rig that follows the car
		camera.localPosition = new Vector3(1, 0, 0);
		Run("wait 0.25");
		Near(new Vector3(0.5f, 0, 0), camera.localPosition);   // 2 units a second back to where it started
		Run("hold LeftArrow 3");   // the car and the rig past the middle 60% of the track
		Assert.True(Inside(CameraFollow.leftPlane, camera.parent.position) < -1f);
		Assert.InRange(Inside(CameraFollow.leftPlane, camera.position), -0.01f, 0.01f);
	}

	[Fact]
	public void BridgePiecesFitTheirSpanAndTheWallItsBox()
	{
		var piece = Make<BridgeComponent>();
		piece.transform.SetParent(Make<Transform>());
		var end = Make<Transform>(new Vector3(0, 0, 2));
		end.SetParent(piece.transform);
		piece.Set("endTransform", end).Set("subdivide", 2);
		piece.Fit(Vector3.zero, new Vector3(0, 0, 10));
		// Split in two halves: each stretched from 2 to 5 long, its end marker on the other end of its half.
		var pieces = piece.transform.parent.GetComponentsInChildren<BridgeComponent>();
		Assert.Equal(2, pieces.Length);
		Near(new Vector3(0, 0, 5), pieces[0].transform.position);
		Near(Vector3.zero, pieces[0].transform.GetChild(0).position);
		Near(new Vector3(0, 0, 10), pieces[1].transform.position);
		Near(new Vector3(0, 0, 5), pieces[1].transform.GetChild(0).position);
		Assert.All(pieces, p => Assert.Equal(2.5f, p.transform.localScale.z, 3));

		var wall = Make<InvisibleWall>();
		wall.Fit(new Vector3(1, 2, 3), Vector3.right, Vector3.up, 0.5f, 4, 10);
		Near(new Vector3(1, 2, 3), wall.transform.position);
		Near(Vector3.right, wall.transform.forward);
		Near(new Vector3(4, 10, 0.5f), wall.transform.localScale);
	}

	[Fact]
	public void BridgeBumpsSoundAtMostEveryFiveUnits()
	{
		var bridge = Make<Bridge>().Set("bumpSounds", new[] { Clip(0.1f) });
		var speaker = Find<AudioSource2D>().GetComponent<AudioSource>();
		bool Bump(float z) { Run("wait 0.2"); bridge.Bump(new Vector3(0, 0, z)); return speaker.isPlaying; }
		Assert.True(Bump(0));
		Assert.False(Bump(4));
		Assert.True(Bump(6));
	}

	[Fact]
	public void TheCarsDoorsKnockAtTheirLimitsTheReversedOneWithTheOtherClip()
	{
		StartRun();
		var doors = car.GetComponentsInChildren<CarDoor>();
		var sounds = doors.Select(d => d.GetComponent<AudioSource>()).ToArray();
		Assert.Equal(2, doors.Length);
		Assert.DoesNotContain(sounds, s => s.isPlaying);   // at rest while the car drives
		foreach (var door in doors)
		{
			// Swung 30 degrees out, then slammed onto its lower limit within one step.
			door.transform.localRotation = Quaternion.AngleAxis(30f, Vector3.right);
			Run("wait 0.02");
			door.transform.localRotation = Quaternion.identity;
			Run("wait 0.04");
		}
		Assert.All(sounds, s => Assert.True(s.isPlaying));
		Assert.Equal(new[] { "minLimitSound", "maxLimitSound" }, sounds.Select(s => s.clip.name));   // the right door is reversed
	}

	[Fact]
	public void AudioTimerBeatsEightTimesPerTenSeconds()
	{
		var music = Make<AudioSource>();
		music.clip = Clip(12);
		music.Play();
		var speaker = Make<Transform>();
		var particles = Make<ParticleSystem>();
		Make<AudioTimer>().Set("audioSource", music).Set("speakerTransforms", new[] { speaker }).Set("particleSystems", new[] { particles });
		Run("wait 0.1");
		Assert.Equal(1.5f, speaker.localScale.x);
		Assert.True(particles.isPlaying);
		speaker.localScale = Vector3.one;
		particles.Stop();
		Run("wait 1");   // the next beat is at 1.264 s
		Assert.Equal(1f, speaker.localScale.x);
		Assert.False(particles.isPlaying);
		Run("wait 0.3");
		Assert.Equal(1.5f, speaker.localScale.x);
		Assert.True(particles.isPlaying);
	}

	[Fact]
	public void TheCratesSmokeAndSoundStartWhenItExplodes()
	{
		StartRun();
		Die();
		Run("click DeathScene.ParentCharacterToCamera", "click ContinueMenu.OpenDeathMenu", "wait 3.5", "click PrizeBox.OpenPrize");
		var crate = Find<CrateSmoke>();   // on the death menu's prize box
		var smoke = Field<GameObject>(crate, "particleSystem");
		var fix = smoke.GetComponent<ParticleFix>();
		Assert.False(fix.IsPlaying());
		crate.smokeOn();   // the explode animation's events
		crate.gameObject.SendMessage("soundOn");
		Assert.True(smoke.activeSelf);
		Assert.True(crate.GetComponent<AudioSource>().isPlaying);
		Assert.True(fix.IsPlaying());   // played when the smoke first wakes
	}

	[Fact]
	public void EngineExhaustFollowsStrengthSquaredAndTheEngineShakes()
	{
		var exhaust = Make<ParticleSystem>();
		var engine = Make<Engine>().Set("exhausts", new[] { exhaust }).Set("maxExhaustRate", 40);
		engine.SetStrength(0.5f);
		Assert.Equal(10f, exhaust.emission.rate.constantMax);
		var rest = engine.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
		Run("wait 0.1");
		float angle = Quaternion.Angle(rest, engine.transform.localRotation);
		Assert.InRange(angle, 0.001f, 10.2f);
	}

	[Fact]
	public void TheRiverWidensItsOwnMeshBounds()
	{
		StartRun();
		var water = Place("waterObj", 20f).GetComponent<Water>();   // as a river crossing makes it
		var at = water.transform.position;
		water.Polygonize(new List<Vector3> { at, at + new Vector3(4, 0, 0) }, new List<Vector3> { at + new Vector3(0, 1, 2), at + new Vector3(4, 1, 2) }, null);
		var shared = water.GetComponent<MeshCollider>().sharedMesh;
		var bounds = shared.bounds;
		Run("wait 0.1");
		var own = water.GetComponent<MeshFilter>().mesh;
		Near(bounds.size * 2, own.bounds.size);
		Near(bounds.center, own.bounds.center);
		Near(bounds.size, shared.bounds.size);
	}

	[Theory]
	[InlineData(0f, false, false)]
	[InlineData(1f, false, true)]
	[InlineData(1f, true, false)]   // never inside a barn
	public void TheWagonsLoadStaysByChanceAndNeverInABarn(float probability, bool inBarn, bool kept)
	{
		StartRun();
		var node = Find<TrackNode>();
		var wagon = Object.Instantiate(Field<GameObject[]>(node, "insideObjs")[1], car.transform.position + TrackNode.forward * 20f + Vector3.up * 5f, Quaternion.identity);
		if (inBarn) wagon.transform.SetParent(Object.Instantiate(Field<Barn>(node, "barnPrefab")).transform);
		var load = wagon.GetComponentInChildren<ModularPiece>().Set("probability", probability).gameObject;
		Run("wait 0.05");   // before the wagon's own overlap check
		Assert.Equal(kept, load != null);
	}

	[Fact]
	public void TheFrogsRippleGoesAfterASecondAndBreakJointsInBreaksOnTime()
	{
		StartRun();
		var frog = Field<GameObject[]>(Find<TrackNode>(), "waterObjs")[2].GetComponent<Animal>();
		var ripple = Object.Instantiate(Field<GameObject>(frog, "waterRipple"));   // as a frog's hop into water makes it
		var joint = Make<FixedJoint>();
		var breaker = Make<BreakJointsIn>().Set("breakTime", 1f);
		joint.transform.SetParent(breaker.transform);
		Run("wait 0.9");
		Assert.True(ripple != null);
		Assert.Equal(float.PositiveInfinity, joint.breakForce);
		Run("wait 0.3");
		Assert.True(ripple == null);
		Assert.Equal(0f, joint.breakForce);   // set to break
	}

	[Fact]
	public void CoroutinerRunsThroughASceneLoadAndThenRemovesItself()
	{
		bool done = false;
		IEnumerator Routine() { yield return new WaitForSeconds(1); done = true; }
		Coroutiner.StartCoroutine(Routine());
		Run("click MenusManager.OnPlay", "wait 0.5");
		Assert.NotNull(GameController.Instance());
		Assert.False(done);
		Run("wait 1");
		Assert.True(done);
		Assert.DoesNotContain(Host.SceneObjects, g => g.name == "Coroutiner");
	}

	[Fact]
	public void CharacterSplatRigTakesACopyOfTheCharacterOnce()
	{
		GameData.tornadoCharacter = Resources.LoadAll("Prefabs/Characters", typeof(LoadedObject)).Cast<LoadedObject>().First(o => o.Id() == "character_cowgirl");
		var rig = new GameObject("Rig");
		rig.SetActive(false);
		var ours = Make<Transform>(new Vector3(0, 1, 0));
		ours.name = "Main_CTRL";
		ours.SetParent(rig.transform);
		rig.AddComponent<CharacterSplatRig>();
		rig.SetActive(true);
		Run("wait 0.1");
		var character = rig.GetComponentInChildren<Character>();
		Assert.Equal("Cowgirl", character.GetComponent<LoadedObject>().title);
		Assert.Equal(LayerMask.NameToLayer("DeathSequence"), character.gameObject.layer);
		Assert.False(character.GetComponent<Animator>().enabled);
		var theirs = Util.FindChildRecursive(rig.transform, "Main_CTRL");
		Assert.Same(rig.transform, theirs.parent);   // the character's bone in place of ours
		Near(new Vector3(0, 1, 0), theirs.localPosition);
		Assert.True(ours == null);
		rig.SetActive(false);
		rig.SetActive(true);
		Assert.Single(rig.GetComponentsInChildren<Character>());
	}

	[Fact]
	public void TestSphereRollsDownTheTrackShowingItsScore()
	{
		Run("click MenusManager.OnPlay", "wait 0.1");
		var text = Make<Text>();
		var sphere = Make<Rigidbody>(new Vector3(6, 3, 15));
		sphere.mass = 10;   // the push is meant for a heavy ball
		sphere.useGravity = false;   // the stand-in's ground holds up wheels only: the ball keeps its height
		sphere.gameObject.AddComponent<ScoreTicker>().Set("scoreText", text);
		sphere.gameObject.AddComponent<TestSphere>().Set("st", sphere.GetComponent<ScoreTicker>());
		Run("wait 0.1");
		Assert.Equal("15", text.text);   // the distance down the track
		Run("hold UpArrow 1");   // pushed along the track: 8 units in a second
		Assert.InRange(int.Parse(text.text), 20, 25);
		NoScriptErrors();
	}
}
