// Stand-in for UnityEngine.SceneManagement: a scene is a builder that the host registered with EngineHost;
// LoadScene takes effect at the end of the frame.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadScene(string sceneName) => EngineHost.pendingScene = sceneName;
        public static Scene GetActiveScene() => new Scene { name = EngineHost.activeScene };

        internal static void RaiseLoaded(string name)
        {
            try { sceneLoaded?.Invoke(new Scene { name = name }, LoadSceneMode.Single); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void ClearHandlers() => sceneLoaded = null;
    }
}
