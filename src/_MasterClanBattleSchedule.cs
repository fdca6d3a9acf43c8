/*
 * Replaces GetDesignationPeriodSchedule by copying the master schedule table into a plain
 * dictionary and returning a schedule from it. The original method never runs.
 */
using System.Collections.Generic;
using System.Linq;
using Elements;
using Elements.Data;
using HarmonyLib;
using static Elements.Data.MasterClanBattleSchedule;

namespace _Elements;

[HarmonyPatch]
public class _MasterClanBattleSchedule
{
    [HarmonyPatch(typeof(MasterClanBattleSchedule), nameof(MasterClanBattleSchedule.GetDesignationPeriodSchedule)),
     HarmonyPrefix]
    public static bool GetDesignationPeriodSchedule(MasterClanBattleSchedule __instance,
        ref ClanBattleSchedule __result, long _nowTime)
    {
        var dictionary = new Dictionary<int, ClanBattleSchedule>();
        var enumerator = __instance.dictionary.GetEnumerator();
        while (enumerator.MoveNext())
        {
            var keyValuePair = enumerator.Current;
            // TryAdd keeps the first value seen for a repeated key.
            dictionary.TryAdd(keyValuePair.key, keyValuePair.value);
        }

        foreach (var item in dictionary.Values.Reverse())
        {
            if (UserUtil.IsWithinTheTimeLimit(_nowTime, item.start_time, item.end_time))
            {
                __result = item;
            }
        }

        // The schedule finally returned is the last value of the copied dictionary in its
        // enumeration order. An empty table makes Last throw.
        __result = dictionary.Values.Last();
        return false;
    }
}
