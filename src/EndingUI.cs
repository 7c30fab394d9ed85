/*
 * Builds a full-screen black overlay with a centered text line on its own canvas at startup, then
 * fades it in or out on request. Awake keeps one instance and calls BuildUI, which creates every
 * object and keeps the panel, its CanvasGroup and the text in fields. The public Show and Hide
 * methods start the Fade coroutine, which changes only the CanvasGroup alpha and switches the
 * panel on and off around it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ゲーム終了時にENDロゴを表示するシーン常設コンポーネント。
/// どのシーンのFlowchartからも Message(FindGameObject → SendMessage) で呼ぶ。
///
/// 呼び出し例:
///   Flowchart.FindGameObject(EndingUI).SendMessage("ShowEnd")
///   Flowchart.FindGameObject(EndingUI).SendMessage("HideEnd")
///
/// Inspector設定:
///   - fadeDuration: フェード時間（秒）
/// </summary>
public class EndingUI : MonoBehaviour
{
    /// <summary>
    /// These text settings are read once in BuildUI during Awake, so changing them later does not
    /// touch the text already built.
    /// </summary>
    [Header("テキスト設定")]
    [SerializeField] private string endText       = "E N D";
    [SerializeField] private float fontSize       = 80f;
    [SerializeField] private Color textColor      = new Color(1, 1, 1, 1);
    [SerializeField] private float letterSpacing  = 20f;

    [Header("フェード時間")]
    [SerializeField] private float fadeDuration  = 2f;

    private CanvasGroup canvasGroup;
    private TextMeshProUGUI endTMP;
    private GameObject panelGO;

    public static EndingUI Instance { get; private set; }

    void Awake()
    {
        // A second copy destroys itself before BuildUI runs, so only the first instance builds a
        // canvas.
        if (Instance != null) { Destroy(gameObject); return; }
        Instance = this;
        BuildUI();
    }

    /// <summary>
    /// Every variant fades from fully hidden or fully shown, never from the current alpha. A Hide
    /// right after a Show therefore jumps to alpha 1 before fading out. Each one stops the fade
    /// still running, so the latest request wins.
    /// </summary>
    public void ShowEnd() { StopAllCoroutines(); StartCoroutine(Fade(0f, 1f, fadeDuration)); }
    /// <summary>
    /// The Fast and Slow variants use fixed durations of 0.3 and 4 seconds instead of fadeDuration.
    /// </summary>
    public void ShowEndFast() { StopAllCoroutines(); StartCoroutine(Fade(0f, 1f, 0.3f)); }
    public void ShowEndSlow() { StopAllCoroutines(); StartCoroutine(Fade(0f, 1f, 4f)); }
    public void HideEnd() { StopAllCoroutines(); StartCoroutine(Fade(1f, 0f, fadeDuration)); }
    public void HideEndFast() { StopAllCoroutines(); StartCoroutine(Fade(1f, 0f, 0.3f)); }

    private System.Collections.IEnumerator Fade(float from, float to, float duration)
    {
        // The panel is switched on first, because an inactive panel would show nothing while alpha
        // rises.
        panelGO.SetActive(true);
        float elapsed = 0f;

        while (elapsed < duration)
        {
            // Time.deltaTime is scaled time, so the fade halts while Time.timeScale is 0. Example:
            // from 0 to 1 over 2 seconds with 0.5 second frames gives alpha 0.25, 0.5, 0.75, then
            // 1.
            elapsed          += Time.deltaTime;
            canvasGroup.alpha = Mathf.Lerp(from, to, elapsed / duration);
            yield return null;
        }

        // Setting the exact end value matters when duration is zero or less and the loop never
        // runs; after a fade out, the panel is turned off entirely.
        canvasGroup.alpha = to;
        if (to <= 0f) panelGO.SetActive(false);
    }

    private void BuildUI()
    {
        var canvasGO = new GameObject("EndingCanvas");
        var canvas   = canvasGO.AddComponent<Canvas>();
        canvas.renderMode   = RenderMode.ScreenSpaceOverlay;
        // The high sorting order draws this overlay above overlay canvases with lower orders, such
        // as the media canvas at 50.
        canvas.sortingOrder = 500;
        canvasGO.AddComponent<CanvasScaler>();

        // Panel（CanvasGroupを持つ親）
        panelGO = new GameObject("Panel");
        panelGO.transform.SetParent(canvasGO.transform, false);
        // Fading this one CanvasGroup changes the background and the text together, since both are
        // its children.
        canvasGroup       = panelGO.AddComponent<CanvasGroup>();
        canvasGroup.alpha = 0f;
        StretchRect(panelGO.AddComponent<RectTransform>());

        // 黒背景（フルスクリーン）
        var bgGO    = new GameObject("Background");
        bgGO.transform.SetParent(panelGO.transform, false);
        var bgImage = bgGO.AddComponent<Image>();
        bgImage.color = new Color(0, 0, 0, 1f);
        StretchRect(bgImage.rectTransform);

        // ENDテキスト
        var textGO = new GameObject("EndText");
        textGO.transform.SetParent(panelGO.transform, false);
        var rect = textGO.AddComponent<RectTransform>();
        rect.anchorMin        = new Vector2(0.5f, 0.5f);
        rect.anchorMax        = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = Vector2.zero;
        rect.sizeDelta        = new Vector2(800f, 200f);

        endTMP                   = textGO.AddComponent<TextMeshProUGUI>();
        endTMP.text              = endText;
        endTMP.fontSize          = fontSize;
        endTMP.color             = textColor;
        endTMP.alignment         = TextAlignmentOptions.Center;
        endTMP.characterSpacing  = letterSpacing;

        // Starts hidden at alpha 0; only Fade turns it back on.
        panelGO.SetActive(false);
    }

    private void StretchRect(RectTransform rt)
    {
        // Anchors at the parent's corners with zero offsets make the rect fill its parent exactly.
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = rt.offsetMax = Vector2.zero;
    }
}
