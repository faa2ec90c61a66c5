// Console host for the scene: plays the engine's part in place of Unity. It builds the scene as
// Unity's inspector would set it, loads it, and carries out one host command a line from standard
// input (see README.md); end of input unloads the scene.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using Vuforia;

public static class Host
{
    const string Usage = "commands: wait <seconds> | key <M|N|B|C> | tap | select <object>|none | "
        + "track <target> <STATUS> | call <object> <method> [number]";

    /// <summary>
    /// Each line runs as soon as it is read. A null from ReadLine means input has ended, and only
    /// then does Unload send OnDestroy and mark every loaded object destroyed.
    /// </summary>
    static void Main()
    {
        Load();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Run(line);
        }
        Engine.Unload();
    }

    /// <summary>
    /// The fairy is built first and passed to the GameObject constructor, which makes it the
    /// target's only child. A search down the target's tree, such as GetComponentsInChildren,
    /// therefore reaches the fairy's Renderer, Collider and Canvas.
    /// </summary>
    static GameObject Target(string name, string fairyName)
    {
        var fairy = new GameObject(fairyName);
        var animMgr = fairy.AddComponent<FairyAnimMgr>();
        animMgr.animCondition = fairy.AddComponent<Animator>();
        animMgr.ausource = fairy.AddComponent<AudioSource>();
        // These names are what the stub AudioSource prints on PlayOneShot, as in "Fairy1: plays
        // Appear".
        animMgr.audioClips = new[] { new AudioClip { name = "Appear" }, new AudioClip { name = "Pour" } };
        fairy.AddComponent<Renderer>();
        fairy.AddComponent<Collider>();
        fairy.AddComponent<Canvas>();
        var target = new GameObject(name, fairy);
        target.AddComponent<TrackableBehaviour>();
        target.AddComponent<SyviraTrackableEventHandler>();
        return target;
    }

    /// <summary>Builds the scene with a new camera device and loads it.</summary>
    public static void Load()
    {
        // A fresh device on each load restores all three focus modes, so a mode removed by one
        // test does not carry over to the next load.
        CameraDevice.Instance = new CameraDevice();
        var camera = new GameObject("ARCamera");
        camera.AddComponent<VuforiaBehaviour>();
        camera.AddComponent<CameraAutofocus>();
        var eventSystem = new GameObject("EventSystem");
        eventSystem.AddComponent<EventSystem>();
        var inkEffect = new GameObject("InkEffect");
        // Tip and the four backgrounds start inactive, so they get no Start or Update until
        // something calls SetActive(true).
        var tip = new GameObject("Tip") { activeSelf = false };
        var backgrounds = new GameObject[4];
        for (var i = 0; i < backgrounds.Length; i++)
        {
            backgrounds[i] = new GameObject("Bg" + i) { activeSelf = false };
        }
        var targets = new[] { Target("Target0", "Fairy0"), Target("Target1", "Fairy1") };
        var manager = new GameObject("Manager");
        var model = manager.AddComponent<SyviRaModelBehaviour>();
        model.effectObj = inkEffect;
        model.tip = tip;
        var uiMgr = manager.AddComponent<UIMgr>();
        uiMgr.bgGos = backgrounds;
        uiMgr.targetObjs = targets;
        // Only roots are passed. Engine.Load walks each tree, so the fairies load under their
        // targets, and Awake goes out in this order, each root before its children.
        Engine.Load(camera, eventSystem, manager, inkEffect, tip, backgrounds[0], backgrounds[1], backgrounds[2],
            backgrounds[3], targets[0], targets[1]);
    }

    /// <summary>Carries out one host command; a wrong line prints why and is skipped.</summary>
    public static void Run(string line)
    {
        // RemoveEmptyEntries drops repeated spaces, so "wait  2" still works. A blank line does
        // nothing and prints nothing.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }
        // This lookup runs for any command with a second word, even "wait 2", where it finds
        // nothing. Only select, track, call and the skip message use it.
        var obj = words.Length > 1 ? Engine.Find(words[1]) : null;
        switch (words[0])
        {
            case "wait" when words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds):
                // Each second becomes 60 frames, rounded. For example, "wait 0.02" gives 1.2, so
                // one frame, and "wait 4.5" gives 270 frames. Zero or a negative number runs no
                // frames.
                for (var frames = (int)Math.Round(seconds * 60); frames > 0; frames--)
                {
                    Engine.Frame();
                }
                return;
            // The ToString check turns away a number that parses to a defined key: "2" would
            // otherwise mean M.
            case "key" when words.Length == 2 && Enum.TryParse<KeyCode>(words[1], out var key) && key.ToString() == words[1]:
                Engine.Frame(key);
                return;
            case "tap" when words.Length == 1:
                Engine.Frame(tap: true);
                return;
            // "select none" clears the selection, because obj is null in that case. With no live
            // EventSystem.current, the line is skipped.
            case "select" when words.Length == 2 && (obj != null || words[1] == "none") && EventSystem.current:
                EventSystem.current.currentSelectedGameObject = obj;
                return;
            // Report reaches the handlers only when the new status differs from the last one.
            case "track" when words.Length == 3 && obj?.GetComponent<TrackableBehaviour>() is TrackableBehaviour trackable
                && Enum.TryParse<TrackableBehaviour.Status>(words[2], out var status) && status.ToString() == words[2]:
                trackable.Report(status);
                return;
            // With three words, words[3..] is empty, so the call looks for a method without
            // parameters. With four words, it holds the one number, which Engine.Send converts to
            // the parameter's type.
            case "call" when obj != null && (words.Length == 3 || words.Length == 4 && int.TryParse(words[3], out _)):
                if (Engine.Send(obj, words[2], words[3..]))
                {
                    return;
                }
                Console.WriteLine("skipped: no script on " + words[1] + " has " + words[2] + " taking " + (words.Length - 3) + " number(s)");
                return;
        }
        // A track or call naming a missing object gets the reason first. For example, "track Foo
        // TRACKED" prints "skipped: track Foo TRACKED (no object Foo; ", then the usage and a
        // closing parenthesis.
        Console.WriteLine("skipped: " + line + " (" + (obj == null && words.Length > 2 && words[0] is "track" or "call" ? "no object " + words[1] + "; " : "") + Usage + ")");
    }
}
