/*
 * Runs the example scene under xUnit by feeding host command lines to Host.Run and comparing what
 * the scene prints. The constructor swaps Console.Out for a StringWriter and loads the scene, and
 * Dispose unloads it and puts the console back, so each test starts from a freshly loaded scene.
 * Run clears the buffer before each batch, so its result holds only that batch's lines, while what
 * loading printed stays readable until the first Run. Some tests also reach into the engine
 * directly to send messages or report statuses.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Vuforia;
using Xunit;

// The engine's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test loads the example's scene and drives it with the host's commands, reading what the
/// scene prints. The scene starts locked; a test behind the lock unlocks it after it has woken.
/// </summary>
public class SceneTests : IDisposable
{
    /// <summary>
    /// This line is printed each time the scene sets the trigger-auto focus mode, so counting it
    /// counts refocuses.
    /// </summary>
    const string Trigger = "CameraDevice: focus FOCUS_MODE_TRIGGERAUTO";
    readonly TextWriter console = Console.Out;
    readonly StringWriter output = new StringWriter();

    public SceneTests()
    {
        Console.SetOut(output);
        Host.Load();
    }

    public void Dispose()
    {
        Engine.Unload();
        Console.SetOut(console);
    }

    string Run(params string[] lines)
    {
        // Calling Run with no lines only empties the buffer, which lets a test check that later
        // direct calls print nothing.
        output.GetStringBuilder().Clear();
        foreach (var line in lines)
        {
            Host.Run(line);
        }
        return output.ToString();
    }

    static void Unlock() => SyviRaModelBehaviour.Instance.isNeedGranted = false;

    /// <summary>
    /// Only exact whole lines count, so a line with extra text around the match is not counted.
    /// </summary>
    static int Count(string text, string line) => text.Split('\n').Count(l => l == line);

    [Fact]
    public void VuforiaStartSetsContinuousFocusUntilTheSceneUnloads()
    {
        var vuforia = Engine.Find("ARCamera");
        // "wait 0.02" rounds to one frame, which is enough for Start to reach VuforiaBehaviour and
        // raise its StartEvent.
        Assert.Equal("CameraDevice: focus FOCUS_MODE_CONTINUOUSAUTO\n", Run("wait 0.02"));

        // After Unload, a Start sent straight to the camera must print nothing.
        Engine.Unload();
        Run();
        Engine.Send(vuforia, "Start");
        Assert.Equal("", output.ToString());
    }

    [Fact]
    public void CameraWithoutContinuousFocusFallsBackToNormal()
    {
        // The mode is removed before the first frame, so Start's first attempt fails. Load made a
        // new device, so other tests keep all three modes.
        CameraDevice.Instance.supportedModes.Remove(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
        Assert.Equal("Log: FocusMode = FOCUS_MODE_CONTINUOUSAUTOßß failed\nCameraDevice: focus FOCUS_MODE_NORMAL\n",
            Run("wait 0.02"));
    }

    [Fact]
    public void RefocusesEveryTwoSecondsUntilATargetIsFound()
    {
        Unlock();
        // 4.5 s is 270 frames, in which two refocuses are expected.
        Assert.Equal(2, Count(Run("wait 4.5"), Trigger));
        Assert.Contains("CameraDevice: focus FOCUS_MODE_CONTINUOUSAUTO", Run("track Target1 TRACKED"));
        Assert.Equal(0, Count(Run("wait 4"), Trigger));
        // Losing the target starts the refocusing again: one refocus within 2.5 s.
        Assert.Equal(1, Count(Run("track Target1 NO_POSE", "wait 2.5"), Trigger));
    }

    [Fact]
    public void TapRefocusesUnlessAUiObjectIsSelected()
    {
        Assert.Equal(1, Count(Run("tap"), Trigger));
        // Selecting Bg0 makes the tap count as a UI tap, so no refocus follows.
        Assert.Equal(0, Count(Run("select Bg0", "tap"), Trigger));
        // With no EventSystem.current, a tap refocuses again. Select commands are skipped from
        // here on.
        UnityEngine.EventSystems.EventSystem.current = null;
        Assert.Equal(1, Count(Run("tap"), Trigger));
        Assert.Equal(1, Count(Run("call ARCamera TriggerCameraFocus"), Trigger));
    }

    [Fact]
    public void TrackingShowsAndHidesTheTarget()
    {
        Unlock();
        Assert.Equal("", Run("track Target1 DETECTED"));
        var trackable = Engine.Find("Target1").GetComponent<TrackableBehaviour>();
        // Tracking first needs the scene awake, hence the short wait.
        Run("wait 0.1", "track Target1 TRACKED");

        Assert.Contains("Fairy1: Renderer disabled\nFairy1: Collider disabled\nFairy1: Canvas disabled\n",
            Run("track Target1 NO_POSE"));
        Assert.Contains("Fairy1: Renderer enabled\nFairy1: Collider enabled\nFairy1: Canvas enabled\n",
            Run("track Target1 EXTENDED_TRACKED"));

        // The old trackable outlives the unload, and its report must reach no handler's output.
        Engine.Unload();
        Run();
        trackable.Report(TrackableBehaviour.Status.NO_POSE);
        Assert.Equal("", output.ToString());
    }

    [Fact]
    public void FoundTargetShowsTheFairyAndLostHidesIt()
    {
        Unlock();
        Run("wait 0.2");
        // A target with no fairy under it, found before any fairy.
        var bare = new GameObject("Bare").AddComponent<TrackableBehaviour>();
        // Bare is not among the loaded objects, so frames never reach it, and Start has to be sent
        // by hand.
        Engine.Send(bare.gameObject.AddComponent<SyviraTrackableEventHandler>().gameObject, "Start");
        bare.Report(TrackableBehaviour.Status.TRACKED);
        Assert.Equal("InkEffect: off\n", Run("wait 0.1"));
        bare.Report(TrackableBehaviour.Status.NO_POSE);
        Assert.EndsWith("InkEffect: off\nFairy1: animator ToShow = True\nFairy1: plays Appear\n",
            Run("track Target1 TRACKED", "wait 0.1"));
        Assert.EndsWith("InkEffect: on\nFairy1: sound stopped\nFairy1: animator ResetToIdle = True\n"
            + "Fairy1: Renderer disabled\nFairy1: Collider disabled\nFairy1: Canvas disabled\n",
            Run("track Target1 NO_POSE"));
    }

    [Fact]
    public void AnimationEventsPourFlyAwayAndEndTheSequence()
    {
        Unlock();
        Run("wait 0.2");
        Assert.DoesNotContain("InkEffect", Run("track Target1 TRACKED", "call Fairy1 BackFinish", "wait 0.1"));
        Assert.Equal("Fairy1: plays Pour\n", Run("call Fairy1 StartPouring"));
        Assert.Equal("Fairy1: animator FlyAway = True\n", Run("call Fairy1 StopPouring"));
    }

    [Fact]
    public void PastTheDateTheTipShowsAndFoundAndLostAreSkipped()
    {
        // No Run has cleared the buffer yet, so this reads what loading and the constructor
        // printed.
        Assert.Contains("Tip: on", output.ToString());
        Assert.DoesNotContain("InkEffect", Run("wait 0.1", "track Target1 TRACKED", "wait 0.1"));
        Assert.DoesNotContain("disabled", Run("track Target1 NO_POSE"));
        Assert.DoesNotContain("disabled", Run("track Target1 DETECTED", "track Target1 NO_POSE"));
    }

    [Fact]
    public void DebugKeysDriveTheActiveFairy()
    {
        Run("wait 0.2");
        Assert.Equal("Fairy1: animator ToShow = True\n", Run("key M"));
        Assert.Equal("Fairy1: animator ResetToIdle = True\n", Run("key N"));
        Assert.Equal("Fairy1: animator FlyAway = True\n", Run("key B"));
        Assert.Equal("Fairy1: sound stopped\n", Run("key C"));
    }

    [Fact]
    public void ButtonsSwitchBackgroundsAndTargets()
    {
        // 0.08 s rounds to 5 frames and 0.05 s to 3, so Target0 goes off only within frames 6 to
        // 8.
        Assert.DoesNotContain("Target0", Run("wait 0.08"));
        Assert.Equal("Target0: off\n", Run("wait 0.05"));
        // The number travels as the string "0" and is converted to the method's parameter type by
        // Engine.Send.
        Assert.Equal("Bg0: on\nBg2: on\nTarget0: on\nTarget1: off\n", Run("call Manager BtnBox 0"));
        Assert.Equal("Bg0: off\nBg1: on\nBg2: off\nBg3: on\nTarget0: off\nTarget1: on\n", Run("call Manager BtnBox 1"));
        Assert.Equal("Bg1: off\nBg3: off\nTarget1: off\n", Run("call Manager BtnBox 2"));
    }
}
