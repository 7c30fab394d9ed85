/*
 * Plays the demo ending: it disables the first-person controller, fades the screen out, then fades
 * two text lines in and out on an overlay canvas it builds itself. It then unlocks the cursor,
 * resets the screen fader and loads the title scene. Awake builds the UI at once, so textGroup
 * exists before StartDemoEnding runs. Each stage waits for the previous one, so the text part
 * alone takes 5 seconds with the defaults.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// 体験版のエンディングシーケンスを制御するクラス
/// フェードアウト → テキスト表示 → フェードアウト → タイトルシーン遷移 の順で実行する
/// 
/// 使い方：
/// 1. 空オブジェクトを作りこのスクリプトをアタッチする
/// 2. Inspectorでテキスト・タイミング設定を入力
/// 3. FungusのCall Methodで StartDemoEnding を呼ぶ
/// </summary>
public class DemoEnding : MonoBehaviour
{
    [Header("表示テキスト")]
    [SerializeField] private string line1 = "体験版はここまでです。";
    [SerializeField] private string line2 = "プレイしていただきありがとうございました。";

    [Header("タイミング設定")]
    [SerializeField] private float fadeOutDuration = 1f;   // 画面フェードアウト時間
    [SerializeField] private float textFadeIn = 1f;        // テキストフェードイン時間
    [SerializeField] private float displayDuration = 3f;   // テキスト表示時間
    [SerializeField] private float textFadeOut = 1f;       // テキストフェードアウト時間

    [Header("タイトルシーン名")]
    [SerializeField] private string titleSceneName = "TitleScene"; // FungusのSceneNameと合わせる

    // ---- シーン内部で使うUI ----
    private CanvasGroup textGroup;
    public static DemoEnding Instance { get; private set; }

    private void Awake()
    {
        // A second copy destroys itself before building any UI, so only one ending canvas is
        // created.
        if (Instance != null) { Destroy(gameObject); return; }
        Instance = this;
        BuildUI();
    }

    // ---- 外部から呼ぶメイン処理 ----
    public void StartDemoEnding()
    {
        StartCoroutine(DemoEndingSequence());
    }

    private IEnumerator DemoEndingSequence()
    {
        // プレイヤーの操作を止める
        FirstPersonController player = FindObjectOfType<FirstPersonController>();
        // Only the first controller found is disabled, and if none exists the ending still runs.
        if (player != null) player.enabled = false;

        // 画面フェードアウト
        if (ScreenFader.Instance != null)
            yield return ScreenFader.Instance.FadeOutAsync(fadeOutDuration);
        else
            yield return new WaitForSeconds(fadeOutDuration);

        // テキスト表示
        textGroup.gameObject.SetActive(true);
        yield return StartCoroutine(FadeGroup(0f, 1f, textFadeIn));
        yield return new WaitForSeconds(displayDuration);
        yield return StartCoroutine(FadeGroup(1f, 0f, textFadeOut));

        // フェーダーをリセット（次のゲーム開始時に使えるように）
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        if (ScreenFader.Instance != null)
            ScreenFader.Instance.ResetFader();

        // タイトルシーンに遷移
        SceneManager.LoadScene(titleSceneName);
    }

    private IEnumerator FadeGroup(float from, float to, float duration)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // elapsed/duration can pass 1 on the last frame. Lerp clamps it, and the line after
            // the loop sets the exact end value, which also covers a duration of 0.
            textGroup.alpha = Mathf.Lerp(from, to, elapsed / duration);
            yield return null;
        }
        textGroup.alpha = to;
    }

    // ---- UI生成 ----
    private void BuildUI()
    {
        GameObject root = new GameObject("DemoEndingCanvas");
        Canvas canvas = root.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // A sorting order of 9998 draws this canvas above overlay canvases with lower orders, such
        // as the dialogue canvas at 5.
        canvas.sortingOrder = 9998;
        root.AddComponent<CanvasScaler>();

        // テキストグループ
        GameObject textRoot = new GameObject("TextGroup");
        textRoot.transform.SetParent(root.transform, false);
        textGroup = textRoot.AddComponent<CanvasGroup>();
        textGroup.alpha = 0f;

        RectTransform rt = textRoot.GetComponent<RectTransform>();
        if (rt == null) rt = textRoot.AddComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = rt.offsetMax = Vector2.zero;

        // 1行目
        CreateText(textRoot.transform, "Line1", line1,
            new Vector2(0f, 0.55f), new Vector2(1f, 0.65f));

        // 2行目
        CreateText(textRoot.transform, "Line2", line2,
            new Vector2(0f, 0.42f), new Vector2(1f, 0.52f));

        textRoot.SetActive(false);
    }

    private void CreateText(Transform parent, string name, string text,
        Vector2 anchorMin, Vector2 anchorMax)
    {
        GameObject obj = new GameObject(name);
        obj.transform.SetParent(parent, false);

        RectTransform rt = obj.AddComponent<RectTransform>();
        rt.anchorMin = anchorMin;
        rt.anchorMax = anchorMax;
        rt.offsetMin = rt.offsetMax = Vector2.zero;

        TextMeshProUGUI tmp = obj.AddComponent<TextMeshProUGUI>();
        tmp.text = text;
        tmp.fontSize = 36;
        tmp.color = Color.white;
        tmp.alignment = TextAlignmentOptions.Center;
    }
}
