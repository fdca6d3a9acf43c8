/*
 * Before the game parses a clan battle training finish response, this prefix rewrites the
 * response's damage_result to the real boss damage times a score multiplier. The multiplier comes
 * from the current training quest, phase and boss number. The prefix returns true, so the original
 * parser then reads the rewritten value.
 */
using Elements;
using HarmonyLib;
using LitJson;

namespace _Elements;

[HarmonyPatch]
public class _ClanBattleTask
{
    [HarmonyPatch(typeof(ClanBattleTask), "ParseClanBattleTrainingFinishPartial"), HarmonyPrefix]
    public static bool ParseClanBattleTrainingFinishPartial(ref JsonData _data)
    {
        // An empty response is passed to the original unchanged.
        if (_data.Count == 0)
        {
            return true;
        }

        var clanTempData = Singleton<ClanBattleTempData>.Instance;
        var questId = clanTempData.BattleTrainingId;
        var phase = clanTempData.BattlePhase;
        var bossNo = clanTempData.BossOrderNum;
        var mul = TrialBattleUtility.GetClanBattleBossScore(questId, phase, bossNo);
        _data["damage_result"] = new JsonData(mul * clanTempData.ClanBattleBossRealDamage);
        return true;
    }
}
