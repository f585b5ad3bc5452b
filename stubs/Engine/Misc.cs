// Stand-in for Unity's Debug, Gizmos, Screen, Application, Resources and script attributes (UnityEngine).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>
		/// Goes to standard error here; Unity writes to its Console and log file.
		/// </summary>
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
		public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
		/// <summary>
		/// Draws nothing here; Unity draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
	}

	public static class Gizmos
	{
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed yet settable here; in Unity, Screen.width and Screen.height are read-only and give
		/// the real screen size.
		/// </summary>
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
	}

	public static class Application
	{
		public static bool isEditor { get { return false; } }
		/// <summary>
		/// Only records the URL; Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Host.LastOpenedURL = url; }
	}

	public static class Resources
	{
		/// <summary>The assets the host registered at that path or below it; for a component type, that component of each registered prefab.</summary>
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			var l = new List<Object>();
			path = path.TrimEnd('/');
			foreach (var kv in Host.resources)
			{
				if (kv.Value == null || !(kv.Key == path || kv.Key.StartsWith(path + "/") || path == "")) continue;
				if (systemTypeInstance.IsInstanceOfType(kv.Value)) l.Add(kv.Value);
				else if (kv.Value is GameObject g && typeof(Component).IsAssignableFrom(systemTypeInstance))
				{
					var c = g.GetComponent(systemTypeInstance);
					if (c != null) l.Add(c);
				}
			}
			return l.ToArray();
		}
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
}
