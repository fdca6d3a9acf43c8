/*
 * Two hooks on UnitCtrl: an update postfix that starts a background battle skip once, and a recast
 * postfix that records skill cooldowns in BattleDataProcessor.
 */
namespace _Elements;

using HarmonyLib;

using PrincessStudioDefinition;

using System;

[HarmonyPatch]
public class _UnitCtrl
{
    [HarmonyPatch(typeof(global::Elements.UnitCtrl), nameof(global::Elements.UnitCtrl._Update))]
    [HarmonyPostfix]
    public static void UpdatePostfix(global::Elements.UnitCtrl __instance)
    {
        // BackgroundMode holds (enabled, target record count). It fires when Instances has reached
        // that count and the current record is in battle. Once BattleReady is true, it enables
        // taps, presses skip, turns auto off, and resets the mode so this runs only once.
        if (BattleDataProcessor.BackgroundMode.Item1 && BattleDataProcessor.Instances.Count == BattleDataProcessor.BackgroundMode.Item2 && BattleDataProcessor.Instance.InBattle)
        {
            if (__instance.battleManager.BattleReady)
            {
                __instance.battleManager.UnitUiCtrl.EnableTap = true;
                __instance.battleManager.UnitUiCtrl.onClickSkipBattleButton();
                __instance.battleManager.UnitUiCtrl.IsAutoMode = false;
                BattleDataProcessor.BackgroundMode = new(false, 0);
            }
        }
    }

    /// <summary>
    /// Cooldown countdown recording
    /// </summary>
    [HarmonyPatch(typeof(global::Elements.UnitCtrl), nameof(global::Elements.UnitCtrl.SetRecastTime))]
    [HarmonyPostfix]
    private static void SetRecastTime(global::Elements.UnitCtrl __instance, Int32 _skillId)
    {
        // Skill id 0 is never recorded.
        if (_skillId == 0) return;

        // Other-side ids below 1,000,000 are shifted by 500,000, matching the ids in
        // _UnitActionController.
        BattleDataProcessor.Instance.SetRecastTime(__instance?.IsOther == true && __instance.UnitId < 1_000_000 ? __instance.UnitId + 500_000 : __instance.UnitId, _skillId, (Single)__instance.CastTimer);
    }
}
