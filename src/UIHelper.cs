/*
 * Builds code-made UI pieces. Each element is a fresh child attached through CreateChild without
 * keeping a world position, then laid out by Place from anchors, an anchored position and a size
 * delta. CreateButton and CreateSlider reuse CreateText for their labels, while CreatePanel
 * stretches over its parent instead of being placed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Builds the parts of a code-made UI: canvas, panel, text, button and slider.
/// </summary>
public static class UIHelper
{
    // Screen-space overlay canvas with a scaler and a raycaster, on a new object of that name.
    public static Canvas CreateCanvas(string name)
    {
        // The canvas is a new root object; callers attach elements to its transform.
        var canvasGO = new GameObject(name);
        var canvas   = canvasGO.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvasGO.AddComponent<CanvasScaler>();
        canvasGO.AddComponent<GraphicRaycaster>();
        return canvas;
    }

    // Stretched over the whole parent.
    public static RectTransform CreatePanel(Transform parent, string name, Color color)
    {
        var go = CreateChild(parent, name);
        var img = go.AddComponent<Image>();
        img.color = color;
        RectTransform rt = img.rectTransform;
        // Anchors at both corners with zero offsets make the panel grow and shrink with its
        // parent.
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = rt.offsetMax = Vector2.zero;
        return rt;
    }

    public static TextMeshProUGUI CreateText(Transform parent, string name, string text,
        Vector2 anchorMin, Vector2 anchorMax, Vector2 anchoredPosition, Vector2 size,
        float fontSize, Color color, TextAlignmentOptions alignment)
    {
        var go = CreateChild(parent, name);
        Place(go.AddComponent<RectTransform>(), anchorMin, anchorMax, anchoredPosition, size);
        var tmp = go.AddComponent<TextMeshProUGUI>();
        tmp.text      = text;
        tmp.fontSize  = fontSize;
        tmp.color     = color;
        tmp.alignment = alignment;
        return tmp;
    }

    public static Button CreateButton(Transform parent, string name, string label,
        Vector2 anchorMin, Vector2 anchorMax, Vector2 anchoredPosition, Vector2 size,
        Color bgColor, Color textColor, float fontSize)
    {
        var go = CreateChild(parent, name);
        var img = go.AddComponent<Image>();
        img.color = bgColor;
        Place(img.rectTransform, anchorMin, anchorMax, anchoredPosition, size);
        var btn = go.AddComponent<Button>();

        // The label fills the button, centred, and lets clicks through to its Image.
        var tmp = CreateText(go.transform, "Label", label, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero,
            fontSize, textColor, TextAlignmentOptions.Center);
        tmp.raycastTarget = false;
        return btn;
    }

    // A 0 to 1 slider centred at anchoredPosition, with its label to the left.
    public static Slider CreateSlider(Transform parent, string name, string label, Vector2 anchoredPosition, Vector2 size)
    {
        var go = CreateChild(parent, name);
        // Both anchors sit at the parent's centre, so size is the slider's real size and
        // anchoredPosition is an offset from that centre.
        var center = new Vector2(0.5f, 0.5f);
        Place(go.AddComponent<RectTransform>(), center, center, anchoredPosition, size);
        var slider = go.AddComponent<Slider>();
        slider.minValue = 0f;
        slider.maxValue = 1f;

        // The label is anchored to the slider's left edge, centred 70 to its left and 120 wide. It
        // therefore spans from 130 to 10 left of the slider, leaving a gap of 10.
        CreateText(go.transform, "Label", label, new Vector2(0f, 0.5f), new Vector2(0f, 0.5f),
            new Vector2(-70f, 0f), new Vector2(120f, size.y), 22, Color.white, TextAlignmentOptions.Center);
        return slider;
    }

    private static GameObject CreateChild(Transform parent, string name)
    {
        // SetParent with false keeps local values, so a new child starts at its parent's origin
        // instead of holding a world position.
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// sizeDelta is the real size only when both anchors meet. With stretched anchors it is added
    /// to the parent's size, so a zero size with anchors 0 and 1 fills the parent, as the button
    /// label does.
    /// </summary>
    private static void Place(RectTransform rt, Vector2 anchorMin, Vector2 anchorMax, Vector2 anchoredPosition, Vector2 size)
    {
        rt.anchorMin        = anchorMin;
        rt.anchorMax        = anchorMax;
        rt.anchoredPosition = anchoredPosition;
        rt.sizeDelta        = size;
    }
}
