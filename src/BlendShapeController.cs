/*
 * Animates blend-shape weights (0–100) on one SkinnedMeshRenderer, either smoothly through
 * AnimateShape coroutines or instantly. Fixed-step wrappers for shapes 0 to 3 let event callers
 * pick a target without arguments, and SetShape takes any index, value and duration. Running
 * animations are not cancelled, so two on the same shape both write each frame until each ends,
 * and the one that finishes last sets the final weight.
 */
using System.Collections;
using UnityEngine;

public class BlendShapeController : MonoBehaviour
{
    [Header("対象のSkinnedMeshRenderer")]
    [SerializeField] private SkinnedMeshRenderer skinnedMesh;

    [Header("アニメーション時間（秒）")]
    [SerializeField] private float defaultDuration = 0.5f;

    // ---- 0% ~ 100% の段階設定 ----

    // ---- 0番シェイプの段階 ----
    public void SetShape0_0() => StartCoroutine(AnimateShape(0, 0f, defaultDuration));
    public void SetShape0_25() => StartCoroutine(AnimateShape(0, 25f, defaultDuration));
    public void SetShape0_50() => StartCoroutine(AnimateShape(0, 50f, defaultDuration));
    public void SetShape0_75() => StartCoroutine(AnimateShape(0, 75f, defaultDuration));
    public void SetShape0_100() => StartCoroutine(AnimateShape(0, 100f, defaultDuration));

    // ---- 1番シェイプの段階 ----
    public void SetShape1_0() => StartCoroutine(AnimateShape(1, 0f, defaultDuration));
    public void SetShape1_25() => StartCoroutine(AnimateShape(1, 25f, defaultDuration));
    public void SetShape1_50() => StartCoroutine(AnimateShape(1, 50f, defaultDuration));
    public void SetShape1_75() => StartCoroutine(AnimateShape(1, 75f, defaultDuration));
    public void SetShape1_100() => StartCoroutine(AnimateShape(1, 100f, defaultDuration));

    // ---- 2番シェイプの段階 ----
    public void SetShape2_0() => StartCoroutine(AnimateShape(2, 0f, defaultDuration));
    public void SetShape2_25() => StartCoroutine(AnimateShape(2, 25f, defaultDuration));
    public void SetShape2_50() => StartCoroutine(AnimateShape(2, 50f, defaultDuration));
    public void SetShape2_75() => StartCoroutine(AnimateShape(2, 75f, defaultDuration));
    public void SetShape2_100() => StartCoroutine(AnimateShape(2, 100f, defaultDuration));

    // ---- 3番シェイプの段階 ----
    public void SetShape3_0() => StartCoroutine(AnimateShape(3, 0f, defaultDuration));
    public void SetShape3_25() => StartCoroutine(AnimateShape(3, 25f, defaultDuration));
    public void SetShape3_50() => StartCoroutine(AnimateShape(3, 50f, defaultDuration));
    public void SetShape3_75() => StartCoroutine(AnimateShape(3, 75f, defaultDuration));
    public void SetShape3_100() => StartCoroutine(AnimateShape(3, 100f, defaultDuration));

    // ---- 即時切り替え（アニメーションなし・すぐ100にしたい時に使う）----
    public void SetShape0_100Fast() => skinnedMesh?.SetBlendShapeWeight(0, 100f);
    public void SetShape1_100Fast() => skinnedMesh?.SetBlendShapeWeight(1, 100f);
    public void SetShape2_100Fast() => skinnedMesh?.SetBlendShapeWeight(2, 100f);
    public void SetShape3_100Fast() => skinnedMesh?.SetBlendShapeWeight(3, 100f);

    // リセット
    public void ResetAll()
    {
        if (skinnedMesh == null) return;
        // Starts one coroutine per blend shape on the shared mesh, each easing from its current
        // weight to 0 over defaultDuration.
        for (int i = 0; i < skinnedMesh.sharedMesh.blendShapeCount; i++)
            StartCoroutine(AnimateShape(i, 0f, defaultDuration));
    }

    public void ResetAllFast()
    {
        if (skinnedMesh == null) return;
        for (int i = 0; i < skinnedMesh.sharedMesh.blendShapeCount; i++)
            skinnedMesh.SetBlendShapeWeight(i, 0f);
    }

    // インデックスと値を直接指定したい場合
    public void SetShape(int index, float value, float duration = -1f)
    {
        // Any negative duration, including the default -1, falls back to defaultDuration. A
        // duration of 0 skips the loop, so the weight jumps straight to the value.
        float d = duration < 0 ? defaultDuration : duration;
        StartCoroutine(AnimateShape(index, value, d));
    }

    private IEnumerator AnimateShape(int index, float targetValue, float duration)
    {
        if (skinnedMesh == null) yield break;
        // An index outside the mesh's blend shapes ends the coroutine without changing anything.
        if (index < 0 || index >= skinnedMesh.sharedMesh.blendShapeCount) yield break;

        // Starts from the current weight, so a call made mid-animation continues from wherever the
        // shape is.
        float startValue = skinnedMesh.GetBlendShapeWeight(index);
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // SmoothStep eases in and out: a quarter of the way through, t is about 0.156, so
            // moving 0 to 100 over 0.5 s gives a weight of 15.6 after 0.125 s.
            float t = Mathf.SmoothStep(0f, 1f, elapsed / duration);
            skinnedMesh.SetBlendShapeWeight(index, Mathf.Lerp(startValue, targetValue, t));
            yield return null;
        }

        // Guarantees the exact target, including when duration is 0 or less and the loop never
        // runs.
        skinnedMesh.SetBlendShapeWeight(index, targetValue);
    }
}
