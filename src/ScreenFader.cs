using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Full-screen black fade. The first instance persists across scenes, and any later copy destroys itself.
/// </summary>
public class ScreenFader : MonoBehaviour
{
    public static ScreenFader Instance { get; private set; }

    private CanvasGroup canvasGroup;

    private void Awake()
    {
        if (Instance != null) { Destroy(gameObject); return; }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        BuildUI();
    }

    // Fades to black over duration. Yielding on the result waits for the end of the fade.
    public Coroutine FadeOutAsync(float duration) => StartCoroutine(FadeOut(duration));

    public void ResetFader()
    {
        StopAllCoroutines();
        canvasGroup.alpha = 0f;
    }

    private IEnumerator FadeOut(float duration)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            canvasGroup.alpha = Mathf.Lerp(0f, 1f, elapsed / duration);
            yield return null;
        }
        canvasGroup.alpha = 1f;
    }

    private void BuildUI()
    {
        // A child of this object, so the canvas is kept across scenes along with it.
        var canvasGO = new GameObject("ScreenFaderCanvas");
        canvasGO.transform.SetParent(transform, false);
        var canvas = canvasGO.AddComponent<Canvas>();
        canvas.renderMode   = RenderMode.ScreenSpaceOverlay;
        // Above the ending canvas (500), below DemoEnding's text (9998).
        canvas.sortingOrder = 9997;
        canvasGO.AddComponent<CanvasScaler>();

        RectTransform panel = UIHelper.CreatePanel(canvasGO.transform, "Fade", new Color(0, 0, 0, 1f));
        canvasGroup       = panel.gameObject.AddComponent<CanvasGroup>();
        canvasGroup.alpha = 0f;
    }
}
