/*
 * Builds the pause menu entirely in code. It makes a canvas holding a dimmed pause panel with a
 * centred box of five buttons, and a separate options panel with two volume sliders and a close
 * button. Both panels start hidden. A PauseMenu is then added to the canvas and handed every
 * panel, button and slider so it can wire the behaviour. BuildUI calls DestroyUI first, so
 * repeated builds leave one canvas.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PauseUIBuilder : MonoBehaviour
{
    /// <summary>
    /// This is the root of the last build and is null when nothing is built. Destroying it also
    /// removes the PauseMenu attached to it.
    /// </summary>
    [HideInInspector] public GameObject builtCanvas;

    public void BuildUI()
    {
        DestroyUI();

        Canvas canvas = UIHelper.CreateCanvas("PauseCanvas");
        // Canvases with a lower sorting order render beneath this one.
        canvas.sortingOrder = 10;
        builtCanvas = canvas.gameObject;
        Transform root = canvas.transform;

        // ── ポーズパネル（中央メニュー） ──
        RectTransform pausePanel = UIHelper.CreatePanel(root, "PausePanel", new Color(0, 0, 0, 0.6f));

        // MenuBox
        GameObject menuGO = new GameObject("MenuBox");
        menuGO.transform.SetParent(pausePanel, false);
        RectTransform menuRT = menuGO.AddComponent<RectTransform>();
        menuRT.anchorMin = new Vector2(0.5f, 0.5f);
        menuRT.anchorMax = new Vector2(0.5f, 0.5f);
        // The box spans ±215 units vertically. The title at y 165 (height 55) tops out at 192.5,
        // and the last button at y -185 ends at -212.5, so everything fits inside.
        menuRT.sizeDelta = new Vector2(360, 430);
        menuRT.anchoredPosition = Vector2.zero;
        var menuBg = menuGO.AddComponent<Image>();
        menuBg.color = new Color(0.1f, 0.1f, 0.2f, 0.97f);

        // タイトル
        UIHelper.CreateText(menuGO.transform, "PauseTitle", "P A U S E",
            new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0, 165), new Vector2(300, 55),
            34, Color.white, TextAlignmentOptions.Center);

        Color btnColor = new Color(0.2f, 0.2f, 0.35f);
        Vector2 btnSize = new Vector2(280, 55);

        // 各ボタン
        Button resumeBtn = UIHelper.CreateButton(menuGO.transform, "ResumeButton", "ゲームに戻る",
            new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0, 95), btnSize,
            new Color(0.15f, 0.35f, 0.2f), Color.white, 28);

        Button saveBtn = UIHelper.CreateButton(menuGO.transform, "SaveButton", "セーブ",
            new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0, 25), btnSize,
            btnColor, Color.white, 28);

        Button loadBtn = UIHelper.CreateButton(menuGO.transform, "LoadButton", "ロード",
            new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0, -45), btnSize,
            btnColor, Color.white, 28);

        Button optionBtn = UIHelper.CreateButton(menuGO.transform, "OptionButton", "オプション",
            new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0, -115), btnSize,
            btnColor, Color.white, 28);

        Button titleBtn = UIHelper.CreateButton(menuGO.transform, "TitleButton", "タイトルへ",
            new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0, -185), btnSize,
            new Color(0.3f, 0.1f, 0.1f), Color.white, 28);

        // ── オプションパネル ──
        RectTransform optionPanel = UIHelper.CreatePanel(root, "OptionPanel", new Color(0.08f, 0.08f, 0.18f, 0.98f));
        optionPanel.anchorMin = new Vector2(0.3f, 0.2f);
        optionPanel.anchorMax = new Vector2(0.7f, 0.8f);
        // Zero offsets make the panel exactly the anchored region, 40% of the canvas width and 60%
        // of its height, so it scales with resolution. It is created after the pause panel, so it
        // draws over it.
        optionPanel.offsetMin = optionPanel.offsetMax = Vector2.zero;

        UIHelper.CreateText(optionPanel, "OptionTitle", "オプション",
            new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0, 130), new Vector2(300, 60),
            36, Color.white, TextAlignmentOptions.Center);

        Slider bgmSlider = UIHelper.CreateSlider(optionPanel, "BGMSlider", "BGM音量",
            new Vector2(0, 30), new Vector2(280, 30));

        Slider seSlider = UIHelper.CreateSlider(optionPanel, "SESlider", "SE音量",
            new Vector2(0, -40), new Vector2(280, 30));

        Button closeBtn = UIHelper.CreateButton(optionPanel, "CloseButton", "閉じる",
            new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0, -120), new Vector2(200, 50),
            new Color(0.3f, 0.3f, 0.4f), Color.white, 24);
        // This hides the options without going through PauseMenu, which only toggles them from the
        // option button.
        closeBtn.onClick.AddListener(() => optionPanel.gameObject.SetActive(false));

        optionPanel.gameObject.SetActive(false);
        pausePanel.gameObject.SetActive(false);

        // ── PauseMenu コンポーネント追加 ──
        PauseMenu pm = builtCanvas.AddComponent<PauseMenu>();
        pm.pausePanel = pausePanel.gameObject;
        pm.optionPanel = optionPanel.gameObject;
        pm.resumeButton = resumeBtn;
        pm.saveButton = saveBtn;
        pm.loadButton = loadBtn;
        pm.optionButton = optionBtn;
        pm.titleButton = titleBtn;
        pm.bgmSlider = bgmSlider;
        pm.seSlider = seSlider;
    }

    public void DestroyUI()
    {
        if (builtCanvas != null)
        {
            Destroy(builtCanvas);
            builtCanvas = null;
        }
    }
}
