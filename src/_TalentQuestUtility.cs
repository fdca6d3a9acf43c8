/*
 * Stores the quest id passed to onRequestTalentQuestBattleStart in a static property after the
 * original runs. It keeps only the most recent id, and it holds 0 until the first call.
 */
using Elements;
using HarmonyLib;

namespace _Elements;

[HarmonyPatch]
public class _TalentQuestUtility
{
    public static int QuestId { get; set; }

    [HarmonyPatch(typeof(TalentQuestUtility), "onRequestTalentQuestBattleStart"), HarmonyPostfix]
    public static void
        onRequestTalentQuestBattleStart(int _questId) =>
        QuestId = _questId;
}
