/*
 * Harmony patches on UnitComponentDamageControl that log each damage hit to BattleDataProcessor.
 * The SetDamage prefix stores the target's part index in Duration and lets the original run. The
 * setDamageImpl postfix captures the computed damage and critical flag in static properties. The
 * SetDamage postfix then reads them, adjusts the critical flag for barrier-critical states, sends
 * OnReceiveDamage and clears them. Because the statics are shared, these three calls have to
 * happen in this order for one hit at a time.
 */
using System.Collections.Generic;
using Elements;
using Elements.Battle;
using Elements.Battle.Core;
using HarmonyLib;
using PrincessStudioDefinition;
using UnityEngine;
using Il2CppSystem;
using Func = Il2CppSystem.Func<int, float, int>;

namespace _Elements.Battle.Core;

[HarmonyPatch]
public class _UnitComponentDamageControl
{
    /// <summary>
    /// Holds the latest setDamageImpl result and the game's critical roll for it until the SetDamage
    /// postfix reads and clears them.
    /// </summary>
    public static long? Num { get; private set; }
    public static bool Critical { get; private set; }
    /// <summary>
    /// Set by the SetDamage prefix to the target part's index, or to -1 when the target is not
    /// PartsData; this class never reads or clears it.
    /// </summary>
    public static int? Duration { get; set; }

    [HarmonyPatch(typeof(UnitComponentDamageControl), nameof(UnitComponentDamageControl.setDamageImpl))]
    [HarmonyPostfix]
    public static void SetDamageImpl(long __result, bool _critical)
    {
        Num = __result;
        Critical = _critical;
    }

    [HarmonyPatch(typeof(UnitComponentDamageControl), nameof(UnitComponentDamageControl.SetDamage))]
    [HarmonyPrefix]
    public static bool SetDamage(DamageData _damageData)
    {
        Duration = _damageData.Target is not PartsData ? -1 : _damageData.Target.Index;
        
        // Returning true lets the original SetDamage run, and that run fills Num and Critical
        // through setDamageImpl.
        return true;
    }

    [HarmonyPatch(typeof(UnitComponentDamageControl), nameof(UnitComponentDamageControl.SetDamage))]
    [HarmonyPostfix]
    public static void SetDamage(UnitComponentDamageControl __instance,
        DamageData _damageData,
        bool _byAttack,
        int _actionId,
        OnDamageHitDelegate _onDamageHit = null,
        bool _hasEffect = true,
        Elements.Skill _skill = null,
        bool _energyAdd = true,
        Il2CppSystem.Action _onDefeat = null,
        bool _noMotion = false,
        float _damageWeight = 1f,
        float _damageWeightSum = 1f,
        Func _upperLimitFunc = null,
        float _energyChargeMultiple = 1,
        System.Collections.Generic.Dictionary<eStateIconType, System.Collections.Generic.List<UnitCtrl>> _usedChargeEnergyByReceiveDamage = null)
    {
        // The game's own critical roll, as SetDamage handed it to setDamageImpl.
        var isCritical = Critical;

        var isLogBarrierCritical = false;
        // Only attacks are checked, and the first matching state wins: physical damage under
        // BarrierCriticalByAttack, magic damage under BarrierCriticalByMagic, then BarrierCritical
        // for any damage type.
        if (_damageData.ActionType == eActionType.Attack)
        {
            if (_damageData.DamageType == DamageData.eDamageType.Physics &&
                __instance.componentAbnormal.IsAbnormalState(eAbnormalState.BarrierCriticalByAttack))
                isLogBarrierCritical = true;
            else if (_damageData.DamageType == DamageData.eDamageType.Magic &&
                     __instance.componentAbnormal.IsAbnormalState(eAbnormalState.BarrierCriticalByMagic))
                isLogBarrierCritical = true;
            else if (__instance.componentAbnormal.IsAbnormalState(eAbnormalState.BarrierCritical))
                isLogBarrierCritical = true;
        }

        // Under any of those states, the logged flag comes from IsLogBarrierCritical on the damage
        // data instead of from the roll.
        if (isLogBarrierCritical)
            isCritical = _damageData.IsLogBarrierCritical;
        
        // DealtDamage falls back to 0 when no setDamageImpl result was captured. The logical frame
        // is computed twice in the same way. The critical damage rate is sent doubled, so 1.5 is
        // logged as 3.
        BattleDataProcessor.Instance.OnReceiveDamage(__instance.unitController.UnitId, _damageData.Source?.UnitId ?? 0, new PrincessStudioDefinition.Models.Battle.PlayerDamageData()
        {
            LogicalFrameCount = Mathf.RoundToInt(60f * (int.Parse(Localization.dictionary["time_limit"][0]) - __instance.battleManager.TimeLimit)),
            SkillId = _skill?.SkillId ?? 0,
            RenderFrameCount = (int)__instance.battleManager.FrameCount,
            DealtDamage = Num ?? 0,
            IsCritical = isCritical,
            CriticalRate = _damageData.CriticalRate,
            CriticalDamageRateDoubled = _damageData.CriticalDamageRate * 2
        }, _actionId, Mathf.RoundToInt(60f * (int.Parse(Localization.dictionary["time_limit"][0]) - __instance.battleManager.TimeLimit)),
            __instance?.unitController.IsOther, _damageData.Source?.IsOther);
        
        // Cleared so the next hit does not reuse these values.
        Num = null;
        Critical = false;
    }
}
