// Stand-in of Unity's scene manager, not the engine: the scripts import it and load scenes with Application.LoadLevel.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
