/*
 * Each test drives the started game with text commands passed to Run: waits, key presses and
 * holds, clicks, button and slider presses, mouse looks, dialogue lines and messages sent to named
 * objects. It then reads components back by object name and checks their state or the captured
 * log. Assertions read the state at the moment the preceding commands reached, so ranges and
 * tolerances sit around the expected point of each ease or fade. GameTest's setup starts a fresh
 * game before each test.
 */
using Fungus;
using NUnit.Framework;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

// One test per feature, run through the example's scene and commands.
public class FeatureTests : GameTest
{
    [Test]
    public void Volume_OptionSlidersSetMixerDecibelsAndSavedValues()
    {
        // The leading wait 1 gets past the start delay, after which the GameStart test expects the
        // opening to have begun. The slider values then map to decibels: 20·log10(0.5) ≈ -6.02,
        // and 0 is expected to land on -80 rather than negative infinity.
        Run("wait 1", "press escape", "button OptionButton", "slider BGMSlider 0.5", "slider SESlider 0");
        var mixer = Get<AudioManager>("AudioManager").audioMixer;
        mixer.GetFloat("BGMVolume", out float bgm);
        mixer.GetFloat("SEVolume", out float se);
        Assert.That(bgm, Is.EqualTo(-6.02f).Within(0.01f));
        Assert.That(se, Is.EqualTo(-80f).Within(0.01f));
        // The saved pref keeps the slider value 0.5, not its decibel form.
        Assert.That(PlayerPrefs.GetFloat("BGMVolume"), Is.EqualTo(0.5f));
    }

    [Test]
    public void Bgm_PlaysByNameAndWarnsOnUnknownName()
    {
        // Nothing is sent after Night, so the expected Night clip also shows that a failed lookup
        // leaves the playing track alone.
        Run("wait 1", "send AudioManager PlayBGMByName Night", "send AudioManager PlayBGMByName Nothing", "wait 0.5");
        var source = Get<AudioSource>("AudioManager");
        Assert.That(source.clip.name, Is.EqualTo("Night"));
        Assert.That(source.isPlaying && source.loop);
        StringAssert.Contains("BGM 'Nothing' が見つかりません", Log);
    }

    [Test]
    public void BgmPlayer_PlaysSwitchesWithFadeAndStops()
    {
        Run("wait 1", "send BGMPlayer PlayBGM2", "wait 0.5");
        var bgm = Get<BGMPlayer>("BGMPlayer");
        var source = Get<AudioSource>("BGMPlayer");
        Assert.That(bgm.CurrentIndex, Is.EqualTo(2));
        // CurrentTime should match the 0.5 s waited, give or take 0.02.
        Assert.That(bgm.CurrentTime, Is.EqualTo(0.5f).Within(0.02f));
        // A quarter second into PlayWithFade 4, the old index is still current while the volume is
        // already below 0.6, so the old track fades out before the switch. By 1.25 s the new clip
        // plays at full volume.
        Run("send BGMPlayer PlayWithFade 4", "wait 0.25");
        Assert.That(bgm.CurrentIndex, Is.EqualTo(2));
        Assert.That(source.volume, Is.LessThan(0.6f));
        Run("wait 1");
        Assert.That(source.clip.name, Is.EqualTo("BGM4"));
        Assert.That(source.volume, Is.EqualTo(1f));
        Run("send BGMPlayer StopBGM");
        // StopBGM is expected to reset CurrentIndex to -1 as well as stop the source.
        Assert.That(bgm.CurrentIndex, Is.EqualTo(-1));
        Assert.That(source.isPlaying, Is.False);
    }

    [Test]
    public void Radios_PlayingOneStopsTheOther()
    {
        Run("wait 1", "send Radio1 Play", "wait 0.5", "send Radio2 Play", "wait 0.5");
        var radio1 = Get<AudioSource>("Radio1");
        var radio2 = Get<AudioSource>("Radio2");
        // Playing Radio2 is expected to stop Radio1 without any message to Radio1.
        Assert.That(radio1.isPlaying, Is.False);
        Run("send Radio2 Pause", "wait 0.5");
        Assert.That(radio2.isPlaying, Is.False);
        Run("send Radio2 UnPause", "wait 0.5");
        Assert.That(radio2.isPlaying);
        // The 1 s counts the 0.5 s before Pause and the 0.5 s after UnPause, but not the 0.5 s
        // spent paused, so pausing keeps the position.
        Assert.That(radio2.time, Is.EqualTo(1f).Within(0.02f));
        Run("send Radio2 Stop");
        Assert.That(radio2.isPlaying, Is.False);
    }

