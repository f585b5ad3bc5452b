// Stand-in for Unity's LayerMask (UnityEngine): layer bits; names are Unity's built-in layers plus new names from index 8 on first use.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		[SerializeField] int m_Mask;
		public static implicit operator int(LayerMask m) { return m.m_Mask; }
		public static implicit operator LayerMask(int i) { return new LayerMask { m_Mask = i }; }

		static readonly string[] names = MakeNames();
		static string[] MakeNames()
		{
			var n = new string[32];
			n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
			return n;
		}
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			lock (names)
			{
				for (int i = 0; i < 32; i++) if (names[i] == layerName) return i;
				// An unknown name takes the first free layer from 8 in this stub, unlike Unity,
				// which returns -1.
				for (int i = 8; i < 32; i++) if (names[i] == null) { names[i] = layerName; return i; }
			}
			return -1;
		}
		public static int GetMask(params string[] layerNames)
		{
			int m = 0;
			foreach (string s in layerNames) { int l = NameToLayer(s); if (l >= 0) m |= 1 << l; }
			return m;
		}
	}
}
