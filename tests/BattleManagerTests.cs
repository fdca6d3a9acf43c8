/*
 * Drives a battle built by Host through BattleManager.Update and checks how the plug-in handles
 * input and pausing. Shift with the left mouse button resumes a paused battle only until the next
 * logical frame, shift with the right button toggles a manual pause, and Init clears both. Further
 * tests check that an exception in Update reaches the error stream line by line, that a revival at
 * the battle's finish undoes the skip for revival, and that background mode requests one skip.
 * Input and the singletons are static, shared by every test in the process.
 */
using System;
using System.IO;
using Elements;
using PrincessStudioDefinition;
using UnityEngine;
using Xunit;

public class BattleManagerTests
{
    /// <summary>
    /// Holds LeftShift and the given button for exactly one Update. The finally block empties both
    /// static sets even if Update throws, so no later frame or test sees the keys still down.
    /// </summary>
    private static void ShiftClick(Host host, int button)
    {
        Input.HeldKeys.Add(KeyCode.LeftShift);
        Input.MouseButtonsDown.Add(button);
        try
        {
            host.Battle.Update();
        }
        finally
        {
            Input.HeldKeys.Clear();
            Input.MouseButtonsDown.Clear();
        }
    }

    [Fact]
    public void UpdateException_IsLoggedLineByLine()
    {
        var host = new Host();
        // With no coroutine manager Update fails with a NullReferenceException, which is the path
        // whose logging is checked here.
        host.Battle.CoroutineManager = null;
        var error = new StringWriter();
        var console = Console.Error;
        // Console.Error is process-wide, so it is swapped for a StringWriter and restored in
        // finally; a failing assertion then cannot leave other tests writing into it.
        Console.SetError(error);
        Exception thrown;
        try
        {
            thrown = Assert.Throws<NullReferenceException>(host.Battle.Update);
        }
        finally
        {
            Console.SetError(console);
        }

        // The lines the finalizer saw, each on its own.
        Assert.StartsWith(error.ToString(), thrown.ToString());
        // More than two pieces after splitting on newlines means at least three lines were
        // captured.
        Assert.True(error.ToString().Split('\n').Length > 2);
    }

    [Fact]
    public void ShiftLeftClickWhilePaused_StopsAtTheNextLogicalFrame()
    {
        var host = new Host();
        host.Frames(5);
        host.Battle.GamePause(true);

        // The click resumes at once, so SystemPause is off right after it. The pause returns
        // within the next three frames with FrameCount 6, one frame after the five run before the
        // pause.
        ShiftClick(host, 0);
        Assert.False(host.Battle.CoroutineManager.SystemPause);
        host.Frames(3);

        Assert.True(host.Battle.CoroutineManager.SystemPause);
        Assert.Equal(6, host.Battle.FrameCount);
    }

    [Fact]
    public void ManualPause_SwallowsAResumeOnTheBreakpoint_UntilToggledOff()
    {
        var host = new Host();
        host.Battle.GamePause(true);
        ShiftClick(host, 0);
        // One plain Update with no keys held, after the left click has set the stop.
        host.Battle.Update();

        // The right click turns the manual pause on, so GamePause(false) cannot clear SystemPause;
        // a second right click turns it off.
        ShiftClick(host, 1);
        host.Battle.GamePause(false);
        Assert.True(host.Battle.CoroutineManager.SystemPause);

        ShiftClick(host, 1);
        Assert.False(host.Battle.CoroutineManager.SystemPause);
    }

    [Fact]
    public void Init_ClearsTheBreakpointAndTheManualPause()
    {
        var host = new Host();
        // The right and then the left click set both the manual pause and the stop before Init
        // runs.
        ShiftClick(host, 1);
        ShiftClick(host, 0);

        host.Battle.Init();
        // After Init, three frames run without pausing and FrameCount is 3. A single right click
        // then pauses, which holds only if Init left the manual toggle off.
        host.Frames(3);
        Assert.Equal((3L, false), (host.Battle.FrameCount, host.Battle.CoroutineManager.SystemPause));

        ShiftClick(host, 1);
        Assert.True(host.Battle.CoroutineManager.SystemPause);
    }

    [Fact]
    public void RevivalAtFinishBattle_ResetsTheSkipForRevival()
    {
        var host = new Host();
        host.Battle.tempData.BattleSkipState = eBattleSkipState.SkipForRevival;

        // Besides resetting the skip state, the call must hide the full-screen fade and unload the
        // skip animation of the static ViewManager, which stays unloaded for later tests.
        host.Battle.RevivalAtFinishBattle();

        Assert.Equal(eBattleSkipState.NoSkip, host.Battle.tempData.BattleSkipState);
        Assert.False(host.Battle.UnitUiCtrl.fullScreenFade.activeSelf);
        Assert.False(ManagerSingleton<ViewManager>.Instance.PartsBattleSkipAnime.IsLoaded);
    }

    [Fact]
    public void BackgroundMode_SkipsTheBattleOnce()
    {
        var host = new Host();
        // Pairs the flag with the number of BattleDataProcessor instances at this moment.
        // Afterwards it must read (false, 0), so the skip is requested once, with auto mode turned
        // off.
        BattleDataProcessor.BackgroundMode = (true, BattleDataProcessor.Instances.Count);

        host.Ally._Update();

        Assert.Equal((true, false), (host.Battle.UnitUiCtrl.SkipRequested, host.Battle.UnitUiCtrl.IsAutoMode));
        Assert.Equal((false, 0), BattleDataProcessor.BackgroundMode);
    }
}
