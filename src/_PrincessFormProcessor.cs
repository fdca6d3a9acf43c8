/*
 * After a unit's form processor is initialized, the unit's starting HP and defense values are sent
 * to BattleDataProcessor, stamped with the elapsed battle time in frames. A multi-part boss
 * reports each part's defense with that part's index. Any other unit reports its own parameter
 * defense without an index.
 */
using System;
using Elements;
using Elements.Battle;
using Elements.Battle.Core;
using HarmonyLib;
using PrincessStudioDefinition;
using UnityEngine;

namespace _Elements;

[HarmonyPatch]
public class _PrincessFormProcessor
{
    [HarmonyPatch(typeof(PrincessFormProcessor), "Initialize"), HarmonyPostfix]
    public static void Initialize(UnitCtrl _unitCtrl,
        UnitActionController _unitActionController,
        BattleManager _battleManager,
        IBattleTimeScaleForUnitCtrl _battleTimeScale)
    {
        // HP is converted to int for the report, and the time stamp is the full limit from
        // "time_limit" minus the remaining TimeLimit, times 60.
        BattleDataProcessor.Instance.OnUnitHPChange(_unitCtrl.UnitId, _unitCtrl.IsOther,
            Convert.ToInt32(_unitCtrl.ComponentParameter.Hp),
            Mathf.RoundToInt(60 * (int.Parse(Localization.dictionary["time_limit"][0]) -
                                   _battleManager.TimeLimit)));
        // For parts bosses, only the per-part reports are sent. The early return skips the
        // whole-unit defense report.
        if (_unitCtrl.IsPartsBoss)
        {
            var enumerator = _unitCtrl.ComponentMultiPartsBoss.BossPartsListForBattle.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var current = enumerator.Current;
                BattleDataProcessor.Instance.OnBossDEFChange(current.Def,
                    current.MagicDef,
                    Mathf.RoundToInt(60 * (int.Parse(Localization.dictionary["time_limit"][0]) - _battleManager.TimeLimit)),
                    _unitCtrl?.IsOther, current.Index);
            }

            return;
        }

        // Non-parts units report here whether or not they are bosses.
        BattleDataProcessor.Instance.OnBossDEFChange(_unitCtrl.ComponentParameter.Def,
            _unitCtrl.ComponentParameter.MagicDef,
            Mathf.RoundToInt(60 * (int.Parse(Localization.dictionary["time_limit"][0]) - _battleManager.TimeLimit)),
            _unitCtrl?.IsOther);
    }
}
