/*
 * Each test sets up one narrow case in the started game, often adding its own objects, or
 * components given inspector values through Add. It checks the branch or error path around a
 * feature: what is ignored, what fires only once, and what waits for reach or for loading to end.
 * Several rely on the 5 units per second walk and the 1 s start delay measured in FeatureTests.
 */
using NUnit.Framework;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The rules, branches and error paths that the features rest on.
public class RuleTests : GameTest
{
    [Test]
    public void Walking_StaysInsideAnyPolygonBySnappingToTheNearestEdge()
    {
        var triangle = new[] { new Vector3(-10f, 0f, -10f), new Vector3(10f, 0f, -10f), new Vector3(0f, 0f, 10f) };
        // The boundary is assigned before the first frame runs.
        Player.boundaryPoints = System.Array.ConvertAll(triangle, p => new GameObject("Point") { transform = { position = p } }.transform);
        // At 5 units per second, 1.5 s to the right would reach x = 7.5, where 2x + z is about 15,
        // past the slanted edge. Snapping is expected to leave the player exactly on that edge.
        Run("wait 1", "hold d 1.5");
        Vector3 at = Player.transform.position;
        // The edge from (10, -10) to (0, 10) is the line 2x + z = 10.
        Assert.That(2f * at.x + at.z, Is.EqualTo(10f).Within(0.01f));
        Assert.That(at.y, Is.EqualTo(1f));
        // Walking left 0.5 s covers 2.5 units, so 2x + z drops by about 5. Staying below 9 shows
        // the player is not held on the edge.
        Run("hold a 0.5");
        Assert.That(2f * Player.transform.position.x + Player.transform.position.z, Is.LessThan(9f));
    }

    [Test]
    public void ProgressEvent_FiresByTriggerTypeOnceAndNotWhileLoading()
    {
        Run("wait 1");
        var gate = new GameObject("Gate").AddComponent<BoxCollider>();
        gate.enabled = false;
        // The gate is enabled only at stage 2, the lamp toggles at stage 3 or above every time,
        // and the other two act once at stage 2.
        Add<ProgressEvent>("Exact", ("eventType", ProgressEvent.EventType.EnableCollider), ("targetCollider", gate), ("triggerProgress", 2));
        var lamp = new GameObject("Lamp");
        lamp.SetActive(false);
        Add<ProgressEvent>("Above", ("eventType", ProgressEvent.EventType.ToggleObject), ("targetObject", lamp),
            ("triggerType", ProgressEvent.TriggerType.OnOrAbove), ("triggerProgress", 3), ("onceOnly", false));
        var animator = new GameObject("Doll").AddComponent<Animator>();
        Add<ProgressEvent>("Anim", ("eventType", ProgressEvent.EventType.PlayAnimation), ("targetAnimator", animator), ("animationTrigger", "Wave"),
            ("animationStateName", "Idle"), ("triggerProgress", 2));
        int custom = 0;
        var onTriggered = new UnityEvent();
        onTriggered.AddListener(() => custom++);
        Add<ProgressEvent>("Custom", ("eventType", ProgressEvent.EventType.Custom), ("onTriggered", onTriggered), ("triggerProgress", 2));

        // While loading, the one-time Custom action is held back, so it can still fire after
        // loading ends.
        SaveLoadManager.IsLoading = true;
        Run("send GameProgress Progress2");
        Assert.That(custom, Is.EqualTo(0));
        Assert.That(gate.enabled, "disableOnOther follows the stage even while loading");
        SaveLoadManager.IsLoading = false;
        // Custom sets no onceOnly, and two further sends leaving the count at 1 show that it fires
        // once.
        Run("send GameProgress Progress2", "send GameProgress Progress2");
        Assert.That(custom, Is.EqualTo(1));
        Assert.That(animator.lastTrigger, Is.EqualTo("Wave"));
        // With both a trigger and a state name set, only the trigger is expected to be used.
        Assert.That(animator.stateName, Is.Null);
        // At stage 2 the lamp stays off, since its rule needs 3 or above.
        Assert.That(lamp.activeSelf, Is.False);

        Run("send GameProgress Progress3");
        // At stage 3 the gate is expected off again, because it follows the exact stage.
        Assert.That(gate.enabled, Is.False);
        Assert.That(lamp.activeSelf);
        // With onceOnly false, the lamp turned off by hand is toggled back on at stage 4, which
        // still counts as 3 or above.
        lamp.SetActive(false);
        Run("send GameProgress Progress4");
        Assert.That(lamp.activeSelf);
    }

