// Stands in for Unity (UnityEngine.SocialPlatforms): the achievement type the project keeps lists of; no game service is reached.
namespace UnityEngine.SocialPlatforms
{
	public partial interface IAchievement { }
}
