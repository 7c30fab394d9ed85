using UnityEngine.SceneManagement;

/// <summary>
/// Scene switching. A save for another scene waits in pendingLoad until that scene has loaded.
/// </summary>
public static class SceneLoader
{
    public static SaveData pendingLoad;

    public static void LoadTitle(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    }
}