    [Test]
    public void ProgressEvent_MovesAtOnceAndFiresAtStartForAStageAlreadyReached()
    {
        Run("wait 1", "send GameProgress Progress2");
        var box = new GameObject("Box").transform;
        var spot = new GameObject("Spot") { transform = { position = new Vector3(1f, 2f, 3f) } }.transform;
        // The event type is left at its default and stage 2 was already reached when this is
        // added. 0.05 s later the box must sit exactly on the spot.
        Add<ProgressEvent>("Instant", ("targetTransform", box), ("moveToTransform", spot), ("triggerProgress", 2));
        Run("wait 0.05");
        Assert.That(box.position, Is.EqualTo(spot.position));
    }

    [Test]
    public void Hint_ShowsEachEntryOnceOnlyAtItsProgressAndWithinReach()
    {
        // The first click shows the stage-0 hint and the 5 s let it fade. A second click must not
        // show it again.
        Run("wait 1", "click", "wait 5", "click", "wait 0.2");
        var panel = Get<CanvasGroup>("HintPanel");
        Assert.That(panel.alpha, Is.EqualTo(0f));
        // Stage 2 has no entry, so the indicator hides and a click shows nothing.
        Run("send GameProgress Progress2", "wait 0.05");
        Assert.That(Find("HintIndicator").activeSelf, Is.False);
        Run("click", "wait 0.2");
        Assert.That(panel.alpha, Is.EqualTo(0f));
        // Back at stage 1 but 2.5 units farther away, the indicator is up yet a click shows
        // nothing, so reach limits the click.
        Run("send GameProgress Progress1", "hold s 0.5", "click", "wait 0.2");
        Assert.That(Find("HintIndicator").activeSelf);
        Assert.That(panel.alpha, Is.EqualTo(0f));
        // Walking the 2.5 units back lets the click show the stage-1 hint.
        Run("hold w 0.5", "click", "wait 0.2");
        Assert.That(Get<TextMeshProUGUI>("HintText").text, Is.EqualTo("The door has opened."));
    }

    [Test]
    public void Dialogue_PortraitsShowPerLineAndHintsHaveNoName()
    {
        Run("wait 1");
        var smile = new Sprite { name = "Smile" };
        // The second line's portrait is null.
        DialogueManager.Instance.StartDialogueWithPortrait("Guide", new[] { "A", "B" }, new[] { smile, null });
        Assert.That(Find("PortraitPanel").activeSelf);
        // After the first click the portrait is still the smile given for line A.
        Run("wait 0.1", "click");
        Assert.That(Get<Image>("PortraitImage").sprite, Is.SameAs(smile));
        // One click moves on to B, and the next click, 0.1 s later, ends the dialogue.
        Run("click", "wait 0.1", "click");
        Assert.That(Find("DialoguePanel").activeSelf, Is.False);
        // ShowHint reuses the dialogue panel with no portrait and an empty name.
        DialogueManager.Instance.ShowHint("Look up");
        Assert.That(Find("PortraitPanel").activeSelf, Is.False);
        Assert.That(Get<TextMeshProUGUI>("NameText").text, Is.Empty);
    }

    [Test]
    public void Media_PreparesAClipThatIsNotPreloadedAndIgnoresUnknownIndices()
    {
        // Only video 1 is preloaded, so PlayVideo0 goes through Prepare, and the display stays
        // hidden until that finishes on the frame after Prepare.
        Run("wait 1", "send MediaCaller PreloadVideo1", "wait 0.1", "send MediaCaller PlayVideo0");
        StringAssert.Contains("Video0 Prepareから実行", Log);
        Assert.That(Find("VideoDisplay").activeSelf, Is.False);
        Run("wait 0.1");
        Assert.That(Find("VideoDisplay").activeSelf);
        // Out-of-range indices for CG, play and preload are expected to change nothing and log no
        // exception, leaving video 0 on screen.
        Run("send MediaCaller ShowCG7", "send MediaCaller PlayVideo5", "send MediaCaller PreloadVideo9", "wait 0.1");
        Assert.That(Find("VideoDisplay").activeSelf);
        Assert.That(Find("CGA").activeSelf || Find("CGB").activeSelf, Is.False);
        StringAssert.DoesNotContain("Exception", Log);
    }

