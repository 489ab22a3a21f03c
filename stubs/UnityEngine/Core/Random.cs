// Stands in for Unity (UnityEngine): Random: Range (int: max exclusive; float: max inclusive) and value, from one seeded generator.
namespace UnityEngine
{
	public static partial class Random
	{
		static System.Random s_random = new System.Random();

		public static int Range(int minInclusive, int maxExclusive)
		{
			if (maxExclusive <= minInclusive)
			{
				return minInclusive;
			}
			return s_random.Next(minInclusive, maxExclusive);
		}

		public static float Range(float minInclusive, float maxInclusive)
		{
			return minInclusive + (float)s_random.NextDouble() * (maxInclusive - minInclusive);
		}

		public static float value
		{
			get { return (float)s_random.NextDouble(); }
		}

		// the stand-in's own: FrameLoop.Reset gives a fixed seed for repeatable tests
		internal static void Reseed(int seed)
		{
			s_random = new System.Random(seed);
		}
	}
}
