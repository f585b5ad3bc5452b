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
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
	}
}
