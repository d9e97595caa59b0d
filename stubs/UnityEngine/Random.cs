// Stand-in for Unity's UnityEngine.Random (the engine is absent): System.Random behind it, replaceable by the host for a seed.
namespace UnityEngine
{
	public static class Random
	{
		internal static System.Random s_random = new System.Random();
		public static float value { get { return (float)s_random.NextDouble(); } }
		public static float Range(float min, float max) { return min + (max - min) * value; }
		public static int Range(int min, int max) { return max <= min ? min : s_random.Next(min, max); }
	}
}
