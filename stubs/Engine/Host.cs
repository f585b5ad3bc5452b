// Host side of the stand-in engine (not Unity API): what the Unity player does — frames, scenes, resources, prefabs, keys, pause and quit.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Host
	{
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static readonly List<KeyValuePair<string, Object>> resources = new List<KeyValuePair<string, Object>>();
		internal static string pendingScene;
		static string prefsFile;

		/// <summary>Length of one frame in unscaled seconds.</summary>
		public static float Step = 1f / 60f;
		/// <summary>Exceptions thrown by scripts' messages, Updates and coroutines (logged and kept, as Unity goes on after them).</summary>
		public static readonly List<Exception> Exceptions = new List<Exception>();
		/// <summary>The last URL handed to Application.OpenURL.</summary>
		public static string LastOpenedURL;

		public static List<GameObject> SceneObjects
		{
			get { return World.objects.FindAll(g => !g.destroyed && !World.IsAsset(g)); }
		}

		public static void Frame()
		{
			Input.BeginFrame();
			Time.frameCount++;
			Time.unscaledDeltaTime = Step;
			Time.unscaledTime += Step;
			Time.deltaTime = Step * Time.timeScale;
			Time.time += Time.deltaTime;
			World.RunStarts();
			World.Update(false);
			World.TickCoroutines();
			World.Update(true);
			Physics.Step(Time.deltaTime);
			World.EndOfFrame();
			if (pendingScene != null) { var s = pendingScene; pendingScene = null; LoadScene(s); }
		}
		/// <summary>Runs frames for that many seconds of unscaled time.</summary>
		public static void Run(float seconds)
		{
			int n = (int)Math.Ceiling(seconds / Step - 1e-4);
			for (int i = 0; i < n; i++) Frame();
		}

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }
		/// <summary>Unloads the scene objects not kept by DontDestroyOnLoad and runs the scene's builder now; Awake/OnEnable follow once it has built everything.</summary>
		public static void LoadScene(string name)
		{
			if (!scenes.TryGetValue(name, out var build)) throw new ArgumentException("Scene '" + name + "' is not registered with Host.RegisterScene.");
			World.UnloadScene();
			World.building = true;
			try { build(); }
			finally { World.FlushBuild(); }
		}
		public static void RegisterResource(string path, Object obj) { resources.Add(new KeyValuePair<string, Object>(path, obj)); }
		/// <summary>A GameObject that is an asset: no lifecycle, not in the scene, kept across scene loads; objects under it are assets too.</summary>
		public static GameObject NewPrefab(string name, Transform parent = null)
		{
			var g = new GameObject(name, true);
			if (parent != null) g.transform.SetParent(parent, false);
			return g;
		}

		public static void PressKey(KeyCode key) { Input.Press(key); }
		public static void HoldKey(KeyCode key, bool down) { Input.Hold(key, down); }

		/// <summary>Sends OnApplicationPause(paused) to the active scripts.</summary>
		public static void Pause(bool paused) { Broadcast("OnApplicationPause", paused, true); }
		/// <summary>Sends OnApplicationQuit to the active scripts.</summary>
		public static void Quit() { Broadcast("OnApplicationQuit", null, false); }
		static void Broadcast(string message, object arg, bool withArg)
		{
			foreach (var mb in World.behaviours.ToArray())
				if (!mb.destroyed && mb.awoken && mb.go.activeInHierarchy && !World.IsAsset(mb.go)) World.Call(mb, message, arg, withArg);
		}

		/// <summary>PlayerPrefs file: setting it loads the file (if present); PlayerPrefs.Save writes it. Null: memory only.</summary>
		public static string PlayerPrefsFile
		{
			get { return prefsFile; }
			set { prefsFile = value; PlayerPrefs.Load(); }
		}

		/// <summary>Empties the world, scene builders, resources, keys, time, PlayerPrefs memory and the records above.</summary>
		public static void Reset()
		{
			World.Clear();
			scenes.Clear(); resources.Clear();
			pendingScene = null;
			Input.Clear();
			Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = 0f;
			Time.timeScale = 1f; Time.frameCount = 0;
			prefsFile = null; PlayerPrefs.DeleteAll();
			Exceptions.Clear(); LastOpenedURL = null;
		}

		internal static void Fail(Exception e)
		{
			Exceptions.Add(e);
			Debug.LogException(e);
		}
	}
}
