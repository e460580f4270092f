// Stand-in for Unity's UnityEngine.SceneManagement: the build scenes the host registered, loaded at the end of a frame.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(int buildIndex, string name)
        {
            this.buildIndex = buildIndex;
            this.name = name;
        }

        public int buildIndex { get; }
        public string name { get; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() { return Host.activeScene; }

        public static Scene GetSceneByName(string name)
        {
            return Host.activeScene.name == name ? Host.activeScene : new Scene(-1, name);
        }

        // A scene missing from the build only logs an error, as in Unity; the caller goes on.
        public static void LoadScene(int sceneBuildIndex)
        {
            if (Host.SceneName(sceneBuildIndex) == null)
                Debug.LogError("Scene " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings");
            else
                Host.RequestScene(sceneBuildIndex);
        }

        public static void LoadScene(string sceneName) { LoadScene(Host.SceneIndex(sceneName)); }

        internal static void ClearListeners() { activeSceneChanged = null; }

        internal static void RaiseActiveSceneChanged(Scene previous, Scene next)
        {
            activeSceneChanged?.Invoke(previous, next);
        }
    }
}
