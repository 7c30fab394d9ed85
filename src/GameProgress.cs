/*
 * Holds one integer story-progress value that survives scene loads and announces each change
 * through OnProgressChanged. The first instance persists, and later copies destroy themselves.
 */
using UnityEngine;
using System;

public class GameProgress : MonoBehaviour
{
    [Header("初期進行度")]
    [SerializeField] private int initialProgress = 0;

    public static GameProgress Instance { get; private set; }
    public int Current { get; private set; }
    public event Action<int> OnProgressChanged;

    private void Awake()
    {
        if (Instance != null) { Destroy(gameObject); return; }
        Instance = this;
        DontDestroyOnLoad(gameObject);

        Current = initialProgress;
    }

    public void Advance() => SetProgress(Current + 1);

    public void SetProgress(int value)
    {
        // Any value is accepted, and the event fires even when the value equals the current one.
        Current = value;
        Debug.Log($"[GameProgress] 進行度 → {Current}");
        OnProgressChanged?.Invoke(Current);
    }

    /// <summary>
    /// Parameterless setters for callers that cannot pass an argument.
    /// </summary>
    public void Progress0() => SetProgress(0);
    public void Progress1() => SetProgress(1);
    public void Progress2() => SetProgress(2);
    public void Progress3() => SetProgress(3);
    public void Progress4() => SetProgress(4);
    public void Progress5() => SetProgress(5);
    public void Progress6() => SetProgress(6);
    public void Progress7() => SetProgress(7);
    public void Progress8() => SetProgress(8);
    public void Progress9() => SetProgress(9);
    public void Progress10() => SetProgress(10);
}