    [Test]
    public void BgmPlayer_IgnoresUnknownIndicesAndRestoresOnlyARealOne()
    {
        // Index 9 and -1 are ignored, so track 1 keeps playing.
        Run("wait 1", "send BGMPlayer PlayBGM1", "send BGMPlayer Play 9", "send BGMPlayer RestoreByIndex -1");
        var bgm = Get<BGMPlayer>("BGMPlayer");
        Assert.That(bgm.CurrentIndex, Is.EqualTo(1));
        Assert.That(Get<AudioSource>("BGMPlayer").isPlaying);
        // RestoreByIndex with a real index switches to it.
        Run("send BGMPlayer RestoreByIndex 3");
        Assert.That(bgm.CurrentIndex, Is.EqualTo(3));
    }

    [Test]
    public void AudioManager_ReappliesSavedVolumesAtStart()
    {
        // The setup already started the game once. This start runs after a second Reset and after
        // the pref is set, so it reads BGMVolume 0.1.
        EngineHost.Reset();
        PlayerPrefs.SetFloat("BGMVolume", 0.1f);
        Program.Start();
        Run("wait 0.1");
        var mixer = AudioManager.Instance.audioMixer;
        mixer.GetFloat("BGMVolume", out float bgm);
        mixer.GetFloat("SEVolume", out float se);
        // 20·log10(0.1) = -20 dB. SEVolume has no saved value and is expected at 0 dB, which is
        // 20·log10(1).
        Assert.That(bgm, Is.EqualTo(-20f).Within(0.01f));
        Assert.That(se, Is.EqualTo(0f));
        // The slider is expected to show the saved value, not its decibel form.
        Assert.That(Get<Slider>("BGMSlider").value, Is.EqualTo(0.1f));
    }

    [Test]
    public void SaveLoad_WarnsWithoutASaveAndRestoresInTheSavedSceneWithoutTheOpening()
    {
        // Loading without a save only warns and creates none.
        Run("wait 1", "send SaveLoadManager Load");
        StringAssert.Contains("Warning: セーブデータなし", Log);
        Assert.That(SaveLoadManager.Instance.HasSaveData(), Is.False);
        // Walking back 0.4 s puts the player at z = -2 before saving; the title button then leaves
        // the game scene.
        Run("hold s 0.4", "send SaveLoadManager Save", "press escape", "button TitleButton", "wait 0.1");
        Assert.That(SceneManager.GetActiveScene().name, Is.EqualTo("TitleScene"));
        // Loading from the title is expected to bring back the Opening scene and the saved
        // position within 1 s.
        Run("send SaveLoadManager Load", "wait 1");
        Assert.That(SceneManager.GetActiveScene().name, Is.EqualTo("Opening"));
        Assert.That(Player.transform.position.z, Is.EqualTo(-2f).Within(0.05f));
        // The count over the whole log is 1: the opening ran at the first start and is skipped on
        // load.
        Assert.That(Count("Block Opening started"), Is.EqualTo(1));
        StringAssert.Contains("ロードから起動", Log);
        // IsLoading is expected false once the load ends, and LoadedFromSave once the title is
        // reached again.
        Assert.That(SaveLoadManager.IsLoading, Is.False);
        Run("press escape", "button TitleButton", "wait 0.1");
        Assert.That(SaveLoadManager.LoadedFromSave, Is.False);
    }

    [Test]
    public void TriggerZone_IgnoresOtherTagsAndFiresOnce()
    {
        // An untagged collider is placed where 1 s of walking backward takes the player, so it
        // sits in the zone before the first frame and would fire the trigger if tags were not
        // checked.
        new GameObject("Crate").AddComponent<BoxCollider>().transform.position = new Vector3(0f, 1f, -5f);
        Run("wait 1");
        Assert.That(Get<ColliderFungusTrigger>("ColliderFungusTrigger").Fired, Is.False);
        // The player enters, leaves, waits 2.5 s and enters again, yet EnterZone is expected to
        // start only once.
        Run("hold s 1", "hold w 1", "wait 2.5", "hold s 1");
        Assert.That(Count("Block EnterZone started"), Is.EqualTo(1));
    }
}
