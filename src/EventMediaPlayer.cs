/*
 * Shows full-screen event images and looping silent videos on one overlay canvas, and keeps a
 * second video player ready in the background so a preloaded clip can appear without waiting.
 * BuildUI makes two image layers, one video layer, two render textures and two players. PreloadCo
 * prepares a clip on the standby player and starts it. PlayVideoCo either swaps the standby player
 * and its texture into the active role or prepares the clip on the active player directly. Showing
 * an image pauses both players and cancels a pending video start, and each kind hides the other's
 * layers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using System.Collections;

/// <summary>
/// CG表示とVideo再生の統合コンポーネント。
/// どのシーンのFlowchartからも Message(FindGameObject → SendMessage) で呼ぶ。
///
/// 呼び出し例（Flowchart の Message コマンド）:
///   Flowchart.FindGameObject(EventMediaPlayer).SendMessage("HideCG")
///   Flowchart.FindGameObject(EventMediaPlayer).SendMessage("PlayVideo", 0)  ← 引数付き
///
/// 配置:
///   シーンに空のGameObjectを1つ作り EventMediaPlayer をアタッチ
/// </summary>
public class EventMediaPlayer : MonoBehaviour
{
    [Header("イベントCG")]
    [SerializeField] private Sprite[] cgImages;

    [Header("イベント動画")]
    [SerializeField] private VideoClip[] videoClips;

    /// <summary>
    /// cgA and cgB take turns receiving each new image; cgUsingA names the layer the next ShowCG
    /// will fill, so after a ShowCG the visible image is on the other layer.
    /// </summary>
    private RawImage  cgA, cgB, videoDisplay;
    private VideoPlayer activePlayer;
    private VideoPlayer standbyPlayer;
    private RenderTexture activeRT, standbyRT;
    private bool cgUsingA = true;
    /// <summary>
    /// standbyReady and standbyIndex together record which clip the standby player holds prepared
    /// and playing; isPreloading blocks a second preload while one is still waiting.
    /// </summary>
    private bool standbyReady = false;
    private bool isPreloading = false;
    private bool hasLooped = false;
    /// <summary>
    /// -1 means no clip.
    /// </summary>
    private int standbyIndex = -1;
    private int currentIndex = -1;
    /// <summary>
    /// Holds the latest PlayVideo coroutine so ShowCG and StopVideo can cancel a start that is
    /// still waiting for preparation.
    /// </summary>
    private Coroutine playRoutine;

    public static EventMediaPlayer Instance { get; private set; }

    void Awake()
    {
        if (Instance != null) { Destroy(gameObject); return; }
        Instance = this;
        BuildUI();
    }

    // ========== CG ==========

    public void ShowCG(int i)     => StartCoroutine(ShowCGCo(i));
    /// <summary>
    /// All three run the same coroutine, so Fast and Slow switch at once, just like ShowCG; the
    /// Hide variants below behave the same way.
    /// </summary>
    public void ShowCGFast(int i) => StartCoroutine(ShowCGCo(i));
    public void ShowCGSlow(int i) => StartCoroutine(ShowCGCo(i));
    public void HideCG()     => StartCoroutine(HideCGCo());
    public void HideCGFast() => StartCoroutine(HideCGCo());
    public void HideCGSlow() => StartCoroutine(HideCGCo());

    private IEnumerator ShowCGCo(int index)
    {
        // An index outside cgImages does nothing and leaves the current image and video as they
        // are.
        if (index < 0 || index >= cgImages.Length) yield break;

        activePlayer.Pause();
        standbyPlayer.Pause();
        // With this cleared, a later PlayVideo of the preloaded index prepares the clip again
        // instead of swapping.
        standbyReady = false;
        // A video still preparing would start over the CG once ready, so it is dropped too.
        if (playRoutine != null) StopCoroutine(playRoutine);

        videoDisplay.gameObject.SetActive(false);

        RawImage newImg = cgUsingA ? cgA : cgB;
        RawImage oldImg = cgUsingA ? cgB : cgA;

        // MakeRawImage leaves alpha at 0, so the alpha must be raised here or the image would stay
        // invisible.
        newImg.texture = cgImages[index].texture;
        newImg.gameObject.SetActive(true);
        SetAlpha(newImg, 1f);
        oldImg.gameObject.SetActive(false);

        // Example: starting with cgUsingA true, the first image goes on cgA and the flag becomes
        // false; the second goes on cgB, cgA is hidden, and the flag returns to true.
        cgUsingA = !cgUsingA;
        yield return null;
    }

    private IEnumerator HideCGCo()
    {
        // Because ShowCGCo flips the flag after filling a layer, the last filled layer is the one
        // the flag does not point to.
        RawImage visibleImg = cgUsingA ? cgB : cgA;
        visibleImg.gameObject.SetActive(false);
        yield return null;
    }

    // ========== Video ==========

    public void PreloadVideo(int i) => StartCoroutine(PreloadCo(i));
    /// <summary>
    /// Parameterless entry points for indexes 0 to 18, for callers that cannot pass an argument.
    /// </summary>
    public void PreloadVideo0() => StartCoroutine(PreloadCo(0));
    public void PreloadVideo1() => StartCoroutine(PreloadCo(1));
    public void PreloadVideo2() => StartCoroutine(PreloadCo(2));
    public void PreloadVideo3() => StartCoroutine(PreloadCo(3));
    public void PreloadVideo4() => StartCoroutine(PreloadCo(4));
    public void PreloadVideo5() => StartCoroutine(PreloadCo(5));
    public void PreloadVideo6() => StartCoroutine(PreloadCo(6));
    public void PreloadVideo7() => StartCoroutine(PreloadCo(7));
    public void PreloadVideo8() => StartCoroutine(PreloadCo(8));
    public void PreloadVideo9() => StartCoroutine(PreloadCo(9));
    public void PreloadVideo10() => StartCoroutine(PreloadCo(10));
    public void PreloadVideo11() => StartCoroutine(PreloadCo(11));
    public void PreloadVideo12() => StartCoroutine(PreloadCo(12));
    public void PreloadVideo13() => StartCoroutine(PreloadCo(13));
    public void PreloadVideo14() => StartCoroutine(PreloadCo(14));
    public void PreloadVideo15() => StartCoroutine(PreloadCo(15));
    public void PreloadVideo16() => StartCoroutine(PreloadCo(16));
    public void PreloadVideo17() => StartCoroutine(PreloadCo(17));
    public void PreloadVideo18() => StartCoroutine(PreloadCo(18));

    private IEnumerator PreloadCo(int index)
    {
        if (index < 0 || index >= videoClips.Length) yield break;

        // Preload実行中ならスキップ
        if (isPreloading) yield break;
        // 同じindexがStandbyに入っていたらスキップ
        if (standbyReady && standbyIndex == index) yield break;

        isPreloading  = true;
        standbyReady  = false;

        // The standby player renders only into standbyRT, which nothing displays until a swap, so
        // it can play out of sight.
        standbyPlayer.Pause();
        standbyPlayer.clip            = videoClips[index];
        standbyPlayer.targetTexture   = standbyRT;
        standbyPlayer.Prepare();
        yield return new WaitUntil(() => standbyPlayer.isPrepared);

        // The clip starts looping at once, so after a swap it shows from whatever point it has
        // reached, with no seek to the start.
        standbyPlayer.isLooping = true;
        standbyPlayer.Play();
        standbyReady = true;
        standbyIndex = index;
        isPreloading = false;

        Debug.Log($"[Media] Preload{index} 完了・再生中");
    }

    /// <summary>
    /// The coroutine is stored so ShowCG and StopVideo can cancel it while it waits.
    /// </summary>
    public void PlayVideo(int index) => playRoutine = StartCoroutine(PlayVideoCo(index));
    /// <summary>
    /// All three variants stop at once; none of them fades.
    /// </summary>
    public void StopVideo()     => StartCoroutine(StopVideoCo());
    public void StopVideoFast() => StartCoroutine(StopVideoCo());
    public void StopVideoSlow() => StartCoroutine(StopVideoCo());

    private IEnumerator PlayVideoCo(int index)
    {
        if (index < 0 || index >= videoClips.Length) yield break;

        cgA.gameObject.SetActive(false);
        cgB.gameObject.SetActive(false);
        // hasLooped starts at false for each new clip, and OnLoop sets it when the active player
        // reaches its loop point.
        hasLooped = false;

        if (standbyReady && standbyIndex == index)
        {
            // Preload済み → スワップ
            Debug.Log($"[Media] Video{index} Preload済み→即表示");

            // The outgoing player is paused before the swap so it sits idle as the new standby.
            // Its texture is swapped with it, so the display reads the player that is now active.
            activePlayer.Pause();

            // VideoPlayerスワップ
            VideoPlayer tmp = activePlayer;
            activePlayer    = standbyPlayer;
            standbyPlayer   = tmp;

            // RenderTextureスワップ
            RenderTexture tmpRT = activeRT;
            activeRT            = standbyRT;
            standbyRT           = tmpRT;

            standbyReady = false;
            // Clearing the standby record sends a repeated PlayVideo of this index down the
            // prepare path, since the standby now holds the old clip.
            standbyIndex = -1;

            videoDisplay.texture = activeRT;
            videoDisplay.gameObject.SetActive(true);
            SetAlpha(videoDisplay, 1f);

            currentIndex = index;
        }
        else
        {
            // Preload未完了 or 別index → Prepareから
            Debug.Log($"[Media] Video{index} Prepareから実行");

            activePlayer.Pause();
            activePlayer.clip          = videoClips[index];
            activePlayer.targetTexture = activeRT;
            activePlayer.Prepare();
            // The display keeps its previous state until preparation ends, and ShowCG or StopVideo
            // can end this wait by stopping playRoutine.
            yield return new WaitUntil(() => activePlayer.isPrepared);
            activePlayer.isLooping = true;
            activePlayer.Play();

            currentIndex         = index;
            videoDisplay.texture = activeRT;
            videoDisplay.gameObject.SetActive(true);
            SetAlpha(videoDisplay, 1f);
        }

        // 二重登録を避けてイベント登録
        activePlayer.loopPointReached -= OnLoop;
        activePlayer.loopPointReached += OnLoop;
    }

    // ループ完了時にフラグだけ立てる
    void OnLoop(VideoPlayer vp)
    {
        hasLooped = true;
    }

    // ========== 共通 ==========

    private IEnumerator StopVideoCo()
    {
        // A video still preparing is dropped too, or it would start after the stop.
        if (playRoutine != null) StopCoroutine(playRoutine);
        // Does nothing else if no video is on screen.
        if (!videoDisplay.gameObject.activeSelf) yield break;

        // Only the active player is paused; a preloaded standby clip keeps playing out of sight.
        activePlayer.Pause();
        videoDisplay.gameObject.SetActive(false);
        currentIndex = -1;
        yield return null;
    }

    private void SetAlpha(RawImage img, float a)
    {
        Color c = img.color;
        c.a      = a;
        img.color = c;
    }

    // ========== UI構築 ==========

    private void BuildUI()
    {
        var canvasGO = new GameObject("EventMediaCanvas");
        var canvas   = canvasGO.AddComponent<Canvas>();
        canvas.renderMode   = RenderMode.ScreenSpaceOverlay;
        // Order 50 draws this canvas below overlays with higher orders, such as the ending canvas
        // at 500.
        canvas.sortingOrder = 50;
        canvasGO.AddComponent<CanvasScaler>();

        cgA          = MakeRawImage(canvasGO.transform, "CGA");
        cgB          = MakeRawImage(canvasGO.transform, "CGB");
        // Created after the two image layers, the video layer is the last child and draws over
        // them if both are active.
        videoDisplay = MakeRawImage(canvasGO.transform, "VideoDisplay");

        // Each player gets its own 1280 by 720 texture with no depth buffer, so a swap only trades
        // references and never redirects a player's output.
        activeRT  = new RenderTexture(1280, 720, 0);
        standbyRT = new RenderTexture(1280, 720, 0);
        activeRT.Create();
        standbyRT.Create();

        activePlayer  = MakeVideoPlayer(canvasGO.transform, "VP_Active",  activeRT);
        standbyPlayer = MakeVideoPlayer(canvasGO.transform, "VP_Standby", standbyRT);
    }

    private VideoPlayer MakeVideoPlayer(Transform parent, string name, RenderTexture rt)
    {
        var go  = new GameObject(name);
        go.transform.SetParent(parent, false);
        var vp = go.AddComponent<VideoPlayer>();
        vp.playOnAwake        = false;
        vp.renderMode         = VideoRenderMode.RenderTexture;
        vp.targetTexture      = rt;
        vp.isLooping          = true;
        // skipOnDrop false makes the player show every frame instead of dropping frames to keep
        // time; with audio output off, clips play silent.
        vp.skipOnDrop         = false;
        vp.audioOutputMode    = VideoAudioOutputMode.None;
        return vp;
    }

    private RawImage MakeRawImage(Transform parent, string name)
    {
        var go  = new GameObject(name);
        go.transform.SetParent(parent, false);
        var img = go.AddComponent<RawImage>();
        img.rectTransform.anchorMin        = Vector2.zero;
        img.rectTransform.anchorMax        = Vector2.one;
        img.rectTransform.offsetMin        = img.rectTransform.offsetMax = Vector2.zero;
        img.color                          = new Color(1, 1, 1, 0);
        go.SetActive(false);
        return img;
    }

    private void OnDestroy()
    {
        // The null checks cover a duplicate that destroyed itself in Awake before BuildUI made the
        // textures.
        activeRT?.Release();
        standbyRT?.Release();
    }
}
