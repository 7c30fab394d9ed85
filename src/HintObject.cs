/*
 * Shows a one-time on-screen hint when the player clicks this object from close range, choosing
 * the hint whose progress value equals currentProgress. Start builds an overlay canvas and a
 * floating "!" marker as scene roots, then subscribes to a GameProgress component found by tag so
 * currentProgress follows it; SetProgress can also set it directly. Each frame Update shows the
 * marker while a matching unfired entry exists, and on a nearby left click a raycast confirms the
 * hit before TryShowHint marks the entry fired and runs a fade-in, hold and fade-out coroutine.
 * LateUpdate keeps the marker above the object, and OnDestroy unsubscribes and destroys both
 * roots.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class HintObject : MonoBehaviour
{
    [System.Serializable]
    public class HintEntry
    {
        [Header("この進行度のとき")]
        public int progress;
        /// <summary>
        /// Set once in TryShowHint and never reset here, so each entry is shown at most once.
        /// </summary>
        [HideInInspector] public bool fired;
        [Header("表示するヒント")]
        [TextArea(1, 3)] public string hintText = "ヒントを入力";
    }

    [Header("ヒント一覧")]
    [SerializeField] private List<HintEntry> hints = new List<HintEntry>();
    [Header("クリック距離")]
    [SerializeField] private float interactDistance = 4f;
    [Header("ヒントUIの表示時間")]
    [SerializeField] private float displayDuration = 3f;
    /// <summary>
    /// Used for both fades; zero skips both loops, so alpha jumps straight to 1 and later to 0.
    /// </summary>
    [SerializeField] private float fadeDuration = 0.4f;

    [Header("ビックリマーク設定")]
    [SerializeField] private Vector3 indicatorOffset = new Vector3(0f, 2.5f, 0f);
    [SerializeField] private float indicatorSize = 5f;
    [SerializeField] private Color indicatorColor = Color.red;

    [Header("進行度")]
    public int currentProgress;

    private CanvasGroup hintCanvasGroup;
    private TextMeshProUGUI hintText;
    private GameObject indicatorObj;
    private TextMeshPro indicatorTMP;

    void Start()
    {
        // Update uses indicatorObj and hintText without null checks, relying on these having run
        // first.
        BuildHintUI();
        BuildIndicator();

        GameObject gp = GameObject.FindWithTag("GameProgress");
        if (gp != null)
        {
            GameProgress progress = gp.GetComponent<GameProgress>();
            if (progress != null)
            {
                // Subscribing before reading Current means any later change arrives through the
                // event.
                progress.OnProgressChanged += OnProgressChanged;
                currentProgress = progress.Current;
            }
        }
    }

    void OnDestroy()
    {
        // The object is looked up by tag again, so if it is already gone the handler is not
        // removed.
        GameObject gp = GameObject.FindWithTag("GameProgress");
        if (gp != null)
        {
            GameProgress progress = gp.GetComponent<GameProgress>();
            if (progress != null)
                progress.OnProgressChanged -= OnProgressChanged;
        }

        // The marker was created without a parent, so it outlives this object unless destroyed
        // here.
        if (indicatorObj != null)
            Destroy(indicatorObj);
        // The hint canvas is a root object too.
        if (hintCanvasGroup != null)
            Destroy(hintCanvasGroup.transform.parent.gameObject);
    }

    void OnProgressChanged(int progress)
    {
        currentProgress = progress;
    }

    void Update()
    {
        // Without a main camera the marker keeps whatever active state it last had.
        if (Camera.main == null) return;

        bool show = IsClickable();
        // Visibility depends only on progress and the fired flag, so the marker shows at any
        // distance.
        indicatorObj.SetActive(show);

        if (Mouse.current == null) return;

        if (!Mouse.current.leftButton.wasPressedThisFrame) return;

        // Example: with the camera 5 units away and interactDistance 4, the click is ignored
        // before any raycast.
        float dist = Vector3.Distance(transform.position, Camera.main.transform.position);
        if (dist > interactDistance) return;

        Ray ray = Camera.main.ScreenPointToRay(Mouse.current.position.ReadValue());
        if (!Physics.Raycast(ray, out RaycastHit hit, interactDistance)) return;

        // The first hit must be this object or a child; any collider in front blocks the click.
        if (hit.transform != transform && !hit.transform.IsChildOf(transform)) return;

        TryShowHint();
    }

    bool IsClickable()
    {
        HintEntry entry = hints.Find(h => h.progress == currentProgress);
        return entry != null && !entry.fired;
    }

    void TryShowHint()
    {
        HintEntry entry = hints.Find(h => h.progress == currentProgress);
        if (entry == null || entry.fired) return;

        entry.fired = true;
        indicatorObj.SetActive(false);
        // Cancels a hint still playing; the new fade-in restarts from alpha 0.
        StopAllCoroutines();
        StartCoroutine(ShowHintUI(entry.hintText));
    }

    IEnumerator ShowHintUI(string text)
    {
        hintText.text = text;

        float elapsed = 0f;
        // Example: fadeDuration 0.4 at 60 fps takes about 24 frames, alpha rising about 0.04 per
        // frame.
        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;
            hintCanvasGroup.alpha = Mathf.Lerp(0f, 1f, elapsed / fadeDuration);
            yield return null;
        }
        hintCanvasGroup.alpha = 1f;

        yield return new WaitForSeconds(displayDuration);

        elapsed = 0f;
        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;
            hintCanvasGroup.alpha = Mathf.Lerp(1f, 0f, elapsed / fadeDuration);
            yield return null;
        }
        hintCanvasGroup.alpha = 0f;
    }

    public void SetProgress(int progress)
    {
        currentProgress = progress;
    }

    void BuildIndicator()
    {
        indicatorObj = new GameObject("HintIndicator");
        // Set in world space because the marker has no parent; LateUpdate repeats this so it
        // follows the object.
        indicatorObj.transform.position = transform.position + indicatorOffset;

        indicatorTMP = indicatorObj.AddComponent<TextMeshPro>();
        indicatorTMP.text = "!";
        indicatorTMP.fontSize = indicatorSize;
        indicatorTMP.color = indicatorColor;
        indicatorTMP.alignment = TextAlignmentOptions.Center;
        indicatorTMP.fontStyle = FontStyles.Bold;
        indicatorTMP.sortingOrder = 10;

        // Starts hidden; Update decides visibility from the first frame.
        indicatorObj.SetActive(false);
    }

    void LateUpdate()
    {
        if (indicatorObj == null) return;

        indicatorObj.transform.position = transform.position + indicatorOffset;

        if (Camera.main != null)
            indicatorObj.transform.forward = Camera.main.transform.forward;
    }

    void BuildHintUI()
    {
        // Each HintObject gets its own overlay canvas; sortingOrder 100 draws it above canvases
        // with lower order.
        GameObject canvasObj = new GameObject("HintCanvas_" + gameObject.name);
        Canvas canvas = canvasObj.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 100;
        canvasObj.AddComponent<CanvasScaler>();

        GameObject panelObj = new GameObject("HintPanel");
        panelObj.transform.SetParent(canvasObj.transform, false);
        hintCanvasGroup = panelObj.AddComponent<CanvasGroup>();
        // CanvasGroup alpha also hides the child text, keeping the whole panel invisible until a
        // hint plays.
        hintCanvasGroup.alpha = 0f;

        Image panelImg = panelObj.AddComponent<Image>();
        panelImg.color = new Color(0f, 0f, 0f, 0.75f);

        RectTransform panelRect = panelObj.GetComponent<RectTransform>();
        // Covers 60% of the screen width, from 10% to 25% of its height; zero offsets make it fill
        // that anchor box exactly.
        panelRect.anchorMin = new Vector2(0.2f, 0.1f);
        panelRect.anchorMax = new Vector2(0.8f, 0.25f);
        panelRect.offsetMin = panelRect.offsetMax = Vector2.zero;

        GameObject textObj = new GameObject("HintText");
        textObj.transform.SetParent(panelObj.transform, false);
        RectTransform textRect = textObj.AddComponent<RectTransform>();
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        // Insets the text 15 units from the panel's sides and 10 from its top and bottom.
        textRect.offsetMin = new Vector2(15f, 10f);
        textRect.offsetMax = new Vector2(-15f, -10f);

        hintText = textObj.AddComponent<TextMeshProUGUI>();
        hintText.fontSize = 24f;
        hintText.color = Color.white;
        hintText.alignment = TextAlignmentOptions.Center;
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        // The check measures from the camera, while the sphere is drawn around the object.
        Gizmos.DrawWireSphere(transform.position, interactDistance);
    }
}
