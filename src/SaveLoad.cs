/*
 * Saves the player's position, yaw and active scene as JSON in PlayerPrefs and restores them
 * later, switching scenes first when the save belongs to another scene. SaveLoadManager is a
 * singleton that survives scene changes. Load either calls ApplyLoad at once or loads the saved
 * scene and parks the data in SceneLoader.pendingLoad, which OnSceneLoaded then applies. ApplyLoad
 * moves the player with its CharacterController switched off.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

// ===================== セーブデータ =====================
[System.Serializable]
public class SaveData
{
    public float posX;
    public float posY;
    public float posZ;
    /// <summary>
    /// Only yaw is stored, so pitch and roll come back as zero.
    /// </summary>
    public float rotY;
    /// <summary>
    /// On load this is compared with the active scene to decide whether a scene switch is needed.
    /// </summary>
    public string sceneName;
}

// ===================== セーブ/ロード管理 =====================
public class SaveLoadManager : MonoBehaviour
{
    public static SaveLoadManager Instance;
    const string SAVE_KEY = "SaveData";
    // True from Load until the save has been applied.
    public static bool IsLoading;
    // True in a scene that a save's load brought in.
    public static bool LoadedFromSave;

    void Awake()
    {
        // A second manager, for example one from re-entering the scene that holds it, destroys
        // itself, so the first one and its sceneLoaded subscription remain.
        if (Instance != null) { Destroy(gameObject); return; }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    // A save for another scene is applied once that scene has loaded.
    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // This is set on every scene load, so it goes back to false after ordinary scene changes.
        LoadedFromSave = SceneLoader.pendingLoad != null;
        if (!LoadedFromSave) return;
        ApplyLoad(SceneLoader.pendingLoad);
        SceneLoader.pendingLoad = null;
    }

    // ===================== セーブ =====================
    public void Save()
    {
        var player = FindFirstObjectByType<FirstPersonController>();
        if (player == null) { Debug.LogWarning("Player not found"); return; }

        SaveData data = new SaveData
        {
            posX      = player.transform.position.x,
            posY      = player.transform.position.y,
            posZ      = player.transform.position.z,
            rotY      = player.transform.eulerAngles.y,
            sceneName = SceneManager.GetActiveScene().name
        };

        // There is one slot: each save overwrites the previous JSON under SAVE_KEY.
        PlayerPrefs.SetString(SAVE_KEY, JsonUtility.ToJson(data));
        PlayerPrefs.Save();
        Debug.Log("セーブしました");
    }

    // ===================== ロード =====================
    public void Load()
    {
        if (!PlayerPrefs.HasKey(SAVE_KEY))
        {
            Debug.LogWarning("セーブデータなし");
            return;
        }
        IsLoading = true;

        SaveData data = JsonUtility.FromJson<SaveData>(
            PlayerPrefs.GetString(SAVE_KEY));

        if (SceneManager.GetActiveScene().name != data.sceneName)
        {
            SceneManager.LoadScene(data.sceneName);
            // LoadScene completes on a later frame, so setting pendingLoad right after the call
            // still happens before OnSceneLoaded reads it.
            SceneLoader.pendingLoad = data;
        }
        else
        {
            ApplyLoad(data);
        }
    }

    public static void ApplyLoad(SaveData data)
    {
        // This is cleared even when no player is found.
        IsLoading = false;
        var player = FindFirstObjectByType<FirstPersonController>();
        if (player == null) return;

        CharacterController cc = player.GetComponent<CharacterController>();
        // An enabled CharacterController can override a direct position change, so it is switched
        // off for the move.
        cc.enabled = false;
        player.transform.position = new Vector3(data.posX, data.posY, data.posZ);
        player.transform.rotation = Quaternion.Euler(0, data.rotY, 0);
        cc.enabled = true;
    }

    // セーブデータが存在するか
    public bool HasSaveData()
    {
        return PlayerPrefs.HasKey(SAVE_KEY);
    }
}
