// The start: plays the Unity player's part. Registers the scenes and prefabs, loads Boot, then runs the typed
// commands from standard input (see README). Debug output goes to standard error; standard output holds what
// the host prints.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using UnityEngine.Advertisements;

public static class Program
{
	/// <summary>Where the host prints (standard output; a test may point it elsewhere).</summary>
	public static TextWriter Output = Console.Out;
	static ScoresServer server;

	public static int Main(string[] args)
	{
		Output = Console.Out;
		// Anything the stand-ins write to the console joins the log on standard error.
		Console.SetOut(Console.Error);
		string prefs = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("PLAY_PREFS");
		if (string.IsNullOrEmpty(prefs))
			prefs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".play-prefs");
		Start(prefs);
		string line;
		while ((line = Console.In.ReadLine()) != null)
		{
			Host.LastOpenedURL = null;
			AdsStandIn.Shown.Clear();
			bool more = Command(line.Trim());
			// What the player shows when a script opens a link: the browser or app it hands the URL to.
			if (Host.LastOpenedURL != null) Output.WriteLine("opened: " + Host.LastOpenedURL);
			// And each ad the ad service played.
			foreach (var placement in AdsStandIn.Shown) Output.WriteLine("ad: " + placement);
			Output.Flush();
			if (!more) return 0;
		}
		Quit();
		return 0;
	}

	/// <summary>What the player does at launch: scenes and resources registered, the scores server up,
	/// PlayerPrefs on their file, Boot loaded and run until the menus are up.</summary>
	public static void Start(string prefsFile)
	{
		server = new ScoresServer();
		Scenes.ScoresUrl = server.Start();
		// The stand-in Facebook account: a player with two friends whose best scores the server holds.
		server.Post("1002", 2400);
		server.Post("1003", 800);
		FBAccount.Set("1001", "Sam", new Dictionary<string, string> { { "1002", "Alex" }, { "1003", "Jo" } }, true, "public_profile", "user_friends");
		Scenes.Register();
		Host.PlayerPrefsFile = prefsFile;
		Host.LoadScene("Boot");
		for (int i = 0; i < 10 && MenusManager.Instance() == null; i++) Host.Frame();
		Host.Frame();
	}

	/// <summary>OnApplicationQuit to the scripts; the player then writes PlayerPrefs, as Unity does on quit.</summary>
	public static void Quit()
	{
		Host.Quit();
		PlayerPrefs.Save();
		server.Stop();
	}

	/// <summary>Runs one typed command; false after quit.</summary>
	public static bool Command(string line)
	{
		if (line.Length == 0 || line.StartsWith("#")) return true;
		var parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		try
		{
			switch (parts[0])
			{
				case "wait":
					Host.Run(Seconds(parts, 1));
					return true;
				case "hold":
					var held = Key(parts[1]);
					Host.HoldKey(held, true);
					Host.Run(Seconds(parts, 2));
					Host.HoldKey(held, false);
					Host.Frame();
					return true;
				case "key":
					Host.PressKey(Key(parts[1]));
					Host.Frame();
					return true;
				case "click":
					Click(parts[1], parts.Length > 2 ? string.Join(" ", parts.Skip(2)) : null);
					return true;
				case "show":
					Show();
					return true;
				case "quit":
					Quit();
					return false;
			}
			Output.WriteLine("unknown command: " + line);
		}
		catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
		{
			Output.WriteLine("bad command: " + line);
		}
		catch (Exception e)
		{
			Output.WriteLine("failed: " + line + ": " + e.Message);
			Console.Error.WriteLine(e);
		}
		return true;
	}

	static float Seconds(string[] parts, int i)
	{
		return float.Parse(parts[i], CultureInfo.InvariantCulture);
	}

	static KeyCode Key(string name)
	{
		return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
	}

	// Reached only through a completed purchase: the billing service's answer and what only it grants. A tap may not.
	static readonly HashSet<string> purchaseOnly = new HashSet<string> { "Purchaser.ProcessPurchase", "AdController.BoughtNoAds", "DeathMenu.PurchasedNoAds", "LoadedObject.Unlock" };

	/// <summary>What a tapped button or an animation event does: the public method on the first active
	/// component of that type (or the static method), with an optional argument; then one frame runs.</summary>
	static void Click(string target, string arg)
	{
		int dot = target.LastIndexOf('.');
		var type = dot > 0 ? FindType(target.Substring(0, dot)) : null;
		if (type == null) { Output.WriteLine("click failed: no type " + target); return; }
		string name = target.Substring(dot + 1);
		if (purchaseOnly.Contains(type.Name + "." + name)) { Output.WriteLine("click refused: " + target + " is reached only through a completed purchase"); return; }
		object[] args = null;
		MethodInfo method = null;
		foreach (var m in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
			if (m.Name == name && (args = Arguments(m, arg)) != null) { method = m; break; }
		if (method == null) { Output.WriteLine("click failed: no method " + target + (arg == null ? "" : "(" + arg + ")")); return; }
		object obj = null;
		if (!method.IsStatic)
		{
			obj = UnityEngine.Object.FindObjectOfType(type);
			if (obj == null)
				foreach (var g in Host.SceneObjects)
					if (g.activeInHierarchy && (obj = g.GetComponent(type)) != null) break;
			if (obj == null) { Output.WriteLine("click failed: no active " + type.Name); return; }
		}
		try { method.Invoke(obj, args); }
		catch (TargetInvocationException e)
		{
			Output.WriteLine("click failed: " + target + ": " + e.InnerException.GetType().Name + ": " + e.InnerException.Message);
			Console.Error.WriteLine(e.InnerException);
		}
		Host.Frame();
	}

	static Type FindType(string name)
	{
		foreach (var asm in new[] { typeof(GameData).Assembly, typeof(GameObject).Assembly })
			foreach (var t in asm.GetTypes())
				if (t.Name == name || t.FullName == name) return t;
		return null;
	}

	// The call's arguments: the typed one converted to the first parameter, defaults for the rest; null if it does not fit.
	static object[] Arguments(MethodInfo m, string arg)
	{
		var ps = m.GetParameters();
		var args = new object[ps.Length];
		for (int i = 0; i < ps.Length; i++)
		{
			if (i == 0 && arg != null)
			{
				try
				{
					var pt = ps[0].ParameterType;
					if (pt == typeof(string)) args[0] = arg;
					else if (pt.IsEnum) args[0] = Enum.Parse(pt, arg, true);
					else if (pt == typeof(bool)) args[0] = bool.Parse(arg);
					else if (pt == typeof(Vector2)) { var v = Floats(arg); args[0] = new Vector2(v[0], v[1]); }
					else args[0] = Convert.ChangeType(arg, pt, CultureInfo.InvariantCulture);
				}
				catch (Exception) { return null; }
			}
			else if (ps[i].HasDefaultValue) args[i] = ps[i].DefaultValue;
			else return null;
		}
		if (arg != null && ps.Length == 0) return null;
		return args;
	}

	static float[] Floats(string s)
	{
		return Array.ConvertAll(s.Split(',', ' '), x => float.Parse(x, CultureInfo.InvariantCulture));
	}

	/// <summary>What the screen shows: every active Text and TextMesh with something in it, by object name.</summary>
	static void Show()
	{
		foreach (var g in Host.SceneObjects)
		{
			if (!g.activeInHierarchy) continue;
			foreach (var t in g.GetComponents<Text>())
				if (t.enabled && !string.IsNullOrEmpty(t.text)) Output.WriteLine(g.name + ": " + OneLine(t.text));
			foreach (var t in g.GetComponents<TextMesh>())
				if (!string.IsNullOrEmpty(t.text)) Output.WriteLine(g.name + ": " + OneLine(t.text));
		}
	}

	static string OneLine(string s) { return s.Trim().Replace("\r", "").Replace("\n", " / "); }
}
