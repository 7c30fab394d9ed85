/*
 * Persistent singleton that plays indexed BGM clips on one looping AudioSource, with fixed-index
 * wrappers for event callers. Play records currentIndex so that CurrentIndex and CurrentTime can
 * be read for saving, and RestoreByIndex replays from that index. PlayWithFade runs FadeSwitch,
 * which splits fadeDuration into a fade-out, a clip switch and a fade-in back to the volume held
 * in fadeVolume.
 */
using UnityEngine;

/// <summary>
/// ボス戦とかオープニングとかチュートリアルの中に配置する
/// FungusのAction Event用のメソッド
/// </summary>
public class BGMPlayer : MonoBehaviour
{
    public static BGMPlayer Instance { get; private set; }

    [Header("BGMクリップ一覧")]
    [SerializeField] private AudioClip[] bgmClips;

    [Header("フェード時間")]
    [SerializeField] private float fadeDuration = 1f;

    private AudioSource audioSource;
    private int currentIndex = -1; // 今流れているBGMのインデックス
    /// <summary>
    /// The volume a running fade restores; -1 while no fade runs.
    /// </summary>
    private float fadeVolume = -1f;

    // 現在のBGMインデックスを外から読めるプロパティ
    public int CurrentIndex => currentIndex;

    // 今の再生秒数（0〜クリップの長さ）
    public float CurrentTime => audioSource != null ? audioSource.time : 0f;

    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);

        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
            audioSource = gameObject.AddComponent<AudioSource>();

        audioSource.loop = true;
    }

    // Fungusの Add Method から呼べるメソッド
    // boxで切り替えたい場合は index を変えればOK
    public void PlayBGM0() => Play(0);
    public void PlayBGM1() => Play(1);
    public void PlayBGM2() => Play(2);
    public void PlayBGM3() => Play(3);
    public void PlayBGM4() => Play(4);
    public void PlayBGM5() => Play(5);
    public void StopBGM() => Stop();

    // 指定インデックスのBGMを再生する（外部から呼ぶ場合）
    public void Play(int index)
    {
        // An out-of-range index or a null entry returns without touching currentIndex, so the
        // current track keeps playing.
        if (index < 0 || index >= bgmClips.Length) return;
        if (bgmClips[index] == null) return;

        currentIndex = index; // 現在のインデックスを記録
        audioSource.clip = bgmClips[index];
        audioSource.Play();
    }

    // フェードしながら切り替えたい場合
    public void PlayWithFade(int index)
    {
        // A new fade replaces a running one and keeps the volume that one restores.
        StopAllCoroutines();
        StartCoroutine(FadeSwitch(index));
    }

    private System.Collections.IEnumerator FadeSwitch(int index)
    {
        // フェードアウト
        float elapsed = 0f;
        float fromVol = audioSource.volume;
        // Only the first of overlapping fades captures the volume. An interrupted fade's successor
        // fades out from the current lowered volume but still fades in to the remembered one. For
        // example, with volume 0.8, a second fade starting at 0.3 goes from 0.3 to 0 and then from
        // 0 to 0.8.
        if (fadeVolume < 0f) fadeVolume = fromVol;
        float startVol = fadeVolume;
        while (elapsed < fadeDuration * 0.5f)
        {
            elapsed += Time.deltaTime;
            // With fadeDuration 1, each half lasts 0.5 s. On the last frame elapsed/0.5 can exceed
            // 1, which Lerp clamps.
            audioSource.volume = Mathf.Lerp(fromVol, 0f, elapsed / (fadeDuration * 0.5f));
            yield return null;
        }

        // 曲切り替え
        Play(index);

        // フェードイン
        elapsed = 0f;
        while (elapsed < fadeDuration * 0.5f)
        {
            elapsed += Time.deltaTime;
            audioSource.volume = Mathf.Lerp(0f, startVol, elapsed / (fadeDuration * 0.5f));
            yield return null;
        }
        audioSource.volume = startVol;
        fadeVolume = -1f;
    }

    public void Stop()
    {
        currentIndex = -1;
        audioSource.Stop();
    }

    // インデックスからclipを再生するだけのシンプル版
    // チュートリアルの再生位置が保存済みの場合はCurrentTimeを使って別途対応する
    public void RestoreByIndex(int index)
    {
        if (index < 0) return;
        Play(index);
    }
}
