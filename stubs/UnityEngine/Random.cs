// Stand-in for UnityEngine.Random: the engine's global random source (System.Random here).
namespace UnityEngine
{
	public static class Random
	{
		static readonly System.Random rng = new System.Random();

		/// <summary>A float from 0 to 1, both included.</summary>
		public static float value { get { return (float)(rng.Next(0, 16777217) / 16777216.0); } }

		/// <summary>An int from min (included) to max (excluded); min when max &lt;= min.</summary>
		public static int Range(int min, int max)
		{
			if (max <= min) return min;
			return rng.Next(min, max);
		}

		/// <summary>A float from min to max, both included.</summary>
		public static float Range(float min, float max) { return min + (max - min) * value; }
	}
}