    [Test]
    public void BlendShapes_EaseSetAtOnceAndReset()
    {
        Run("wait 1", "send BlendShapeController SetShape1_50", "wait 0.25");
        var mesh = Get<SkinnedMeshRenderer>("BlendShapeController");
        // After 0.25 s the eased weight lies strictly between 0 and 50. By 0.55 s it has arrived,
        // and the Fast variant sets shape 3 with no wait in between.
        Assert.That(mesh.GetBlendShapeWeight(1), Is.GreaterThan(0f).And.LessThan(50f));
        Run("wait 0.3", "send BlendShapeController SetShape3_100Fast");
        Assert.That(mesh.GetBlendShapeWeight(1), Is.EqualTo(50f));
        Assert.That(mesh.GetBlendShapeWeight(3), Is.EqualTo(100f));
        // Called directly with a last argument of 0, SetShape is expected to change shape 0 before
        // any frame runs.
        Get<BlendShapeController>("BlendShapeController").SetShape(0, 80f, 0f);
        Assert.That(mesh.GetBlendShapeWeight(0), Is.EqualTo(80f));
        Run("send BlendShapeController ResetAll", "wait 0.6");
        // ResetAll is expected to bring all four weights, indices 0 to 3, back to 0 within 0.6 s.
        for (int i = 0; i < 4; i++) Assert.That(mesh.GetBlendShapeWeight(i), Is.EqualTo(0f));
    }

    [Test]
    public void TriggerZone_PlayerEntryRunsTheMessageBlockAndHidesTheMarker()
    {
        Run("wait 1");
        var marker = Find("FungusIndicator_ColliderFungusTrigger");
        Assert.That(marker.activeSelf);
        // Holding s for 1 s walks the player backward into the zone. The flowchart should then be
        // running the block that the log names.
        Run("hold s 1");
        Assert.That(Get<ColliderFungusTrigger>("ColliderFungusTrigger").Fired);
        Assert.That(marker.activeSelf, Is.False);
        Assert.That(Get<Flowchart>("GameStartController").HasExecutingBlocks());
        StringAssert.Contains("Block EnterZone started", Log);
    }

    [Test]
    public void DemoEnding_FadesShowsTheLinesAndGoesToTheTitle()
    {
        Run("wait 1", "send DemoEnding StartDemoEnding", "wait 0.5");
        // Half a second into the ending the player is already disabled and the fade is about
        // halfway.
        Assert.That(Player.enabled, Is.False);
        Assert.That(Get<CanvasGroup>("Fade").alpha, Is.InRange(0.3f, 0.7f));
        Run("wait 1");
        Assert.That(Find("TextGroup").activeSelf);
        Assert.That(Get<CanvasGroup>("TextGroup").alpha, Is.InRange(0.3f, 0.7f));
        // By 1.5 s the fade is complete while the text group is still fading in. After 6.5 s the
        // title scene is active, the fade is cleared and the cursor is freed.
        Assert.That(Get<CanvasGroup>("Fade").alpha, Is.EqualTo(1f));
        Run("wait 5");
        Assert.That(SceneManager.GetActiveScene().name, Is.EqualTo("TitleScene"));
        Assert.That(Get<CanvasGroup>("Fade").alpha, Is.EqualTo(0f));
        Assert.That(Cursor.lockState == CursorLockMode.None && Cursor.visible);
    }

    [Test]
    public void Dialogue_TypesCompletesAdvancesAndEnds()
    {
        // The say command takes a speaker and lines split at |. After 0.1 s only part of the first
        // line has been typed, and the player is locked.
        Run("wait 1", "say Guide Hello there|Bye", "wait 0.1");
        StringAssert.DoesNotContain("Exception", Log);
        var text = Get<TextMeshProUGUI>("DialogueText");
        Assert.That(text.text, Is.Not.Empty.And.Not.EqualTo("Hello there"));
        Assert.That(Player.enabled, Is.False);
        // A click completes the line being typed, pressing e advances to the next line, and the
        // wait 1 lets Bye finish typing.
        Run("click");
        Assert.That(text.text, Is.EqualTo("Hello there"));
        Run("press e", "wait 1");
        Assert.That(text.text, Is.EqualTo("Bye"));
        // Pressing e on the last line closes the panel and hands control back with the cursor
        // locked.
        Run("press e");
        Assert.That(Find("DialoguePanel").activeSelf, Is.False);
        Assert.That(Player.enabled);
        Assert.That(Cursor.lockState, Is.EqualTo(CursorLockMode.Locked));
    }

