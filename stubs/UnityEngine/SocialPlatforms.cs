// Stand-in of Unity's engine, not the engine: the social platform API, which no script calls.
namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
    }
}
