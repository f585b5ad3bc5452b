// Stand-in for Unity's Random (UnityEngine): pseudo-random numbers from System.Random, unseeded until InitState; int Range excludes max, float Range includes it.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random rnd = new System.Random();
		public static void InitState(int seed) { rnd = new System.Random(seed); }
		public static float value { get { return rnd.Next(16777217) / 16777216f; } }
		public static float Range(float min, float max) { return min + (max - min) * value; }
		public static int Range(int min, int max)
		{
			if (max > min) return min + rnd.Next(max - min);
			if (max < min) return max + 1 + rnd.Next(min - max);
			return min;
		}
	}
}
