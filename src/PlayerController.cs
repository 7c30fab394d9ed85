/*
 * Stops and restores player control by switching the scene's FirstPersonController together with
 * the cursor state. Locking frees and shows the cursor; unlocking hides and locks it. Each method
 * looks the controller up again if the reference is empty, so the calls work even when nothing was
 * assigned in the inspector.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// This may be left unassigned; Start and each method then fall back to the first
    /// FirstPersonController found in the scene.
    /// </summary>
    [SerializeField] private FirstPersonController player; // 既存のFirstPersonController

    void Start()
    {
        if (player == null)
            player = FindObjectOfType<FirstPersonController>();
    }

    // 選択肢表示中などに操作を止める
    public void Lock()
    {
        if (player == null)
            player = FindObjectOfType<FirstPersonController>();

        if (player != null)
            player.enabled = false;

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    // 会話終了後などに操作を戻す
    public void Unlock()
    {
        if (player == null)
            player = FindObjectOfType<FirstPersonController>();

        if (player != null)
        {
            player.enabled = true;
            Debug.Log("[PlayerController] Unlock: player.enabled = " + player.enabled);
        }
        else
        {
            // The cursor is still locked below even when no controller is found.
            Debug.LogWarning("[PlayerController] Unlock: Playerが見つかりません");
        }

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        Debug.Log("[PlayerController] Unlock完了 CursorLock=" + Cursor.lockState);
    }

    // 会話中（カーソルは表示したい）
    public void LockForDialogue()
    {
        if (player == null)
            player = FindObjectOfType<FirstPersonController>();

        if (player != null)
            player.enabled = false;

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    // 会話終了後
    public void UnlockAfterDialogue()
    {
        if (player == null)
            player = FindObjectOfType<FirstPersonController>();

        if (player != null)
            player.enabled = true;

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }
}
