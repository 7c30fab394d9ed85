/*
 * Builds scenes for EngineHost: Register maps each scene name to a builder that runs when that
 * scene loads. BuildOpening creates each object inactive through Make, which records it in built.
 * It sets public fields directly and others by reflection through Set, and only then activates the
 * recorded objects in creation order, so the scripts hold their values when they wake. The two UI
 * builders run last, once everything is active, and TitleScene holds only a tagged camera.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Fungus;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.Video;

/// <summary>
/// Builds the game's scenes as their scene files would: one object per script, named after its class, with the
/// inspector values set before Awake. Art and sound are blank placeholders.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        EngineHost.RegisterScene("Opening", BuildOpening);
        EngineHost.RegisterScene("TitleScene", () => new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>());
    }

    /// <summary>
    /// Holds the objects made by Make for the current build, in creation order. Children made with
    /// new GameObject are not in it; they come alive with their parent.
    /// </summary>
    static readonly List<GameObject> built = new List<GameObject>();

    static void BuildOpening()
    {
        // Cleared first so that a second load of Opening does not reactivate objects from the
        // previous build.
        built.Clear();

        // Player: walks inside the square of four corners, eyes 0.6 above its centre.
        var player = Make("Player", new Vector3(0f, 1f, 0f));
        player.tag = "Player";
        player.AddComponent<CharacterController>();
        var fpc = player.AddComponent<FirstPersonController>();
        var eye = new GameObject("Main Camera") { tag = "MainCamera" };
        eye.transform.SetParent(player.transform, false);
        // With the player at y 1, the eye is at world height 1.6.
        eye.transform.localPosition = new Vector3(0f, 0.6f, 0f);
        eye.AddComponent<Camera>();
        fpc.cameraTransform = eye.transform;
        var boundary = Make("Boundary", Vector3.zero);
        fpc.boundaryPoints = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            var corner = new GameObject("Corner" + i);
            corner.transform.SetParent(boundary.transform, false);
            // Corner 0 is at (-10, -10), 1 at (-10, 10), 2 at (10, 10) and 3 at (10, -10), so the
            // points go round the square and each consecutive pair is one side.
            corner.transform.localPosition = new Vector3(i < 2 ? -10f : 10f, 0f, i == 0 || i == 3 ? -10f : 10f);
            fpc.boundaryPoints[i] = corner.transform;
        }

        var progress = Make("GameProgress", Vector3.zero);
        progress.tag = "GameProgress";
        progress.AddComponent<GameProgress>();

        var audio = Make("AudioManager", Vector3.zero).AddComponent<AudioManager>();
        audio.audioMixer = new AudioMixer { name = "MainMixer" };
        audio.bgmClips = new[] { Clip("Field", 90f), Clip("Night", 60f) };

        Set(Make("BGMPlayer", Vector3.zero).AddComponent<BGMPlayer>(), "bgmClips",
            new[] { Clip("BGM0", 60f), Clip("BGM1", 60f), Clip("BGM2", 45f), Clip("BGM3", 45f), Clip("BGM4", 30f), Clip("BGM5", 30f) });

        var media = Make("EventMediaPlayer", Vector3.zero).AddComponent<EventMediaPlayer>();
        var cgs = new Sprite[3];
        for (int i = 0; i < cgs.Length; i++) cgs[i] = new Sprite { name = "CG" + i, texture = new Texture { name = "CG" + i } };
        Set(media, "cgImages", cgs);
        Set(media, "videoClips", new[] { new VideoClip { name = "Video0", length = 5 }, new VideoClip { name = "Video1", length = 3 } });

        Make("MediaCaller", Vector3.zero).AddComponent<MediaCaller>();
        Make("EndingUI", Vector3.zero).AddComponent<EndingUI>();
        Make("DemoEnding", Vector3.zero).AddComponent<DemoEnding>();
        Make("ScreenFader", Vector3.zero).AddComponent<ScreenFader>();
        Make("SaveLoadManager", Vector3.zero).AddComponent<SaveLoadManager>();
        // The PlayerController is handed the same FirstPersonController as GameStartController, so
        // both act on one player.
        Set(Make("PlayerController", Vector3.zero).AddComponent<PlayerController>(), "player", fpc);
        var dialogueUI = Make("DialogueUIBuilder", Vector3.zero).AddComponent<DialogueUIBuilder>();
        var pauseUI = Make("PauseUIBuilder", Vector3.zero).AddComponent<PauseUIBuilder>();

        // The Flowchart's blocks stand in for the ones drawn in the Fungus editor.
        var start = Make("GameStartController", Vector3.zero);
        var flowchart = start.AddComponent<Flowchart>();
        var startController = start.AddComponent<GameStartController>();
        Set(startController, "openingFlowchart", flowchart);
        Set(startController, "player", fpc);
        // Opening waits no time and then calls UnlockPlayer; the other two blocks wait 2 seconds
        // and call nothing.
        flowchart.AddBlock("Opening", () => Block("Opening", 0f, startController.UnlockPlayer));
        flowchart.AddBlock("EnterZone", () => Block("EnterZone", 2f, null), "OnPlayerEnter");
        flowchart.AddBlock("Recollection_01", () => Block("Recollection_01", 2f, null), "Recollection_01");

        // The hint sits at eye height, 1.6, three units along z from the player's starting point.
        var hint = Make("HintObject", new Vector3(0f, 1.6f, 3f));
        hint.AddComponent<BoxCollider>();
        // One hint for each progress value, 0 and 1.
        Set(hint.AddComponent<HintObject>(), "hints", new List<HintObject.HintEntry>
        {
            new HintObject.HintEntry { progress = 0, hintText = "Look around the room first." },
            new HintObject.HintEntry { progress = 1, hintText = "The door has opened." }
        });

        Make("InteractIndicator", new Vector3(-6f, 1f, 0f)).AddComponent<InteractIndicator>();
        Make("NPCSpeechBubble", new Vector3(6f, 1f, 0f)).AddComponent<NPCSpeechBubble>();

        var recollection = Make("RecollectionTrigger", new Vector3(3f, 1.6f, 0f));
        recollection.AddComponent<BoxCollider>();
        recollection.AddComponent<MeshRenderer>().material = new Material { name = "Blank" };
        recollection.AddComponent<RecollectionTrigger>();

        // This is a trigger box 2 units wide centred at (0, 1, -5), covering -6 to -4 along z.
        // EngineHost sends OnTriggerEnter when a non-trigger collider on another object starts to
        // overlap it.
        var zone = Make("ColliderFungusTrigger", new Vector3(0f, 1f, -5f)).AddComponent<BoxCollider>();
        zone.isTrigger = true;
        zone.size = new Vector3(2f, 2f, 2f);
        zone.gameObject.AddComponent<ColliderFungusTrigger>();

        // At progress 1 the door eases up to its open position.
        var progressEvent = Make("ProgressEvent", new Vector3(5f, 0f, 5f));
        var door = new GameObject("Door");
        door.transform.SetParent(progressEvent.transform, false);
        var open = new GameObject("DoorOpen");
        open.transform.SetParent(progressEvent.transform, false);
        // DoorOpen sits 3 above the door, so the door rises by 3.
        open.transform.localPosition = new Vector3(0f, 3f, 0f);
        var events = progressEvent.AddComponent<ProgressEvent>();
        Set(events, "targetTransform", door.transform);
        Set(events, "moveToTransform", open.transform);
        Set(events, "instantMove", false);
        // An empty event is set, so the field is not null.
        Set(events, "onTriggered", new UnityEvent());

        var face = Make("BlendShapeController", new Vector3(-2f, 1f, 6f)).AddComponent<SkinnedMeshRenderer>();
        // Four blend shapes, so show prints four weights for this face.
        face.sharedMesh = new Mesh { name = "Face", blendShapeCount = 4 };
        Set(face.gameObject.AddComponent<BlendShapeController>(), "skinnedMesh", face);

        Make("BillboardFace", new Vector3(0f, 2f, 6f)).AddComponent<BillboardFace>();

        foreach (var (name, x) in new[] { ("Radio1", -3f), ("Radio2", 3f) })
        {
            var radio = Make(name, new Vector3(x, 1f, 3f)).AddComponent<AudioSource>();
            // Each radio loops its own 20-second clip named after it, such as Radio1Song.
            radio.clip = Clip(name + "Song", 20f);
            radio.loop = true;
            radio.gameObject.AddComponent<AudioSourceCaller>();
        }

        // Activation happens only here, after every field is set, and in the order the objects
        // were made.
        foreach (var go in built) go.SetActive(true);
        // The UI is built only after every object has been activated.
        dialogueUI.BuildUI();
        pauseUI.BuildUI();
    }

    // Created inactive, so that the values set before activation are in place at Awake.
    static GameObject Make(string name, Vector3 position)
    {
        // Being added to built is what gets the object activated at the end of BuildOpening.
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        built.Add(go);
        return go;
    }

    static AudioClip Clip(string name, float length) => new AudioClip { name = name, length = length };

    /// <summary>
    /// Also reaches private fields; a name that matches no field makes GetField return null and the
    /// call throw.
    /// </summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

    /// <summary>
    /// Logs the start, waits the given seconds of game time, runs then if there is one, and logs
    /// the finish.
    /// </summary>
    static IEnumerator Block(string name, float seconds, System.Action then)
    {
        Debug.Log($"[Fungus] Block {name} started");
        yield return new WaitForSeconds(seconds);
        then?.Invoke();
        Debug.Log($"[Fungus] Block {name} finished");
    }
}