    [Test]
    public void EndLogo_FadesInAndOut()
    {
        Run("wait 1", "send EndingUI ShowEnd", "wait 1");
        var group = Get<CanvasGroup>("Panel");
        // One second in, the alpha is expected at 0.5, which fits a linear fade-in of about 2 s.
        Assert.That(group.alpha, Is.EqualTo(0.5f).Within(0.02f));
        // HideEndFast is sent at 2.1 s, once the fade-in is done. 0.4 s later the panel is
        // transparent and inactive.
        Run("wait 1.1", "send EndingUI HideEndFast", "wait 0.4");
        Assert.That(group.alpha, Is.EqualTo(0f));
        Assert.That(Find("Panel").activeSelf, Is.False);
    }

    [Test]
    public void Media_ShowsHidesCgAndSwapsAPreloadedVideo()
    {
        Run("wait 1", "send MediaCaller ShowCG1", "send MediaCaller ShowCG2Fast");
        // After ShowCG1 and then ShowCG2Fast, only CGB is expected to be up, holding CG2, so the
        // later image replaces the earlier one.
        Assert.That(Find("CGA").activeSelf, Is.False);
        Assert.That(Get<UnityEngine.UI.RawImage>("CGB").texture.name, Is.EqualTo("CG2"));
        Run("send MediaCaller HideCG");
        Assert.That(Find("CGB").activeSelf, Is.False);
        // A clip preloaded 0.1 s earlier is expected to show with no wait after PlayVideo1, and
        // the log line records that path.
        Run("send MediaCaller PreloadVideo1", "wait 0.1", "send MediaCaller PlayVideo1");
        Assert.That(Find("VideoDisplay").activeSelf);
        StringAssert.Contains("Video1 Preload済み→即表示", Log);
        Run("send MediaCaller StopVideo");
        Assert.That(Find("VideoDisplay").activeSelf, Is.False);
        // A stop while a clip is still preparing keeps it off screen.
        Run("send MediaCaller PlayVideo0", "send MediaCaller StopVideo", "wait 0.1");
        Assert.That(Find("VideoDisplay").activeSelf, Is.False);
    }

    [Test]
    public void Walking_MovesRunsAndLooks()
    {
        // One second of walking gives z = 5, so the test expects 5 units per second. Holding shift
        // with s for 0.5 s covers those 5 units back, at twice that speed.
        Run("wait 1", "hold w 1");
        Assert.That(Player.transform.position.z, Is.EqualTo(5f).Within(0.05f));
        Run("hold shift+s 0.5");
        Assert.That(Player.transform.position.z, Is.EqualTo(0f).Within(0.05f));
        // A horizontal look of 900 turns 90°, so 0.1° per unit. At that rate the vertical -2000
        // would pitch 200° downward, and the pitch is expected to stop at 80.
        Run("look 900 -2000");
        Assert.That(Player.transform.eulerAngles.y, Is.EqualTo(90f).Within(0.01f));
        Assert.That(Player.cameraTransform.localRotation.eulerAngles.x, Is.EqualTo(80f).Within(0.01f));
        Run("press escape");
        Assert.That(Cursor.lockState, Is.EqualTo(CursorLockMode.None));
    }

    [Test]
    public void Progress_AdvancesSetsAndTellsListeners()
    {
        Run("wait 1", "send GameProgress Advance", "send GameProgress Advance");
        var progress = Get<GameProgress>("GameProgress");
        Assert.That(progress.Current, Is.EqualTo(2));
        Run("send GameProgress Progress7");
        Assert.That(progress.Current, Is.EqualTo(7));
        // A direct set is expected to reach HintObject as well, not only the steps made by
        // Advance.
        Run("send GameProgress SetProgress 3");
        Assert.That(Get<HintObject>("HintObject").currentProgress, Is.EqualTo(3));
    }

    [Test]
    public void GameStart_LocksResetsProgressAndRunsTheOpeningAfterTheDelay()
    {
        // Progress is set to 5 before the first frame. By 0.5 s the start has reset it to 0 and
        // locked the player, but the opening has not begun.
        GameProgress.Instance.SetProgress(5);
        Run("wait 0.5");
        Assert.That(GameProgress.Instance.Current, Is.EqualTo(0));
        Assert.That(Player.enabled, Is.False);
        Assert.That(Log, Does.Not.Contain("Block Opening started"));
        // The opening block begins between 0.5 and 1 s and unlocks the player. LockPlayer can
        // still lock it afterwards.
        Run("wait 0.5");
        StringAssert.Contains("Block Opening started", Log);
        Assert.That(Player.enabled);
        Run("send GameStartController LockPlayer");
        Assert.That(Player.enabled, Is.False);
    }

