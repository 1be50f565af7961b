// Stand-in for UnityEngine.SceneManagement: LoadScene runs the builder registered with UnityHost at the next frame.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            UnityHost.s_SceneLoads.Add((sceneName, mode == LoadSceneMode.Single));
        }
    }
}
