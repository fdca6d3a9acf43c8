/*
 * Patches two methods on individual boss parts. After a part's break state changes, the break is
 * reported to BattleDataProcessor. Buff and debuff handling for a part is replaced by a prefix
 * that changes the part's own stats, logs with the part index and reports defense changes for
 * bosses.
 */
using Elements;
using Elements.Battle;
using Elements.Battle.Core;
using HarmonyLib;
using PrincessStudioDefinition;
using PrincessStudioDefinition.Config;
using UnityEngine;

namespace _Elements;

[HarmonyPatch]
public class _PartsData
{
    [HarmonyPatch(typeof(PartsData), "SetBreak"), HarmonyPostfix]
    public static void SetBreak(PartsData __instance, bool _enable, Transform _unitUiCtrl, bool _displayEffect)
    {
        // Parts without a multi-target cursor report nothing.
        if (__instance.MultiTargetCursor == null)
        {
            return;
        }

        // Break time is converted to frames, so 2.5 seconds gives 150. Elapsed battle time uses
        // the same limit-minus-remaining formula times 60.
        BattleDataProcessor.Instance.OnBreak(__instance.Owner.UnitId, Mathf.RoundToInt(60 * __instance.BreakTime),
            _enable,
            Mathf.RoundToInt(60 * (int.Parse(Localization.dictionary["time_limit"][0]) - __instance.battleManager.TimeLimit)),
            __instance.Index);
    }

    [HarmonyPatch(typeof(PartsData), "SetBuffDebuff"), HarmonyPrefix]
    public static bool SetBuffDebuff(PartsData __instance, bool _enable, int _value,
        BuffParamKind _kind, UnitCtrl _source, IBattleLog _battleLog, bool _additional)
    {
        // A removal is negated so every branch adds. Only this local copy changes, since _value is
        // not passed by reference.
        if (!_enable)
        {
            _value *= -1;
        }

        // Additional buffs accumulate per kind in the part's own dictionary and skip stats,
        // logging and reporting.
        if (_additional)
        {
            if (__instance.additionalBuffDictionary.ContainsKey(_kind))
            {
                __instance.additionalBuffDictionary[_kind] += _value;
            }
            else
            {
                __instance.additionalBuffDictionary.Add(_kind, _value);
            }

            return false;
        }

        // Kinds outside this shorter switch, such as HP or SPEED, leave every stat unchanged and
        // log 0 as the result.
        var acRes = 0L;
        switch (_kind)
        {
            case BuffParamKind.ATK:
                __instance.Atk += _value;
                acRes = __instance.Atk;
                break;
            case BuffParamKind.MATK:
                __instance.MagicStr += _value;
                acRes = __instance.MagicStr;
                break;
            case BuffParamKind.DEF:
                __instance.Def += _value;
                acRes = __instance.Def;
                // For a boss owner, the new DEF and MDEF of this part are reported with its index.
                // This happens before DefForDamagedEnergy is updated.
                if (__instance.Owner.IsBoss)
                {
                    BattleDataProcessor.Instance.OnBossDEFChange(__instance.Def,
                        __instance.MagicDef,
                        Mathf.RoundToInt(60 * (int.Parse(Localization.dictionary["time_limit"][0]) - __instance.battleManager.TimeLimit)),
                        _source?.IsOther, __instance.Index);
                }

                __instance.DefForDamagedEnergy += _value;
                break;
            case BuffParamKind.MDEF:
                __instance.MagicDef += _value;
                acRes = __instance.MagicDef;
                if (__instance.Owner.IsBoss)
                {
                    BattleDataProcessor.Instance.OnBossDEFChange(__instance.Def,
                        __instance.MagicDef,
                        Mathf.RoundToInt(60 * (int.Parse(Localization.dictionary["time_limit"][0]) - __instance.battleManager.TimeLimit)),
                        _source?.IsOther, __instance.Index);
                }

                __instance.MagicDefForDamagedEnergy += _value;
                break;
            case BuffParamKind.DODGE:
                __instance.Dodge += _value;
                acRes = __instance.Dodge;
                break;
            case BuffParamKind.PHYSICAL_CRI:
                __instance.PhysicalCritical += _value;
                acRes = __instance.PhysicalCritical;
                break;
            case BuffParamKind.MAGIC_CRI:
                __instance.MagicCritical += _value;
                acRes = __instance.MagicCritical;
                break;
            case BuffParamKind.LIFE_STEAL:
                __instance.LifeSteal += _value;
                acRes = __instance.LifeSteal;
                break;
            case BuffParamKind.ACCURACY:
                __instance.Accuracy += _value;
                acRes = __instance.Accuracy;
                break;
        }

        // Same code scheme as the owner-level log, 1000 or 2000 plus the kind, but it carries this
        // part's index.
        _battleLog.AppendBattleLog(eBattleLogType.BUFF_DEBUFF, (_enable ? 1 : 2) * 1000 + (int)_kind,
            _value, acRes, 0, 0, 1, __instance.Index, _source, __instance.Owner);
        return false;
    }
}
