/*
 * Before each test the setup swaps Console.Out for a StringWriter, resets EngineHost and the
 * static save and scene-load flags, seeds Random with 1 and starts the program, so each test
 * begins from the same state and reads its output through Log. Run, Find and Get hand over to
 * Program. The teardown puts the original console back whether or not the test failed.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using NUnit.Framework;
using UnityEngine;

// Starts the game in the example host for each test, with the Debug log captured.
public abstract class GameTest
{
    TextWriter console;
    StringWriter log;

    protected string Log => log.ToString();
    /// <summary>
    /// Regex.Escape makes the text match literally, so characters such as . or | count only as
    /// themselves.
    /// </summary>
    protected int Count(string text) => Regex.Matches(Log, Regex.Escape(text)).Count;
    protected static FirstPersonController Player => Get<FirstPersonController>("Player");

    [SetUp]
    public void StartGame()
    {
        console = Console.Out;
        Console.SetOut(log = new StringWriter());
        EngineHost.Reset();
        // These flags are static, so without this reset they would carry over from the previous
        // test.
        SaveLoadManager.IsLoading = SaveLoadManager.LoadedFromSave = false;
        SceneLoader.pendingLoad = null;
        UnityEngine.Random.InitState(1);
        Program.Start();
    }

    [TearDown]
    public void RestoreConsole() => Console.SetOut(console);

    protected static void Run(params string[] commands)
    {
        foreach (string command in commands) Program.Execute(command);
    }

    protected static GameObject Find(string name) => Program.Find(name);
    protected static T Get<T>(string name) => Find(name).GetComponent<T>();

    // Added as the scene adds a script: inspector values first, then Awake.
    protected static T Add<T>(string name, params (string field, object value)[] values) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var component = go.AddComponent<T>();
        // A private field declared in a base class is not found: Field then gives null and the
        // SetValue call throws.
        foreach (var (field, value) in values) Field(component, field).SetValue(component, value);
        go.SetActive(true);
        return component;
    }

    protected static FieldInfo Field(object target, string name) =>
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
}
