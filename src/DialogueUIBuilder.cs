/*
 * Builds the dialogue UI in code under a new canvas and attaches a DialogueManager to that canvas,
 * with its panel, texts and portrait references filled in. BuildUI first destroys any canvas it
 * built earlier, so calling it again replaces the UI instead of stacking copies. builtCanvas holds
 * the latest canvas, or null after DestroyUI. The panel starts hidden, and the manager shows it
 * when a dialogue starts.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DialogueUIBuilder : MonoBehaviour
{
    [HideInInspector]
    public GameObject builtCanvas;

    public void BuildUI()
    {
        DestroyUI();

        // Canvas
        Canvas canvas = UIHelper.CreateCanvas("DialogueCanvas");
        // Sorting order 5 draws the dialogue under overlay canvases with higher orders.
        canvas.sortingOrder = 5;
        builtCanvas = canvas.gameObject;

        // ダイアログパネル（画面下部）
        GameObject panel = new GameObject("DialoguePanel");
        panel.transform.SetParent(canvas.transform, false);

        RectTransform panelRect = panel.AddComponent<RectTransform>();
        // Both anchors sit on the bottom edge, so the offsets give an absolute height: from 10 to
        // 220 pixels up, 210 tall, inset 20 on each side.
        panelRect.anchorMin = new Vector2(0.0f, 0.0f);
        panelRect.anchorMax = new Vector2(1.0f, 0.0f);
        panelRect.offsetMin = new Vector2(20, 10);
        panelRect.offsetMax = new Vector2(-20, 220);

        Image panelImage = panel.AddComponent<Image>();
        panelImage.color = new Color(0.05f, 0.05f, 0.1f, 0.92f);

        // --- 立ち絵パネル（左側）---
        GameObject portraitPanel = new GameObject("PortraitPanel");
        portraitPanel.transform.SetParent(panel.transform, false);

        RectTransform portraitPanelRect = portraitPanel.AddComponent<RectTransform>();
        // 左端に固定、縦はパネル全体に広げる
        portraitPanelRect.anchorMin = new Vector2(0f, 0f);
        portraitPanelRect.anchorMax = new Vector2(0f, 1f);
        portraitPanelRect.offsetMin = new Vector2(10, 10);   // 左端から10px内側
        portraitPanelRect.offsetMax = new Vector2(190, -10); // 180px幅

        Image portraitPanelBg = portraitPanel.AddComponent<Image>();
        portraitPanelBg.color = new Color(0.1f, 0.1f, 0.2f);

        // --- 立ち絵画像（Aspect Ratioで比率を自動維持）---
        GameObject portraitImageObj = new GameObject("PortraitImage");
        portraitImageObj.transform.SetParent(portraitPanel.transform, false);

        // The portrait panel is 180 × 190 (210 tall minus 10 at the top and bottom), so this image
        // area is 170 × 180 before preserveAspect fits the sprite inside it.
        RectTransform portraitImageRect = portraitImageObj.AddComponent<RectTransform>();
        portraitImageRect.anchorMin = Vector2.zero;
        portraitImageRect.anchorMax = Vector2.one;
        portraitImageRect.offsetMin = new Vector2(5, 5);
        portraitImageRect.offsetMax = new Vector2(-5, -5);

        Image portraitImage = portraitImageObj.AddComponent<Image>();
        portraitImage.color = Color.white;
        // Aspect Ratio相当の設定：preserveAspectをtrueにすると元の比率を保つ
        portraitImage.preserveAspect = true;

        // --- テキストエリア（右側）---
        GameObject textArea = new GameObject("TextArea");
        textArea.transform.SetParent(panel.transform, false);

        // Starts 210 px from the left, 20 past the portrait panel's right edge at 190 px, and
        // stretches to 15 px from the right.
        RectTransform textAreaRect = textArea.AddComponent<RectTransform>();
        textAreaRect.anchorMin = Vector2.zero;
        textAreaRect.anchorMax = Vector2.one;
        textAreaRect.offsetMin = new Vector2(210, 10); // 立ち絵パネルの右から
        textAreaRect.offsetMax = new Vector2(-15, -10);

        // 名前テキスト
        GameObject nameObj = new GameObject("NameText");
        nameObj.transform.SetParent(textArea.transform, false);

        RectTransform nameRect = nameObj.AddComponent<RectTransform>();
        // Top-left half of the text area, 45 px tall, hanging down from the top edge.
        nameRect.anchorMin = new Vector2(0f, 1f);
        nameRect.anchorMax = new Vector2(0.5f, 1f);
        nameRect.offsetMin = new Vector2(0, -45);
        nameRect.offsetMax = new Vector2(0, 0);

        TextMeshProUGUI nameText = nameObj.AddComponent<TextMeshProUGUI>();
        nameText.text = "名前";
        nameText.fontSize = 24;
        nameText.color = new Color(0.8f, 0.9f, 1f);
        nameText.fontStyle = FontStyles.Bold;

        // セリフテキスト
        GameObject textObj = new GameObject("DialogueText");
        textObj.transform.SetParent(textArea.transform, false);

        RectTransform textRect = textObj.AddComponent<RectTransform>();
        // Fills the text area below the 50 px kept for the name at the top, so the 45 px name row
        // and the lines do not overlap.
        textRect.anchorMin = new Vector2(0f, 0f);
        textRect.anchorMax = new Vector2(1f, 1f);
        textRect.offsetMin = new Vector2(5, 10);
        textRect.offsetMax = new Vector2(-5, -50);

        TextMeshProUGUI dialogueText = textObj.AddComponent<TextMeshProUGUI>();
        dialogueText.text = "";
        dialogueText.fontSize = 22;
        dialogueText.color = Color.white;
        dialogueText.alignment = TextAlignmentOptions.TopLeft;

        // 次へ矢印
        GameObject arrowObj = new GameObject("NextIcon");
        arrowObj.transform.SetParent(panel.transform, false);

        RectTransform arrowRect = arrowObj.AddComponent<RectTransform>();
        // Both anchors sit at the bottom-right corner, so anchoredPosition places a fixed 30 × 30
        // box 20 px in from that corner.
        arrowRect.anchorMin = new Vector2(1f, 0f);
        arrowRect.anchorMax = new Vector2(1f, 0f);
        arrowRect.anchoredPosition = new Vector2(-20, 20);
        arrowRect.sizeDelta = new Vector2(30, 30);

        TextMeshProUGUI arrowText = arrowObj.AddComponent<TextMeshProUGUI>();
        arrowText.text = "▼";
        arrowText.fontSize = 20;
        arrowText.color = new Color(0.8f, 0.8f, 0.8f, 0.8f);
        arrowText.alignment = TextAlignmentOptions.Center;

        panel.SetActive(false);

        // DialogueManagerをアタッチ
        DialogueManager manager = builtCanvas.AddComponent<DialogueManager>();
        manager.dialoguePanel = panel;
        manager.dialogueText = dialogueText;
        manager.nameText = nameText;
        manager.portraitPanel = portraitPanel;
        manager.portraitImage = portraitImage;
    }

    public void DestroyUI()
    {
        if (builtCanvas != null)
        {
            // Destroy takes effect at the end of the frame, so the reference is cleared now and a
            // rebuild in the same call creates a fresh canvas.
            Destroy(builtCanvas);
            builtCanvas = null;
        }
    }
}
