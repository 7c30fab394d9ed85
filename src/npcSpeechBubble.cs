/*
 * Shows a floating line of text above an NPC while a Player-tagged collider is within range. One
 * coroutine polls for the player every half second, and another waits a random interval and then
 * plays ShowBubble to completion if the player is near. ShowBubble fades the text and drives
 * currentFloatY. LateUpdate places the bubble each frame from the NPC position, that value and a
 * sine wobble. The bubble is a separate, unparented object, so this component creates, hides and
 * destroys it itself.
 */
using UnityEngine;
using TMPro;
using System.Collections;

public class NPCSpeechBubble : MonoBehaviour
{
    [Header("セリフ一覧（ランダムで表示）")]
    [TextArea(1, 3)]
    public string[] speeches = new[]
    {
        "いい天気だなあ",
        "今日のランチどうしようかな",
        "あ、猫だ",
        "疲れたなあ…"
    };

    [Header("表示距離")]
    public float showDistance = 6f;

    [Header("タイミング設定")]
    public float minInterval = 3f;
    public float maxInterval = 7f;
    public float displayDuration = 4f;

    [Header("フェード設定")]
    public float fadeInTime = 1.2f;
    public float fadeOutTime = 1.8f;

    [Header("フォント設定")]
    public float fontSize = 2.8f;
    public Color textColor = new Color(0.85f, 0.85f, 0.95f);
    public float maxAlpha = 0.75f;

    [Header("浮遊設定")]
    public Vector3 offset = new Vector3(0f, 2.2f, 0f);
    public float floatAmount = 0.4f;
    public float wobbleSpeed = 0.8f;  // ゆらゆら速さ
    public float wobbleAmount = 0.03f; // ゆらゆら量

    private bool playerNearby = false;
    private GameObject bubbleObj;
    private TextMeshPro tmp;
    private float wobbleTimer;
    private bool isShowing = false;
    private float currentFloatY;

    void Start()
    {
        CreateBubble();
        StartCoroutine(CheckPlayerLoop());
        StartCoroutine(SpeechLoop());
    }

    void OnValidate()
    {
        // OnValidate runs in the editor when inspector values change, so font size edits reach a
        // live bubble.
        if (tmp != null) tmp.fontSize = fontSize;
    }

    void CreateBubble()
    {
        bubbleObj = new GameObject($"SpeechBubble_{gameObject.name}");
        // The bubble is created with no parent, so it does not follow the NPC on its own;
        // LateUpdate repositions it using only offset.y.
        bubbleObj.transform.position = transform.position + Vector3.up * offset.y;

        tmp = bubbleObj.AddComponent<TextMeshPro>();
        tmp.fontSize = fontSize;
        tmp.alignment = TextAlignmentOptions.Center;
        tmp.color = new Color(textColor.r, textColor.g, textColor.b, 0f);
        tmp.fontStyle = FontStyles.Italic;
        tmp.characterSpacing = 3;
        tmp.overflowMode = TextOverflowModes.Overflow;
        tmp.enableWordWrapping = false;
        tmp.rectTransform.sizeDelta = new Vector2(10f, 2f);

        bubbleObj.AddComponent<BillboardFace>();
        bubbleObj.SetActive(false);
    }

    void LateUpdate()
    {
        if (bubbleObj == null || !bubbleObj.activeSelf) return;

        // ゆらゆら浮遊
        wobbleTimer += Time.deltaTime * wobbleSpeed;
        float wobble = Mathf.Sin(wobbleTimer) * wobbleAmount;
        // With the defaults, wobbleSpeed 0.8 gives a period of about 7.9 seconds and a swing of
        // ±0.03 units.
        bubbleObj.transform.position = transform.position + Vector3.up * (offset.y + currentFloatY + wobble);
    }

    IEnumerator CheckPlayerLoop()
    {
        while (true)
        {
            // Only colliders are found, so a player with no collider is never detected, and
            // playerNearby can lag by up to 0.5 seconds.
            Collider[] hits = Physics.OverlapSphere(transform.position, showDistance);
            playerNearby = false;
            foreach (var c in hits)
            {
                if (c.CompareTag("Player"))
                {
                    playerNearby = true;
                    break;
                }
            }
            yield return new WaitForSeconds(0.5f);
        }
    }

