/*
 * Replaces the game's BasePartsData.SetBuffDebuff with a Harmony prefix that returns false on
 * every path, so the original method never runs. A removal is turned into a negative amount. That
 * amount is then either added to the owner's additional-buff dictionary or applied to the matching
 * stat on the owner's parameter component. A direct change is written to the battle log. For boss
 * owners, the current defense and magic defense are then reported to BattleDataProcessor together
 * with the elapsed battle time in frames.
 */
using Cute;
using Elements;
using Elements.Battle;
using Elements.Battle.Core;
using HarmonyLib;
using PrincessStudioDefinition;
using PrincessStudioDefinition.Config;
using UnityEngine;

namespace _Elements;

[HarmonyPatch]
public static class _BasePartsData
{
    [HarmonyPatch(typeof(BasePartsData), "SetBuffDebuff"), HarmonyPrefix]
    public static bool SetBuffDebuff(BasePartsData __instance, bool _enable, ref int _value,
        BuffParamKind _kind, UnitCtrl _source, ref IBattleLog _battleLog, bool _additional)
    {
        // A removal arrives with _enable false and the same positive amount. Negating it here lets
        // every branch below simply add. For example, removing a 150 ATK buff adds -150.
        if (!_enable)
        {
            _value *= -1;
        }

        // Additional buffs are only summed per kind in the owner's dictionary. They return before
        // the stat switch, the logging and the boss report.
        if (_additional)
        {
            if (__instance.Owner.ComponentAbnormal.AdditionalBuffDictionary.ContainsKey(_kind))
            {
                __instance.Owner.ComponentAbnormal.AdditionalBuffDictionary[_kind] += _value;
            }
            else
            {
                __instance.Owner.ComponentAbnormal.AdditionalBuffDictionary.Add(_kind, _value);
            }

            return false;
        }

        // Holds the stat value after the change so the log can record it. Kinds not handled by the
        // switch leave it at 0, but they are still logged.
        var acRes = 0L;
        switch (_kind)
        {
            case BuffParamKind.ATK:
                __instance.Owner.ComponentParameter.Atk += _value;
                acRes = __instance.Owner.ComponentParameter.Atk;
                break;
            // DEF and MDEF also shift their ForDamagedEnergy counterparts by the same amount,
            // which keeps each pair in step.
            case BuffParamKind.DEF:
                __instance.Owner.ComponentParameter.Def += _value;
                acRes = __instance.Owner.ComponentParameter.Def;
                __instance.Owner.ComponentParameter.DefForDamagedEnergy += _value;
                break;
            case BuffParamKind.MATK:
                __instance.Owner.ComponentParameter.MagicStr += _value;
                acRes = __instance.Owner.ComponentParameter.MagicStr;
                break;
            case BuffParamKind.MDEF:
                __instance.Owner.ComponentParameter.MagicDef += _value;
                acRes = __instance.Owner.ComponentParameter.MagicDef;
                __instance.Owner.ComponentParameter.MagicDefForDamagedEnergy += _value;
                break;
            case BuffParamKind.DODGE:
                __instance.Owner.ComponentParameter.Dodge += _value;
                acRes = __instance.Owner.ComponentParameter.Dodge;
                break;
            case BuffParamKind.PHYSICAL_CRI:
                __instance.Owner.ComponentParameter.PhysicalCritical += _value;
                acRes = __instance.Owner.ComponentParameter.PhysicalCritical;
                break;
            case BuffParamKind.MAGIC_CRI:
                __instance.Owner.ComponentParameter.MagicCritical += _value;
                acRes = __instance.Owner.ComponentParameter.MagicCritical;
                break;
            case BuffParamKind.ENERGY_RECOVER:
                __instance.Owner.ComponentParameter.EnergyRecoveryRate += _value;
                acRes = __instance.Owner.ComponentParameter.EnergyRecoveryRate;
                break;
            case BuffParamKind.LIFE_STEAL:
                __instance.Owner.ComponentParameter.LifeSteal += _value;
                acRes = __instance.Owner.ComponentParameter.LifeSteal;
                break;
            // MoveSpeed is updated inside the cast, and only the truncated int result reaches the
            // log.
            case BuffParamKind.SPEED:
                acRes = (int)(__instance.Owner.ComponentParameter.MoveSpeed += _value);
                break;
            case BuffParamKind.PHYSICAL_CRI_DAMAGE_RATE:
                __instance.Owner.ComponentParameter.PhysicalCriticalDamageRate += _value;
                acRes = __instance.Owner.ComponentParameter.PhysicalCriticalDamageRate;
                break;
            case BuffParamKind.MAGIC_CRI_DAMAGE_RATE:
                __instance.Owner.ComponentParameter.MagicCriticalDamageRate += _value;
                acRes = __instance.Owner.ComponentParameter.MagicCriticalDamageRate;
                break;
            case BuffParamKind.ACCURACY:
                __instance.Owner.ComponentParameter.Accuracy += _value;
                acRes = __instance.Owner.ComponentParameter.Accuracy;
                break;
            // The four receive-damage kinds subtract instead of add, so a gained buff lowers the
            // stored value. For example, gaining 20 turns 100 into 80.
            case BuffParamKind.RECEIVE_CRITICAL_DMG_RATE:
                __instance.Owner.ComponentParameter.ReceiveCriticalDamageRate -= _value;
                acRes = __instance.Owner.ComponentParameter.ReceiveCriticalDamageRate;
                break;
            case BuffParamKind.ADD_RECEIVE_DMG_PER_MAGIC_AND_PHYSICAL:
                __instance.Owner.ComponentParameter.AdditionalPhysicalAndMagicReceiveDamagePercent -= _value;
                acRes = __instance.Owner.ComponentParameter.AdditionalPhysicalAndMagicReceiveDamagePercent;
                break;
            case BuffParamKind.ADD_RECEIVE_DMG_PER_PHYSICAL:
                __instance.Owner.ComponentParameter.AdditionalPhysicalReceiveDamagePercent -= _value;
                acRes = __instance.Owner.ComponentParameter.AdditionalPhysicalReceiveDamagePercent;
                break;
            case BuffParamKind.ADD_RECEIVE_DMG_PER_MAGIC:
                __instance.Owner.ComponentParameter.AdditionalMagicReceiveDamagePercent -= _value;
                acRes = __instance.Owner.ComponentParameter.AdditionalMagicReceiveDamagePercent;
                break;
            case BuffParamKind.ADD_PHYSICAL_DAMAGE_UP_PERCENT:
                __instance.Owner.ComponentParameter.AdditionalPhysicalDamageUpPercent += _value;
                acRes = __instance.Owner.ComponentParameter.AdditionalPhysicalDamageUpPercent;
                break;
            case BuffParamKind.ADD_MAGIC_DAMAGE_UP_PERCENT:
                __instance.Owner.ComponentParameter.AdditionalMagicDamageUpPercent += _value;
                acRes = __instance.Owner.ComponentParameter.AdditionalMagicDamageUpPercent;
                break;
            // MaxHp changes only when the result stays above zero. Current HP is then clamped down
            // to the new maximum. On a gain, each listener receives the HP ratio, for example
            // 600/1000 gives 0.6.
            case BuffParamKind.HP:
                if (__instance.Owner.ComponentParameter.MaxHp + _value > 0)
                {
                    __instance.Owner.ComponentParameter.MaxHp += _value;
                    acRes = (int)__instance.Owner.ComponentParameter.MaxHp;
                    if (__instance.Owner.ComponentParameter.MaxHp < __instance.Owner.ComponentParameter.Hp)
                    {
                        __instance.Owner.ComponentParameter.SetCurrentHp(__instance.Owner.ComponentParameter.MaxHp);
                    }

                    if (_enable)
                    {
                        var rate = (float)__instance.Owner.ComponentParameter.Hp /
                                   __instance.Owner.ComponentParameter.MaxHp;
                        foreach (var notify in __instance.Owner.ComponentDamageControl
                                     .OnRecoverListForChangeSpeedDisableByMaxHp)
                        {
                            notify.Value.Call(rate);
                        }
                    }
                }
                else
                {
                    // When MaxHp would reach zero or less, MaxHp itself is left unchanged. A
                    // living unit instead has HP set to 0 and its knight guard cleared.
                    if (__instance.Owner.ComponentParameter.Hp > 0)
                    {
                        __instance.Owner.ComponentParameter.Hp = 0;
                        __instance.Owner.ComponentAbnormal.ClearKnightGuard();
                        // The unit moves to DEAD only if it is not already dead and its state is
                        // ordered before DEAD.
                        if (!__instance.Owner.ComponentState.IsDead &&
                            __instance.Owner.ComponentState.CurrentState < ActionState.DEAD)
                        {
                            __instance.Owner.ComponentState.SetState(ActionState.DEAD);
                        }
                    }
                }

                break;
        }

        // The log code is 1000 plus the kind for a gain and 2000 plus the kind for a removal, so
        // removing kind 5 logs 2005. Where the PartsData version passes the part index, this one
        // passes -1.
        _battleLog.AppendBattleLog(eBattleLogType.BUFF_DEBUFF, (_enable ? 1 : 2) * 1000 + (int)_kind,
            _value, acRes, 0, 0, 1, -1, _source, __instance.Owner);
        if (!__instance.Owner.IsBoss)
        {
            return false;
        }

        // Elapsed frames are the full limit from localization entry "time_limit" minus the
        // remaining TimeLimit, times 60. For example, a limit of 90 with 30 remaining gives 3600.
        // IsOther is null when there is no source.
        BattleDataProcessor.Instance.OnBossDEFChange(__instance.Owner.ComponentParameter.Def,
            __instance.Owner.ComponentParameter.MagicDef,
            Mathf.RoundToInt(60 * (int.Parse(Localization.dictionary["time_limit"][0]) - __instance.battleManager.TimeLimit)),
            _source?.IsOther);
        return false;
    }
}
