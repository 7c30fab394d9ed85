/*
 * Keeps one persistent background-music player and stores the BGM and SE volumes both as mixer
 * decibels and as saved 0–1 preferences. The first instance registers itself in Instance and
 * survives scene loads, and later copies destroy themselves in Awake. Start reapplies the saved
 * volumes through the same setters. PlayBGM and PlayBGMByName swap the clip on a looping
 * AudioSource.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;

    [Header("Audio Mixer")]
    public AudioMixer audioMixer;

    /// <summary>
    /// Each key names both the exposed mixer parameter and the PlayerPrefs entry, so renaming one
    /// renames both.
    /// </summary>
    private const string KEY_BGM = "BGMVolume";
    private const string KEY_SE  = "SEVolume";

    [Header("BGMクリップ一覧（ロード時の復元用）")]
    public AudioClip[] bgmClips;

    private AudioSource bgmSource;

    public void SetBGMVolume(float value)
    {
        // Converts linear 0–1 to decibels: 1 gives 0 dB and 0.5 about -6 dB, while 0 is clamped to
        // 0.0001 and gives -80 dB instead of negative infinity.
        audioMixer.SetFloat(KEY_BGM, Mathf.Log10(Mathf.Max(value, 0.0001f)) * 20f);
        PlayerPrefs.SetFloat(KEY_BGM, value);
    }

    public void SetSEVolume(float value)
    {
        audioMixer.SetFloat(KEY_SE, Mathf.Log10(Mathf.Max(value, 0.0001f)) * 20f);
        PlayerPrefs.SetFloat(KEY_SE, value);
    }

    public float GetBGMVolume() => PlayerPrefs.GetFloat(KEY_BGM, 1f);
    public float GetSEVolume()  => PlayerPrefs.GetFloat(KEY_SE, 1f);

    private void LoadVolume()
    {
        SetBGMVolume(GetBGMVolume());
        SetSEVolume(GetSEVolume());
    }
    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        bgmSource = GetComponent<AudioSource>();
        if (bgmSource == null)
        {
            bgmSource = gameObject.AddComponent<AudioSource>();
        }

        bgmSource.loop = true;
    }

    private void Start()
    {
         // Reapplies saved volumes at startup, in Start because the mixer ignores SetFloat during
         // Awake. A key that was never saved reads as 1, which is 0 dB.
         LoadVolume();
    }

    public void PlayBGM(AudioClip clip)
    {
        if (clip == null) return;
        bgmSource.clip = clip;
        bgmSource.Play();
    }

    // boxのクリップ名で指定する場合はこっち
    public void PlayBGMByName(string clipName)
    {
        if (bgmClips == null) return;

        // The first clip whose name matches is played, and null entries are skipped.
        foreach (AudioClip clip in bgmClips)
        {
            if (clip != null && clip.name == clipName)
            {
                PlayBGM(clip);
                return;
            }
        }

        Debug.LogWarning($"[AudioManager] BGM '{clipName}' が見つかりません");
    }
}
