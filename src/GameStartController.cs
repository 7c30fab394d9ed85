/*
 * On scene start, freezes the player, resets progress to 0 and, after a delay, runs the opening
 * block of the assigned Flowchart; it does none of this when SaveLoadManager.LoadedFromSave is
 * set. LockPlayer and UnlockPlayer are public so other code can call them.
 */
using UnityEngine;
using Fungus;
using System.Collections;

/// <summary>
/// ゲーム起動直後にOpening Flowchartを自動実行する
/// Openingシーンの空GameObjectにアタッチして使う
/// </summary>
public class GameStartController : MonoBehaviour
{
    [Header("起動するFlowchart")]
    [SerializeField] private Flowchart openingFlowchart;

    [Header("最初に実行するBlock名")]
    [SerializeField] private string startBlockName = "Opening";

    [Header("開始遅延（SceneFadeInと合わせる）")]
    [SerializeField] private float startDelay = 0.8f;

    [Header("Player（動けなくするため）")]
    [SerializeField] private FirstPersonController player;

    IEnumerator Start()
    {
        // ロード経由の場合はOpeningスキップ（SaveManagerが処理済み）
        if (SaveLoadManager.LoadedFromSave)
        {
            Debug.Log("[GameStart] ロードから起動 → Opening省略");
            yield break;
        }

        LockPlayer();

        // 進行度を0にリセット
        GameObject progressGO = GameObject.FindWithTag("GameProgress");
        if (progressGO != null)
        {
            // The value is sent as a message to the object tagged GameProgress, so a missing
            // receiver is silently ignored.
            progressGO.SendMessage("SetProgress", 0, SendMessageOptions.DontRequireReceiver);
        }

        // WaitForSeconds uses scaled time, so a changed Time.timeScale stretches or shortens the
        // delay.
        yield return new WaitForSeconds(startDelay);

        if (openingFlowchart == null)
        {
            Debug.LogWarning("[GameStart] Flowchartが設定されていません");
            yield break;
        }

        openingFlowchart.ExecuteBlock(startBlockName);
    }

    public void LockPlayer()
    {
        // If no player is assigned, one is looked up once and then cached in the field.
        if (player == null) player = FindObjectOfType<FirstPersonController>();
        // Disabling the component stops its Update, so movement, looking and the Escape check all
        // stop, while the cursor stays as it was.
        if (player != null) player.enabled = false;
    }

    public void UnlockPlayer()
    {
        if (player == null) player = FindObjectOfType<FirstPersonController>();
        if (player != null) player.enabled = true;
    }
}
