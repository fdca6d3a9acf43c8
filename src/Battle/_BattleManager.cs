/*
 * Hooks on BattleManager record a battle and let the user step through it. Init clears the
 * breakpoint state and appends a new BattleData to BattleDataProcessor.Instances. At wave end,
 * four summary notifications are written and unit states are pushed to the processor. An Update
 * finalizer writes thrown exceptions to the log line by line. The static break_point and
 * break_flag are shared by the Update postfix, the UpdateFrame postfix and the GamePause prefix:
 * Shift-click sets a one-frame breakpoint or toggles a held pause.
 */
namespace _Elements.Battle;

using HarmonyLib;

using PrincessStudioDefinition;
using PrincessStudioDefinition.Models.Battle;
using PrincessStudioDefinition.Utility;
using PrincessStudioDefinition.Utility.Fmk;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using UnityEngine;

using Exception = System.Exception;
using Task = System.Threading.Tasks.Task;
using Type = System.Type;

[HarmonyPatch]
public class _BattleManager
{
    /// <summary>
    /// This is the logical frame at which updateFrame pauses, and null means there is none;
    /// comparing null with an int is always false.
    /// </summary>
    private static Int32? break_point;

    /// <summary>
    /// This flag is true while the user holds a pause with Shift and right click; the GamePause
    /// prefix reads it to drop unpause requests at the breakpoint frame.
    /// </summary>
    private static Boolean break_flag;

    /// <summary>
    /// Game results push
    /// </summary>
    [HarmonyPatch(typeof(global::Elements.Battle.BattleManager), nameof(global::Elements.Battle.BattleManager.appendWaveEndLog))]
    [HarmonyPostfix]
    private static void AppendWaveEndLog(global::Elements.Battle.BattleManager __instance)
    {
        // Notification types 1–4 carry non-critical damage (dealt minus critical), critical
        // damage, expected damage and the random seed. They go through the patched
        // AppendBattleLog, so the processor receives them too.
        __instance.battleLog.AppendBattleLog(global::Elements.eBattleLogType.SystemNotification, 1, BattleDataProcessor.Instance.TotalDealtDamage - BattleDataProcessor.Instance.TotalCriticalDamage, 0L, 0, 0, 1, 1, null, null);
        __instance.battleLog.AppendBattleLog(global::Elements.eBattleLogType.SystemNotification, 2, BattleDataProcessor.Instance.TotalCriticalDamage, 0L, 0, 0, 1, 1, null, null);
        __instance.battleLog.AppendBattleLog(global::Elements.eBattleLogType.SystemNotification, 3, BattleDataProcessor.Instance.TotalExpectedDamage, 0L, 0, 0, 1, 1, null, null);
        __instance.battleLog.AppendBattleLog(global::Elements.eBattleLogType.SystemNotification, 4, BattleDataProcessor.Instance.RandomSeed, 0L, 0, 0, 1, 1, null, null);

        var unitCtrlList = new List<UnitCtrl>();

        foreach (var item in __instance.UnitUiCtrl.UnitCtrls)
        {
            unitCtrlList.Add(new UnitCtrl()
            {
                UnitId = item.UnitId,
                Hp = Convert.ToInt32((Int64)item.ComponentParameter.Hp),
                Energy = item.ComponentParameter.Energy,
                IsOther = item.IsOther,
            });
        }

        // The processor receives both the elapsed logical frame and the render frame count.
        BattleDataProcessor.Instance.OnBattleFinish(unitCtrlList, Mathf.RoundToInt(60 * (Int32.Parse(Localization.dictionary["time_limit"][0]) - __instance.TimeLimit)), (Int32)__instance.FrameCount);
    }

    /// <summary>
    /// Capture exceptions that are normally swallowed
    /// </summary>
    [HarmonyPatch(typeof(global::Elements.Battle.BattleManager), nameof(global::Elements.Battle.BattleManager.Update))]
    [HarmonyFinalizer]
    private static void Update(System.Exception __exception) { if (__exception is null) return; foreach (var line in __exception.ToString().Split('\n')) Log.Error(line); }

