// Stand-in for UnityEngine.SceneManagement.SceneManager: scenes are built by registered code (engine not available here).
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestLoad(sceneBuildIndex);
    }
}
