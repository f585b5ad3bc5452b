// Stand-in for Unity's Input, Touch and KeyCode (UnityEngine): keys the host presses and holds; no touches.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(),
			nextDown = new HashSet<KeyCode>(), nextUp = new HashSet<KeyCode>(), taps = new HashSet<KeyCode>();

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		/// <summary>
		/// Always empty in this stub; Unity's Input.touches lists the touches of the current frame.
		/// </summary>
		public static Touch[] touches { get { return new Touch[0]; } }

		internal static void Press(KeyCode key) { nextDown.Add(key); taps.Add(key); }
		internal static void Hold(KeyCode key, bool d) { if (d) nextDown.Add(key); else nextUp.Add(key); }
		internal static void BeginFrame()
		{
			down.Clear();
			foreach (var k in nextUp) held.Remove(k);
			foreach (var k in nextDown) if (held.Add(k)) down.Add(k);
			nextDown.Clear(); nextUp.Clear();
			nextUp.UnionWith(taps); taps.Clear();
		}
		internal static void Clear() { held.Clear(); down.Clear(); nextDown.Clear(); nextUp.Clear(); taps.Clear(); }
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
	}

	public enum KeyCode
	{
		Space = 32, M = 109, N = 110, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276
	}
}