    [Test]
    public void Hint_ClickShowsTheCurrentHintWithAFade()
    {
        // At progress 0 the indicator is up. A click shows the stage-0 hint, which is mid-fade at
        // 0.2 s, and hides the indicator.
        Run("wait 1");
        Assert.That(Find("HintIndicator").activeSelf);
        Run("click", "wait 0.2");
        Assert.That(Get<TextMeshProUGUI>("HintText").text, Is.EqualTo("Look around the room first."));
        Assert.That(Get<CanvasGroup>("HintPanel").alpha, Is.InRange(0.2f, 0.8f));
        Assert.That(Find("HintIndicator").activeSelf, Is.False);
        // Within 4.2 s of the click the panel has faded back out.
        Run("wait 4");
        Assert.That(Get<CanvasGroup>("HintPanel").alpha, Is.EqualTo(0f));
        // One that starts later reads the progress already reached.
        Run("send GameProgress Progress1");
        var later = Add<HintObject>("LaterHint");
        Run("wait 0.05");
        Assert.That(later.currentProgress, Is.EqualTo(1));
    }

    [Test]
    public void InteractMarker_FadesInNearThePlayerAndBobs()
    {
        Run("wait 1");
        var marker = Find("InteractIndicator").transform.GetChild(0);
        Assert.That(marker.GetComponent<TextMeshPro>().color.a, Is.EqualTo(0f));
        // Holding a for 1 s walks the player 5 units left, near the indicator. 0.6 s later the
        // text alpha is 1, and the bob moves the local y within 0.2 s.
        Run("hold a 1", "wait 0.6");
        Assert.That(marker.GetComponent<TextMeshPro>().color.a, Is.EqualTo(1f));
        float y = marker.localPosition.y;
        Run("wait 0.2");
        Assert.That(marker.localPosition.y, Is.Not.EqualTo(y));
        // Walking back the same 5 units takes the player out of range, and the alpha returns to 0.
        Run("hold d 1", "wait 0.6");
        Assert.That(marker.GetComponent<TextMeshPro>().color.a, Is.EqualTo(0f));
    }

    [Test]
    public void NpcLines_FloatWhileThePlayerIsNear()
    {
        Run("wait 1");
        var bubble = Find("SpeechBubble_NPCSpeechBubble");
        var npc = Get<NPCSpeechBubble>("NPCSpeechBubble");
        // Frames are stepped one at a time, up to 480, until the bubble shows, so the check does
        // not depend on when the seeded random timing brings it up.
        for (int i = 0; i < 8 * 60 && !bubble.activeSelf; i++) EngineHost.Frame();
        Assert.That(npc.speeches, Does.Contain(bubble.GetComponent<TextMeshPro>().text));
        // Disabled and enabled again, it speaks again.
        npc.enabled = false;
        npc.enabled = true;
        for (int i = 0; i < 8 * 60 && !bubble.activeSelf; i++) EngineHost.Frame();
        Assert.That(bubble.activeSelf);
        // Away from the player, a bubble already up fades out and no other starts.
        Run("hold a 2", "wait 8");
        for (int i = 0; i < 8 * 60; i++, EngineHost.Frame()) Assert.That(bubble.activeSelf, Is.False);
    }

    [Test]
    public void PauseMenu_EscapeTogglesAndButtonsWork()
    {
        Run("wait 1", "press escape");
        Assert.That(Find("PausePanel").activeSelf);
        Assert.That(Time.timeScale, Is.EqualTo(0f));
        Assert.That(Player.enabled, Is.False);
        Run("button OptionButton");
        Assert.That(Find("OptionPanel").activeSelf);
        // Escape from the option panel is expected to close both panels at once and resume, with
        // time scale 1 and the player back.
        Run("press escape");
        Assert.That(Find("OptionPanel").activeSelf || Find("PausePanel").activeSelf, Is.False);
        Assert.That(Time.timeScale, Is.EqualTo(1f));
        Assert.That(Player.enabled);
        // Resuming through the button is checked separately because it must also lock the cursor
        // again.
        Run("press escape", "button ResumeButton");
        Assert.That(Find("PausePanel").activeSelf, Is.False);
        Assert.That(Cursor.lockState, Is.EqualTo(CursorLockMode.Locked));
    }

