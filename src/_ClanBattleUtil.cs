/*
 * Two prefixes fully replace ClanBattleUtil checks. The training-mode check reports whether a
 * training schedule exists for the configured clan battle and hands back that schedule. The
 * interval check always reports false.
 */
using Elements;
using HarmonyLib;
using PrincessStudioDefinition.Controllers;
using static Elements.Data.MasterClanBattleTrainingSchedule;

namespace _Elements;

[HarmonyPatch]
public class _ClanBattleUtil
{
    [HarmonyPatch(typeof(ClanBattleUtil), "IsTrainingModeTerm",
        new[] { typeof(ClanBattleTrainingSchedule) },
        new[] { ArgumentType.Out }), HarmonyPrefix]
    public static bool IsTrainingModeTerm(ref bool __result, out ClanBattleTrainingSchedule _outTrainingSchedule)
    {
        //获取练习模式日程信息
        _outTrainingSchedule = null;
        // Before the release time, no schedule is searched and the out value stays null.
        if (!Singleton<UserData>.Instance.IsClanBattleTrainingModeReleaseTime())
        {
            __result = false;
            return false;
        }

        var list = ManagerSingleton<Elements.Data.MasterDataManager>.Instance.masterClanBattleTrainingSchedule.dictionary
            .Values;
        var enumerator = list.GetEnumerator();
        while (enumerator.MoveNext())
        {
            var current = enumerator.Current;
            // The first schedule whose training_id equals the session's ClanBattleId wins. Later
            // matches are never examined.
            if (ApiController.Session.Config.ClanBattleId != current.training_id)
            {
                continue;
            }

            _outTrainingSchedule = current;
            __result = true;
            return false;
        }

        // No matching entry gives false with a null schedule.
        __result = false;
        return false;
    }

    [HarmonyPatch(typeof(ClanBattleUtil), "IsIntervalTerm"), HarmonyPrefix]
    public static bool IsIntervalTerm(ref bool __result)
    {
        __result = false;
        return false;
    }
}