    /// <summary>
    /// Break point skip
    /// Usage: shift left click to set breakpoint, shift right click to toggle pause
    /// </summary>
    [HarmonyPatch(typeof(global::Elements.Battle.BattleManager), nameof(global::Elements.Battle.BattleManager.Update))]
    [HarmonyPostfix]
    private static void Update(global::Elements.Battle.BattleManager __instance)
    {
        if (global::SingletonMonoBehaviour<global::Elements.BattleHeaderController>.Instance.IsPaused) return; // Interface already paused

        // Shift and left click acts only while the system is paused: it sets a breakpoint one
        // frame ahead and resumes. For example, paused at frame 90 gives break_point 91, and
        // UpdateFrame pauses again when frame 91 is reached.
        if (__instance.CoroutineManager.SystemPause && Input.GetKey(KeyCode.LeftShift) && Input.GetMouseButtonDown(0))
        {
            break_point = Mathf.RoundToInt(60 * (Int32.Parse(Localization.dictionary["time_limit"][0]) - __instance.TimeLimit)) + 1;

            __instance.GamePause(false);
        }

        if (Input.GetKey(KeyCode.LeftShift) && Input.GetMouseButtonDown(1))
        {
            // The flag is changed before GamePause runs, so the prefix sees the new value; the
            // unpause that clears the flag is therefore never blocked.
            if (break_flag) { break_flag = false; __instance.GamePause(false); }
            else { break_flag = true; __instance.GamePause(true); }
        }
    }

    /// <summary>
    /// Breakpoint skip
    /// </summary>
    [HarmonyPatch(typeof(global::Elements.Battle.BattleManager), nameof(global::Elements.Battle.BattleManager.updateFrame))]
    [HarmonyPostfix]
    private static void UpdateFrame(global::Elements.Battle.BattleManager __instance)
    {
        // The pause repeats on every updateFrame whose logical frame still equals break_point.
        if (break_point == Mathf.RoundToInt(60 * (Int32.Parse(Localization.dictionary["time_limit"][0]) - __instance.TimeLimit))) __instance.GamePause(true);
    }

    /// <summary>
    /// Breakpoint skip
    /// </summary>
    [HarmonyPatch(typeof(global::Elements.Battle.BattleManager), nameof(global::Elements.Battle.BattleManager.GamePause))]
    [HarmonyPrefix]
    private static Boolean GamePause(global::Elements.Battle.BattleManager __instance, Boolean _pause, Boolean _isBlackoutEnd = false)
    {
        // Returning false skips the original GamePause. This drops an unpause only when the hold
        // flag is set, the call is not a blackout end, and the battle sits at the breakpoint
        // frame.
        if (break_flag && _pause is false && _isBlackoutEnd is false && break_point == Mathf.RoundToInt(60 * (Int32.Parse(Localization.dictionary["time_limit"][0]) - __instance.TimeLimit)))
            return false;
        else return true;
    }

    /// <summary>
    /// Clear the breakpoint
    /// </summary>
    [HarmonyPatch(typeof(global::Elements.Battle.BattleManager), nameof(global::Elements.Battle.BattleManager.Init))]
    [HarmonyPrefix]
    private static Boolean Init()
    {
        // Cleared on every battle init so an old breakpoint or pause doesn't carry into the new
        // battle, which gets a record of its own.
        break_point = null;
        break_flag = false;
        // The new record starts with InBattle set to true, which the background-skip check in
        // _UnitCtrl requires.
        BattleDataProcessor.Instances.Add(new BattleData { InBattle = true, RandomSeed = global::Elements.Battle.BattleManager.RandomSeed });
        return true;
    }

    /// <summary>
    /// Reset the skip state when skipping for revival
    /// </summary>
    [HarmonyPatch(typeof(global::Elements.Battle.BattleManager), nameof(global::Elements.Battle.BattleManager.RevivalAtFinishBattle))]
    [HarmonyPrefix]
    private static Boolean RevivalAtFinishBattle(global::Elements.Battle.BattleManager __instance)
    {
        // For a revival skip, this removes coroutines, resets the state to NoSkip, hides the fade
        // and unloads the skip animation before the original runs; both branches return true, so
        // the original always runs.
        if (__instance.tempData.BattleSkipState == global::Elements.eBattleSkipState.SkipForRevival)
        {
            __instance.RemoveAllCoroutines();
            __instance.tempData.BattleSkipState = global::Elements.eBattleSkipState.NoSkip;
            global::Elements.ExtensionMethods.SetActive(__instance.UnitUiCtrl.fullScreenFade, false);
            global::Elements.ManagerSingleton<global::Elements.ViewManager>.Instance.PartsBattleSkipAnime.Unload();

            return true;
        }

        return true;
    }
}
