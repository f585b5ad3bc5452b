using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Advertisements;
using AppAdvisory.social;
using Xunit;

/// <summary>
/// Starts the game as play/ does (Boot, then the menus) on a fresh world, fresh PlayerPrefs and the game's
/// statics back at their first values, and runs typed commands through the host.
/// </summary>
public abstract class GameTest : IDisposable
{
	static readonly List<KeyValuePair<FieldInfo, object>> firstValues = Snapshot();
	protected readonly string prefsFile = Path.Combine(Path.GetTempPath(), "tests-prefs-" + Guid.NewGuid().ToString("N"));
	protected readonly StringWriter output = new StringWriter();

	protected GameTest()
	{
		foreach (var pair in firstValues)
			pair.Key.SetValue(null, Fresh(pair.Value));
		Host.Reset();
		Time.timeScale = 1;
		AudioListener.volume = 1;
		AdsStandIn.Ready = true;
		AdsStandIn.Result = ShowResult.Finished;
		UnityEngine.Purchasing.BillingStandIn.DeclineNextPurchase();
		LeaderboardManager.bestScore = 0;
		Program.Output = output;
		Program.Start(prefsFile);
	}

	public void Dispose()
	{
		Program.Quit();
		File.Delete(prefsFile);
	}

	static List<KeyValuePair<FieldInfo, object>> Snapshot()
	{
		var list = new List<KeyValuePair<FieldInfo, object>>();
		foreach (var type in typeof(GameData).Assembly.GetTypes())
		{
			if (type.ContainsGenericParameters) continue;
			foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				if (!field.IsInitOnly && !field.IsLiteral)
					list.Add(new KeyValuePair<FieldInfo, object>(field, field.GetValue(null)));
		}
		return list;
	}

	// Collections the game fills in place start empty again; other values are put back as they were.
	static object Fresh(object value)
	{
		if (value is ICollection && !(value is Array))
			return Activator.CreateInstance(value.GetType());
		return value;
	}

	/// <summary>Runs typed commands as play/ reads them and returns what they printed.</summary>
	protected string Run(params string[] commands)
	{
		output.GetStringBuilder().Clear();
		foreach (var command in commands)
			Program.Command(command);
		return output.ToString();
	}

	protected static T Find<T>() where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	/// <summary>The text of the active Text or TextMesh on the object of that name, as `show` prints it.</summary>
	protected string Shown(string name)
	{
		foreach (var line in Run("show").Split('\n'))
			if (line.StartsWith(name + ": "))
				return line.Substring(name.Length + 2).TrimEnd('\r');
		return null;
	}

	protected static T Field<T>(object obj, string name)
	{
		var type = obj.GetType();
		FieldInfo field = null;
		for (; field == null && type != null; type = type.BaseType)
			field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
		return (T)field.GetValue(obj is Type ? null : obj);
	}

	protected static void NoScriptErrors()
	{
		Assert.Empty(Host.Exceptions);
	}
}