    [Test]
    public void PlayerLock_LocksAndUnlocksPlayerAndCursor()
    {
        // Lock and Unlock also free and lock the cursor.
        Run("wait 1", "send PlayerController Lock");
        Assert.That(Player.enabled, Is.False);
        Assert.That(Cursor.lockState, Is.EqualTo(CursorLockMode.None));
        Run("send PlayerController Unlock");
        Assert.That(Player.enabled);
        Assert.That(Cursor.lockState, Is.EqualTo(CursorLockMode.Locked));
        // The dialogue pair instead shows the cursor and hides it again.
        Run("send PlayerController LockForDialogue");
        Assert.That(Player.enabled, Is.False);
        Assert.That(Cursor.visible);
        Run("send PlayerController UnlockAfterDialogue");
        Assert.That(Player.enabled);
        Assert.That(Cursor.visible, Is.False);
    }

    [Test]
    public void ProgressEvent_EasesTheDoorAtItsStage()
    {
        // Half a second after stage 1 the door is mid-ease, between 0.5 and 2.5. By 1.1 s it sits
        // exactly at y = 3.
        Run("wait 1", "send GameProgress Progress1", "wait 0.5");
        var door = Find("Door").transform;
        Assert.That(door.position.y, Is.InRange(0.5f, 2.5f));
        Run("wait 0.6");
        Assert.That(door.position.y, Is.EqualTo(3f));
    }

    [Test]
    public void Recollection_GlowsOpensOnClickAndBroadcastsOnYes()
    {
        Run("wait 1");
        var renderer = Get<MeshRenderer>("RecollectionTrigger");
        var original = renderer.material;
        // Looking 900 turns the player 90° to face the trigger. The glow is expected to swap in a
        // different material object that carries _EmissionColor.
        Run("look 900 0", "wait 0.3");
        Assert.That(renderer.material, Is.Not.SameAs(original));
        Assert.That(renderer.material.colors.ContainsKey("_EmissionColor"));
        Run("click");
        Assert.That(Find("ConfirmPanel").activeSelf);
        Run("button NoButton");
        Assert.That(Find("ConfirmPanel").activeSelf, Is.False);
        // After Yes, a further click is expected not to reopen the confirmation.
        Run("click", "button YesButton");
        StringAssert.Contains("Block Recollection_01 started", Log);
        Run("click");
        Assert.That(Find("ConfirmPanel").activeSelf, Is.False);
        // Turning back 90° ends the glow and restores the very same material object.
        Run("look -900 0", "wait 0.1");
        Assert.That(renderer.material, Is.SameAs(original));
    }

    [Test]
    public void SaveLoad_LoadPutsThePlayerBackAtTheSave()
    {
        // Holding s for 0.4 s puts the player at z = -2, and look 300 turns it to 30°, where the
        // save is taken. The player then walks and turns away before loading, so the asserted pose
        // can only come from the save.
        Run("wait 1", "hold s 0.4", "look 300 0", "press escape", "button SaveButton", "press escape", "hold w 1", "look 300 0");
        Run("press escape", "button LoadButton");
        Assert.That(Player.transform.position.z, Is.EqualTo(-2f).Within(0.05f));
        Assert.That(Player.transform.eulerAngles.y, Is.EqualTo(30f).Within(0.01f));
        Assert.That(SaveLoadManager.Instance.HasSaveData());
    }

    [Test]
    public void Billboard_FacesTheCameraForward()
    {
        // After a look of 45° right and 10° down, the billboard's forward must match the main
        // camera's forward within 1e-3.
        Run("wait 1", "look 450 -100", "wait 0.05");
        var face = Find("BillboardFace").transform.forward;
        Assert.That((face - Camera.main.transform.forward).magnitude, Is.LessThan(1e-3f));
    }

    [Test]
    public void Title_PauseMenuGoesToTheTitleScene()
    {
        // Leaving from the pause menu is expected to restore time scale 1, which the pause had set
        // to 0, and to leave no FirstPersonController in the title scene.
        Run("wait 1", "press escape", "button TitleButton", "wait 0.05");
        Assert.That(SceneManager.GetActiveScene().name, Is.EqualTo("TitleScene"));
        Assert.That(Time.timeScale, Is.EqualTo(1f));
        Assert.That(Object.FindObjectOfType<FirstPersonController>(), Is.Null);
    }
}
