/*
 * Two hooks on the game's battle log feed every log entry to the shared BattleDataProcessor. A
 * postfix on AddSendBattleLogCsvPostParam turns the whole log list into CSV and passes it on. A
 * prefix replaces AppendBattleLog outright: it builds each BattleLogData itself, stores it with
 * the game's own filter, and hands it to the processor with the elapsed logical frame. On the way
 * it uses up a duration stashed by _UnitComponentDamageControl and marks queued auto-UB presses as
 * fired.
 */
namespace _Elements.Battle;

using HarmonyLib;

using Il2CppSystem.Collections.Generic;

using PrincessStudioDefinition;

using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using UnityEngine;

[HarmonyPatch]
public class _BattleLog
{
    /// <summary>
    /// Capture the battle log csv
    /// </summary>
    [HarmonyPatch(typeof(global::Elements.Battle.BattleLog), nameof(global::Elements.Battle.BattleLog.AddSendBattleLogCsvPostParam))]
    [HarmonyPostfix]
    public static void AddSendBattleLogCsvPostParam(global::Elements.Battle.BattleLog __instance)
    {
        var csv = __instance.battleLogListToCsv(__instance.battleLogList);

        BattleDataProcessor.Instance.OnBattleLog(csv);
    }

    [HarmonyPatch(typeof(global::Elements.Battle.BattleLog), nameof(global::Elements.Battle.BattleLog.AppendBattleLog))]
    [HarmonyPrefix]
    public static Boolean AppendBattleLog(global::Elements.Battle.BattleLog __instance,
                                          global::Elements.eBattleLogType _battleLogType,
                                          Int32 _type,
                                          Int64 _value,
                                          Int64 _currentValue,
                                          ref Int32 _duration,
                                          Int32 _actionId,
                                          Int32 _value2 = 1,
                                          Int32 _value3 = 1,
                                          global::Elements.UnitCtrl _source = null,
                                          global::Elements.UnitCtrl _target = null)
    {
        // The stashed Duration is a one-shot override that applies only to Damage entries;
        // clearing it to null keeps it from leaking into a later log.
        if (_Elements.Battle.Core._UnitComponentDamageControl.Duration is Int32 raw_duration && _battleLogType == global::Elements.eBattleLogType.Damage)
        {
            _duration = raw_duration;
            _Elements.Battle.Core._UnitComponentDamageControl.Duration = null;
        }

        var battle = __instance.battleManager;

        var logs = global::Elements.Battle.BattleLog.BATTLE_LOG_SETTING;

        var list = __instance.battleLogList;

        if (_battleLogType == global::Elements.eBattleLogType.ItemUnitSkill)
        {
            // IndexOf returns -1 when the source is not in UnitList, and that case is sent to slot
            // 5, so the slots run 0 to 5.
            var slot_index = __instance.battleManager.Cast<global::Elements.Battle.BattleManager>().UnitList.IndexOf(_source);

            if (slot_index == -1) slot_index = 5;

            if (slot_index >= 0 && slot_index <= 5)
            {
                // Each of the three auto-UB structures is shared through Localization.dictionary:
                // the entry's first string is parsed as a GCHandle pointer and its Target is cast
                // back with as, which yields null on a type mismatch.
                var pressed = (GCHandle.FromIntPtr(new IntPtr(Int64.Parse(Localization.dictionary["autoub_pressed"][0]))).Target as global::System.Collections.Generic.List<Boolean>);

                var queues = (GCHandle.FromIntPtr(new IntPtr(Int64.Parse(Localization.dictionary["autoub_queues"][0]))).Target as global::System.Collections.Generic.Queue<Int32>[]);

                var details = (GCHandle.FromIntPtr(new IntPtr(Int64.Parse(Localization.dictionary["autoub_details"][0]))).Target as global::System.Collections.Generic.List<global::System.Tuple<Int32, Int32>>);

                // Logical frame = round(60 × (configured time_limit − remaining TimeLimit)); for
                // example, a limit of 90 with 88.5 left gives 90.
                var now = Mathf.RoundToInt(60 * (Int32.Parse(Localization.dictionary["time_limit"][0]) - __instance.battleManager.Cast<global::Elements.Battle.BattleManager>().TimeLimit));

                // Only the head of the slot's queue is checked; it is dequeued and marked pressed
                // when its planned frame (Item2) equals now, and otherwise it waits for a later
                // log.
                if (queues[slot_index].Count > 0)
                {
                    var press_index = queues[slot_index].Peek();

                    if (details[press_index].Item2 == now)
                    {
                        pressed[queues[slot_index].Dequeue()] = true;
                    }
                }
            }
        }

        // The wave number is absolute and 1-based: the wave offset plus the current 0-based wave
        // plus 1.
        var wavecount = battle.GetCurrentWaveOffset() + battle.CurrentWave + 1;

        var log = new global::Elements.BattleLogData();

        log.SetBattleLogType((Int32)_battleLogType);

        log.SetSourceUnitId(_source == null ? 0 : _source.UnitId);

        log.SetTargetUnitId(_target == null ? 0 : _target.UnitId);

        // Unit tag: 0 when there is no unit, otherwise 100 + instance id for own units and 200 +
        // instance id for the other side, so enemy instance 3 gives 203.
        log.SetTargetIsOwnUnit(_target == null ? 0 : (_target.IsOther ? 200 : 100) + _target.UnitInstanceId);

        log.SetType(_type);

        log.SetCurrentValue(_currentValue);

        log.SetValue1(_value);

        log.SetDuration(_duration);

        log.SetFrame((Int32)battle.FrameCount);

        log.SetSourceIsOwnUnit(_source == null ? 0 : (_source.IsOther ? 200 : 100) + _source.UnitInstanceId);

        log.SetActionId(_actionId);

        log.SetWaveCount(wavecount);

        log.SetValue2(_value2);

        log.SetValue3(_value3);

        // Damage entries are stored even when BATTLE_LOG_SETTING turns their type off.
        if (logs[_battleLogType] || _battleLogType == global::Elements.eBattleLogType.Damage)
        {
            list.Add(log);
        }

        // The processor receives every entry, including those the filter kept out of
        // battleLogList.
        BattleDataProcessor.Instance.OnReceiveLog(log, Mathf.RoundToInt(60 * (Int32.Parse(Localization.dictionary["time_limit"][0]) - battle.Cast<global::Elements.Battle.BattleManager>().TimeLimit)));

        // Returning false skips the original AppendBattleLog, so only this code adds to
        // battleLogList.
        return false;
    }
}