    IEnumerator SpeechLoop()
    {
        while (true)
        {
            float wait = Random.Range(minInterval, maxInterval);
            yield return new WaitForSeconds(wait);

            // The length check stops the int Random.Range below from returning 0 for an empty
            // array and indexing past its end.
            if (playerNearby && speeches.Length > 0)
            {
                string text = speeches[Random.Range(0, speeches.Length)];
                // Waiting on ShowBubble keeps bubbles from overlapping. With the defaults, each
                // line shown adds 1.2 + 4 + 1.8 = 7 seconds before the next wait starts.
                yield return StartCoroutine(ShowBubble(text));
            }
        }
    }

    IEnumerator ShowBubble(string text)
    {
        isShowing = true;
        bubbleObj.SetActive(true);
        tmp.text = text;
        // With no parent, localPosition is world space here, so this snaps to near the world
        // origin until LateUpdate runs.
        bubbleObj.transform.localPosition = offset;
        // A random phase keeps several NPCs from wobbling in step.
        wobbleTimer = Random.Range(0f, 100f);

        // ── フェードイン + 浮かび上がる ──
        float elapsed = 0f;
        Vector3 startPos = offset - new Vector3(0, 0.15f, 0);

        while (elapsed < fadeInTime)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.SmoothStep(0f, 1f, elapsed / fadeInTime);

            // LateUpdate places the bubble, so the rise goes through currentFloatY.
            currentFloatY = Mathf.Lerp(startPos.y, offset.y, t) - offset.y;

            // alphaは0からだんだん上がる（透明なところから現れる）
            float a = Mathf.Lerp(0f, maxAlpha, t);
            tmp.color = new Color(textColor.r, textColor.g, textColor.b, a);

            yield return null;
        }
        // A fadeInTime of zero skips the loop, so the full alpha is set here.
        tmp.color = new Color(textColor.r, textColor.g, textColor.b, maxAlpha);

        // ── 表示中（ゆっくり上昇し続ける） ──
        elapsed = 0f;
        while (elapsed < displayDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / displayDuration;
            // This starts at 0, where the fade-in ended, and with floatAmount 0.4 it reaches 0.24
            // by the end of the display.
            currentFloatY = Mathf.Lerp(0f, floatAmount * 0.6f, t);
            yield return null;
        }

        // ── フェードアウト（上に抜けていく感じ） ──
        elapsed = 0f;
        float fadeStartY = currentFloatY;
        float startAlpha = tmp.color.a;

        while (elapsed < fadeOutTime)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.SmoothStep(0f, 1f, elapsed / fadeOutTime);

            // 上に抜けていく
            currentFloatY = Mathf.Lerp(fadeStartY, fadeStartY + 0.2f, t);
            tmp.color = new Color(textColor.r, textColor.g, textColor.b,
                Mathf.Lerp(startAlpha, 0f, t));

            // 少し縮小して消える
            float scale = Mathf.Lerp(1f, 0.9f, t);
            bubbleObj.transform.localScale = Vector3.one * scale;

            yield return null;
        }

        // リセット
        tmp.color = new Color(textColor.r, textColor.g, textColor.b, 0f);
        bubbleObj.transform.localPosition = offset;
        bubbleObj.transform.localScale = Vector3.one;
        currentFloatY = 0f;
        bubbleObj.SetActive(false);
        isShowing = false;
    }

    void OnEnable()
    {
        if (bubbleObj == null) return;
        bubbleObj.SetActive(false);
        // Start only runs once, so re-enabling restarts the loops here.
        StartCoroutine(CheckPlayerLoop());
        StartCoroutine(SpeechLoop());
    }

    void OnDisable()
    {
        if (bubbleObj != null) bubbleObj.SetActive(false);
        isShowing = false;
        // Stops the loops as well, which leaves currentFloatY as it was; OnEnable restarts them.
        StopAllCoroutines();
    }

    void OnDestroy()
    {
        // The bubble is not a child, so without this it would stay in the scene after the NPC is
        // destroyed.
        if (bubbleObj != null) Destroy(bubbleObj);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 1f, 1f, 0.3f);
        // This draws the detection radius that CheckPlayerLoop uses in the Scene view.
        Gizmos.DrawWireSphere(transform.position, showDistance);
    }
}
