/*
 * Runs a line-by-line dialogue box. The start calls store the speaker, lines and optional per-line
 * portraits, open the panel, disable the player controller and free the cursor. ShowLine types
 * each line one character per textSpeed seconds in a coroutine. In Update, a left click or E
 * either completes the line being typed or advances. Stepping past the last line closes the panel,
 * re-enables the controller and locks the cursor again. The UI references are assigned from
 * outside, as DialogueUIBuilder does.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class DialogueManager : MonoBehaviour
{
    public static DialogueManager Instance;

    [Header("共通UI")]
    public GameObject dialoguePanel;
    public TextMeshProUGUI dialogueText;
    public TextMeshProUGUI nameText;

    [Header("立ち絵ありUI")]
    public GameObject portraitPanel;
    public Image portraitImage;
    // StartDialogueWithPortraitで渡す

    [Header("立ち絵なしUI")]
    // StartDialogueで渡す

    private string[] currentLines;
    private Sprite[] currentPortraits;
    private string currentSpeakerName;
    private int currentIndex = 0;
    private bool isTyping = false;
    private bool dialogueActive = false;

    public float textSpeed = 0.05f;

    void Awake()
    {
        // Each Awake overwrites Instance, so the most recently woken manager receives calls, and
        // copies are not destroyed.
        Instance = this;
        dialoguePanel?.SetActive(false);
    }

    void Update()
    {
        if (!dialogueActive) return;

        if ((Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame)
         || (Keyboard.current != null && Keyboard.current.eKey.wasPressedThisFrame))
        {
            // A press during typing only completes the line, and a second press advances.
            if (isTyping) { SkipTyping(); return; }
            NextLine();
        }
    }

    // 立ち絵なし
    public void StartDialogue(string speakerName, string[] lines)
    {
        StartDialogueInternal(speakerName, lines, null);
    }

    // 立ち絵あり
    public void StartDialogueWithPortrait(string speakerName, string[] lines, Sprite[] portraits)
    {
        StartDialogueInternal(speakerName, lines, portraits);
    }

    private void StartDialogueInternal(string speakerName, string[] lines, Sprite[] portraits)
    {
        currentLines = lines;
        currentPortraits = portraits;
        currentSpeakerName = speakerName;
        currentIndex = 0;
        dialogueActive = true;

        dialoguePanel.SetActive(true);
        nameText.text = speakerName;

        bool usePortrait = portraits != null && portraits.Length > 0;
        portraitPanel.SetActive(usePortrait);

        ShowLine(currentIndex);

        FirstPersonController player = FindFirstObjectByType<FirstPersonController>();
        if (player != null) player.enabled = false;

        UnityEngine.Cursor.lockState = CursorLockMode.None;
        UnityEngine.Cursor.visible = true;
    }

    private void ShowLine(int index)
    {
        if (currentPortraits != null && index < currentPortraits.Length
            && currentPortraits[index] != null)
        {
            portraitImage.sprite = currentPortraits[index];
        }

        // Stops the previous typing coroutine so two never append to the text at once.
        StopAllCoroutines();
        StartCoroutine(TypeLine(currentLines[index]));
    }

    private System.Collections.IEnumerator TypeLine(string line)
    {
        isTyping = true;
        dialogueText.text = "";
        foreach (char c in line)
        {
            dialogueText.text += c;
            // At 0.05 s per character, a 20-character line takes about 1 s to appear.
            yield return new WaitForSeconds(textSpeed);
        }
        isTyping = false;
    }

    private void SkipTyping()
    {
        StopAllCoroutines();
        dialogueText.text = currentLines[currentIndex];
        isTyping = false;
    }

    private void NextLine()
    {
        currentIndex++;
        if (currentIndex < currentLines.Length)
        {
            ShowLine(currentIndex);
        }
        else
        {
            EndDialogue();
        }
    }

    private void EndDialogue()
    {
        dialogueActive = false;
        dialoguePanel.SetActive(false);

        FirstPersonController player = FindFirstObjectByType<FirstPersonController>();
        if (player != null) player.enabled = true;

        UnityEngine.Cursor.lockState = CursorLockMode.Locked;
        UnityEngine.Cursor.visible = false;
    }

    // 既存の他スクリプトとの互換用
    public void ShowHint(string text)
    {
        StartDialogue("", new string[] { text });
    }
}
