// Stand-in for UnityEngine.SceneManagement (Unity engine): named scenes that hold nothing; loading one destroys what DontDestroyOnLoad did not keep.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal readonly int handle;
        private readonly string sceneName;

        internal Scene(int handle, string name)
        {
            this.handle = handle;
            sceneName = name;
        }

        public string name
        {
            get { return sceneName; }
        }
    }

    public static class SceneManager
    {
        private static int nextHandle = 1;
        private static Scene active = new Scene(nextHandle++, "Main");

        // Raised after a load has made the new scene active; the host fills the new scene here.
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene()
        {
            return active;
        }

        public static void LoadScene(string sceneName)
        {
            EngineLoop.DestroyLoadedScene();
            active = new Scene(nextHandle++, sceneName);
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        // Completes on the next frame.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            EngineLoop.RunNextFrame(() =>
            {
                try
                {
                    LoadScene(sceneName);
                }
                finally
                {
                    op.isDone = true;
                }
            });
            return op;
        }

        // Every load is single, so no scene is loaded beside the active one and there is nothing to unload.
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            EngineLoop.RunNextFrame(() => op.isDone = true);
            return op;
        }

        internal static void ResetScenes(string firstSceneName)
        {
            sceneLoaded = null;
            active = new Scene(nextHandle++, firstSceneName);
        }
    }
}
