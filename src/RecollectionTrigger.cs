/*
 * Shows a pulsing emission glow while the mouse ray points at this object or one of its children,
 * and on a left click within reach opens a generated yes/no dialog; choosing yes broadcasts a
 * Fungus message so that a flowchart block listening for it can play the recollection. Start
 * builds the hidden dialog and the glow materials, and Update then checks hover and click on every
 * frame. The isConfirmOpen flag links these parts: OpenConfirm sets it, which blocks further
 * clicks. Both button handlers clear it through CloseConfirm, which also relocks the cursor and
 * turns the first-person controller back on.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Fungus;
using TMPro;

public class RecollectionTrigger : MonoBehaviour
{
    [Header("Fungus設定（Message Received）")]
    [SerializeField] string blockName = "Recollection_01";

    [Header("確認ダイアログ")]
    [SerializeField] string confirmText = "この回想を見ますか？";
    /// <summary>
    /// When this is left empty, no title text object is built and the panel shows only the question
    /// and the buttons.
    /// </summary>
    [SerializeField] string recollectionTitle = "";

    [Header("クリック距離")]
    [SerializeField] float interactDistance = 4f;

    [Header("ホバー時の光る設定")]
    [SerializeField] Color glowColor        = new Color(0.8f, 0.8f, 1f, 1f);
    /// <summary>
    /// Peak multiplier on glowColor; the emission swings between zero and this value.
    /// </summary>
    [SerializeField] float glowIntensity    = 1.5f;
    /// <summary>
    /// Radians added to the sine phase per second; at 2, one full pulse takes about 3.1 seconds.
    /// </summary>
    [SerializeField] float glowSpeed        = 2f;

    // ===================== UI =====================
    GameObject confirmPanel;

    // ===================== 状態 =====================
    bool isConfirmOpen = false;

    // 光る効果用
    Renderer[]  renderers;
    /// <summary>
    /// These arrays share indexes with renderers: slot i holds the material to restore for
    /// renderers[i] and its emission copy.
    /// </summary>
    Material[]  originalMaterials;
    Material[]  glowMaterials;
    /// <summary>
    /// This is not reset when hovering ends, so a new hover resumes the pulse at the phase where it
    /// stopped.
    /// </summary>
    float       glowTimer = 0f;
    bool        isHovering = false;

    /// <summary>
    /// BuildConfirmUI must run before any click, since OpenConfirm activates the confirmPanel that
    /// it creates.
    /// </summary>
    void Start()
    {
        BuildConfirmUI();
        SetupGlow();
    }

    void Update()
    {
        // Without a main camera or a mouse device, neither hover nor click can be checked, so the
        // whole frame is skipped.
        if (Camera.main == null || Mouse.current == null) return;

        // Glows while the cursor's ray hits this object or a child within reach.
        bool hovering = Physics.Raycast(Camera.main.ScreenPointToRay(Mouse.current.position.ReadValue()),
                out RaycastHit hoverHit, interactDistance)
            && (hoverHit.transform == transform || hoverHit.transform.IsChildOf(transform));
        // The glow is reapplied on every hovered frame, while the originals come back only on the
        // one frame where hovering stops, detected through the previous isHovering value.
        if (hovering) UpdateGlow();
        else if (isHovering) ResetGlow();
        isHovering = hovering;

        // The hover glow above keeps running while the dialog is open; only new clicks are
        // blocked.
        if (isConfirmOpen) return;

        // ---- クリック検知 ----
        if (!Mouse.current.leftButton.wasPressedThisFrame) return;

        // Flowchart実行中はクリック無効
        var flowcharts = FindObjectsOfType<Flowchart>();
        // A running block in any flowchart, such as a recollection already playing, cancels the
        // click.
        foreach (var fc in flowcharts)
            if (fc.HasExecutingBlocks()) return;

        // クリック距離チェック
        float dist = Vector3.Distance(
            transform.position, Camera.main.transform.position);
        // Distance is measured from the camera to this object's pivot, not to the surface: with
        // interactDistance 4, a pivot 5 m away is rejected even if the surface is 3 m away.
        if (dist > interactDistance) return;

        // レイキャスト
        Ray ray = Camera.main.ScreenPointToRay(Mouse.current.position.ReadValue());
        // The ray stops at the first collider, so anything in front of this object blocks the
        // click.
        if (!Physics.Raycast(ray, out RaycastHit hit, interactDistance)) return;
        // Children count as hits, so colliders on child meshes also open the dialog.
        if (hit.transform != transform && !hit.transform.IsChildOf(transform)) return;

        OpenConfirm();
    }

    // ===================== 光る効果 =====================
    void SetupGlow()
    {
        renderers       = GetComponentsInChildren<Renderer>();
        glowMaterials   = new Material[renderers.Length];
        originalMaterials = new Material[renderers.Length];

        for (int i = 0; i < renderers.Length; i++)
        {
            // Reading Renderer.material creates a per-renderer material instance, and that
            // instance is what ResetGlow puts back.
            originalMaterials[i] = renderers[i].material;
            glowMaterials[i]     = new Material(renderers[i].material);
            // On shaders that use the _EMISSION keyword, such as Unity's Standard shader, the
            // emission color only shows once the keyword is enabled.
            glowMaterials[i].EnableKeyword("_EMISSION");
        }
    }

    void UpdateGlow()
    {
        // The sine is remapped from -1..1 to 0..1 and then scaled: with glowIntensity 1.5, a phase
        // of 0 gives 0.75 and a phase of π/2 gives 1.5.
        glowTimer += Time.deltaTime * glowSpeed;
        // ゆっくりパルスする
        float intensity = (Mathf.Sin(glowTimer) * 0.5f + 0.5f) * glowIntensity;

        for (int i = 0; i < renderers.Length; i++)
        {
            glowMaterials[i].SetColor("_EmissionColor",
                glowColor * intensity);
            // The renderer's material is swapped for the copy rather than edited, so the original
            // stays as it was for ResetGlow.
            renderers[i].material = glowMaterials[i];
        }
    }

    void ResetGlow()
    {
        // Guards the case where OnDestroy runs before Start has filled the arrays.
        if (renderers == null) return;
        for (int i = 0; i < renderers.Length; i++)
        {
            // Child renderers may already be destroyed when this runs from OnDestroy.
            if (renderers[i] != null)
                renderers[i].material = originalMaterials[i];
        }
    }

    // ===================== 確認ダイアログ =====================
    void OpenConfirm()
    {
        isConfirmOpen = true;
        confirmPanel.SetActive(true);
        // カーソルをロック解除

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible   = true;
        // The controller is searched for on each call rather than cached; if none is found, only
        // the cursor changes.
        var fpc = FindObjectOfType<FirstPersonController>();
        if (fpc != null) fpc.enabled = false;
    }

    // 「いいえ」→ ダイアログを閉じてカーソルを再ロック
    void CloseConfirm()
    {
        // StartRecollection also goes through here, so the cursor and controller are restored
        // before the recollection starts.
        isConfirmOpen = false;
        confirmPanel.SetActive(false);
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible   = false;
        var fpc = FindObjectOfType<FirstPersonController>();
        if (fpc != null) fpc.enabled = true;
    }

    // 「はい」→ 回想開始
    void StartRecollection()
    {
        CloseConfirm();

        // An empty block name still leaves the dialog closed; only the broadcast is skipped.
        if (string.IsNullOrEmpty(blockName))
        {
            Debug.LogWarning("[Recollection] Block Nameが設定されていません");
            return;
        }

        // フェードせずにFungusメッセージを直接送る
        Debug.Log($"[Recollection] BroadcastFungusMessage: {blockName}");
        // Every Flowchart receives the message, and the blocks whose Message Received handler
        // matches blockName start.
        Fungus.Flowchart.BroadcastFungusMessage(blockName);
    }


    // ===================== UIセットアップ =====================
    void BuildConfirmUI()
    {
        // Canvas
        var canvasGO = new GameObject($"RecollectionCanvas_{gameObject.name}");
        // The canvas is a new root object rather than a child of this trigger, so OnDestroy has to
        // remove it explicitly.
        var canvas   = canvasGO.AddComponent<Canvas>();
        canvas.renderMode   = RenderMode.ScreenSpaceOverlay;
        // Order 300 draws this overlay above overlay canvases that have a lower sorting order.
        canvas.sortingOrder = 300;
        canvasGO.AddComponent<UnityEngine.UI.CanvasScaler>();
        canvasGO.AddComponent<UnityEngine.UI.GraphicRaycaster>();

        // パネル
        confirmPanel = new GameObject("ConfirmPanel");
        confirmPanel.transform.SetParent(canvasGO.transform, false);
        var panelImg = confirmPanel.AddComponent<UnityEngine.UI.Image>();
        panelImg.color = new Color(0f, 0f, 0f, 0.88f);
        var panelRT = confirmPanel.GetComponent<RectTransform>();
        // The panel spans the middle half of the screen's width and 30% of its height, and the
        // zero offsets make it follow the anchors exactly.
        panelRT.anchorMin        = new Vector2(0.25f, 0.35f);
        panelRT.anchorMax        = new Vector2(0.75f, 0.65f);
        panelRT.offsetMin = panelRT.offsetMax = Vector2.zero;

        // タイトル
        if (!string.IsNullOrEmpty(recollectionTitle))
        {
            var titleGO = new GameObject("Title");
            titleGO.transform.SetParent(confirmPanel.transform, false);
            var titleRT = titleGO.AddComponent<RectTransform>();
            titleRT.anchorMin = new Vector2(0f, 0.65f);
            titleRT.anchorMax = new Vector2(1f, 1f);
            titleRT.offsetMin = new Vector2(15f, 5f);
            titleRT.offsetMax = new Vector2(-15f, -5f);
            var title = titleGO.AddComponent<TextMeshProUGUI>();
            title.text      = recollectionTitle;
            title.fontSize  = 22f;
            title.color     = new Color(0.8f, 0.8f, 1f);
            title.alignment = TextAlignmentOptions.Center;
        }

        // テキスト
        var textGO = new GameObject("ConfirmText");
        textGO.transform.SetParent(confirmPanel.transform, false);
        var textRT = textGO.AddComponent<RectTransform>();
        textRT.anchorMin = new Vector2(0f, 0.45f);
        textRT.anchorMax = new Vector2(1f, 0.85f);
        textRT.offsetMin = new Vector2(15f, 0f);
        textRT.offsetMax = new Vector2(-15f, 0f);
        var text      = textGO.AddComponent<TextMeshProUGUI>();
        text.text     = confirmText;
        text.fontSize = 24f;
        text.color    = Color.white;
        text.alignment = TextAlignmentOptions.Center;

        // ボタン（はい / いいえ）
        CreateButton(confirmPanel.transform, "YesButton", "は  い",
            new Vector2(0.10f, 0.05f), new Vector2(0.45f, 0.38f),
            new Color(0.15f, 0.45f, 0.15f),
            new UnityEngine.Events.UnityAction(StartRecollection));

        CreateButton(confirmPanel.transform, "NoButton", "いいえ",
            new Vector2(0.55f, 0.05f), new Vector2(0.90f, 0.38f),
            new Color(0.45f, 0.15f, 0.15f),
            new UnityEngine.Events.UnityAction(CloseConfirm));

        // The panel is built hidden, and OpenConfirm is the only place that shows it.
        confirmPanel.SetActive(false);
    }

    void CreateButton(Transform parent, string name, string label,
        Vector2 anchorMin, Vector2 anchorMax,
        Color color, UnityEngine.Events.UnityAction onClick)
    {
        var bgGO = new GameObject(name);
        bgGO.transform.SetParent(parent, false);
        var rt   = bgGO.AddComponent<RectTransform>();
        // Anchors are fractions of the panel; the 8 and 5 pixel offsets inset each button so that
        // neighbours do not touch.
        rt.anchorMin = anchorMin; rt.anchorMax = anchorMax;
        rt.offsetMin = new Vector2(8f, 5f);
        rt.offsetMax = new Vector2(-8f, -5f);

        var img = bgGO.AddComponent<UnityEngine.UI.Image>();
        img.color           = color;
        img.raycastTarget   = true;

        var btn = bgGO.AddComponent<UnityEngine.UI.Button>();
        // Both handlers passed in here, StartRecollection and CloseConfirm, end with the panel
        // hidden.
        btn.onClick.AddListener(onClick);

        var labelGO = new GameObject("Label");
        labelGO.transform.SetParent(bgGO.transform, false);
        var lrt = labelGO.AddComponent<RectTransform>();
        lrt.anchorMin = Vector2.zero; lrt.anchorMax = Vector2.one;
        lrt.offsetMin = lrt.offsetMax = Vector2.zero;
        var tmp = labelGO.AddComponent<TextMeshProUGUI>();
        tmp.text      = label;
        tmp.fontSize  = 26f;
        tmp.color     = Color.white;
        tmp.alignment = TextAlignmentOptions.Center;
        // The label ignores raycasts, so clicks land on the Image that carries the Button.
        tmp.raycastTarget = false;
    }

    void OnDestroy()
    {
        // Puts the original materials back before the object goes away.
        ResetGlow();
        // The confirm canvas is a root object, so it goes with the trigger here.
        if (confirmPanel != null) Destroy(confirmPanel.transform.parent.gameObject);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        // Draws the reach that the click check measures, centred on the pivot, in the editor.
        Gizmos.DrawWireSphere(transform.position, interactDistance);
    }
}
