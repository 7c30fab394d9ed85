/*
 * Runs the in-game pause menu. Escape toggles between OpenPause and ClosePause, which together
 * freeze or restore Time.timeScale, turn the first-person controller off or on, and free or lock
 * the cursor. Start wires each button and both volume sliders, and the sliders pass their values
 * straight to the audio manager.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseMenu : MonoBehaviour
{
    [Header("パネル")]
    public GameObject pausePanel;
    public GameObject optionPanel;

    [Header("ポーズボタン")]
    public Button saveButton;
    public Button loadButton;
    public Button optionButton;
    public Button titleButton;
    public Button resumeButton;

    [Header("オプション内スライダー")]
    public Slider bgmSlider;
    public Slider seSlider;

    /// <summary>
    /// Only OpenPause and ClosePause change this, and Escape reads it to pick which of the two to
    /// call next.
    /// </summary>
    private bool isPaused = false;
    private FirstPersonController playerController;

    void Start()
    {
        playerController = FindFirstObjectByType<FirstPersonController>();
        pausePanel.SetActive(false);
        optionPanel.SetActive(false);

        saveButton.onClick.AddListener(OnSave);
        loadButton.onClick.AddListener(OnLoad);
        optionButton.onClick.AddListener(OnOption);
        titleButton.onClick.AddListener(OnTitle);
        resumeButton.onClick.AddListener(ClosePause);

        // スライダー初期値セット
        if (AudioManager.Instance != null)
        {
            // These values are set before the listeners below are added, so this first assignment
            // does not echo back into SetBGMVolume or SetSEVolume.
            bgmSlider.value = AudioManager.Instance.GetBGMVolume();
            seSlider.value = AudioManager.Instance.GetSEVolume();
        }

        bgmSlider.onValueChanged.AddListener(v => AudioManager.Instance?.SetBGMVolume(v));
        seSlider.onValueChanged.AddListener(v => AudioManager.Instance?.SetSEVolume(v));
    }

    void Update()
    {
        if (UnityEngine.InputSystem.Keyboard.current != null &&
            UnityEngine.InputSystem.Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            if (isPaused)
                ClosePause();
            else
                OpenPause();
        }
    }

    void OpenPause()
    {
        isPaused = true;
        pausePanel.SetActive(true);
        optionPanel.SetActive(false);
        // Update still runs at a scale of 0, which is why Escape can close the menu again.
        Time.timeScale = 0f;
        if (playerController != null) playerController.enabled = false;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    void ClosePause()
    {
        isPaused = false;
        pausePanel.SetActive(false);
        optionPanel.SetActive(false);
        Time.timeScale = 1f;
        if (playerController != null) playerController.enabled = true;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    void OnSave()
    {
        SaveLoadManager.Instance?.Save();
        Debug.Log("セーブしました");
    }

    void OnLoad()
    {
        Time.timeScale = 1f;
        SaveLoadManager.Instance?.Load();
    }

    void OnOption()
    {
        bool show = !optionPanel.activeSelf;
        optionPanel.SetActive(show);
    }

    void OnTitle()
    {
        // Time.timeScale is global and stays at 0 across a scene load, so it is restored first.
        Time.timeScale = 1f;
        SceneLoader.LoadTitle("TitleScene");
    }
}
