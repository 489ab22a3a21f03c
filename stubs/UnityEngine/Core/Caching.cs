// Stands in for Unity (UnityEngine): Caching (the cache of downloaded asset bundles): the stand-in keeps no such cache, so clearing it succeeds at once.
namespace UnityEngine
{
	public static partial class Caching
	{
		public static bool ClearCache()
		{
			return true;
		}
	}
}
