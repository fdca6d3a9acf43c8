/*
 * Two hooks on UnitActionController send skill starts and action executions to
 * BattleDataProcessor. Unit names and action master rows are looked up through dictionaries on the
 * processor, which are filled on the first miss and reused afterwards. Other-side units with ids
 * below 1,000,000 are shifted by 500,000 so they don't share an id with own units; for example,
 * 100101 becomes 600101. The ExecAction prefix always returns true, so the game's action still
 * runs after it is recorded.
 */
namespace _Elements;

using HarmonyLib;

using Newtonsoft.Json.Linq;

using PrincessStudioDefinition;
using PrincessStudioDefinition.Models.Battle;
using PrincessStudioDefinition.Models.Db;
using PrincessStudioDefinition.Models.Legacy;
using PrincessStudioDefinition.Utility.Fmk;

using System;
using System.Linq;

using UnityEngine;

[HarmonyPatch]
public class _UnitActionController
{
    [HarmonyPatch(typeof(global::Elements.UnitActionController), nameof(global::Elements.UnitActionController.StartAction))]
    [HarmonyPostfix]
    public static void StartAction(global::Elements.UnitActionController __instance, Boolean __result, Int32 skillId)
    {
        // The indexer throws if skillId is missing from skillDictionary.
        var skill = __instance.skillDictionary[skillId];

        if (!BattleDataProcessor.Instance.SourceOwnerUnitIds.TryGetValue(__instance.Owner.UnitId, out var unitname))
        {
            unitname = PrincessStudioDefinition.Utility.Utils.CacheSearchName(__instance.Owner.UnitId);

            BattleDataProcessor.Instance.SourceOwnerUnitIds.TryAdd(__instance.Owner.UnitId, unitname);
        }

        // The 500,000 shift and the enemy suffix apply only to other-side owners with ids below
        // 1,000,000.
        var is_other = __instance.Owner?.IsOther == true && __instance.Owner.UnitId < 1000000;

        BattleDataProcessor.Instance.AppendStartSkill(new UnitSkillExecData
        {
            SkillID = skillId,
            SkillName = skill.SkillName,
            CurrentSkillState = __result ? UnitSkillExecData.SkillState.Success : UnitSkillExecData.SkillState.Failed,
            StartLogicalFrameCount = Mathf.RoundToInt(60 * (Int32.Parse(Localization.dictionary["time_limit"][0]) - __instance.battleManager.Cast<global::Elements.Battle.BattleManager>().TimeLimit)),
            StartRenderFrameCount = (Int32)__instance.battleManager.Cast<global::Elements.Battle.BattleManager>().FrameCount,
            Unitid = is_other ? __instance.Owner.UnitId + 500000 : __instance.Owner.UnitId,
            UnitName = is_other ? unitname + PrincessStudioDefinition.Utility.StringEx.GetLocalizedValue("parenthesized_enemy") : unitname,
        });
    }

    [HarmonyPatch(typeof(global::Elements.UnitActionController), nameof(global::Elements.UnitActionController.ExecAction))]
    [HarmonyPrefix]
    public static Boolean ExecAction(global::Elements.UnitActionController __instance, global::Elements.Battle.Core.ActionParameter _action, global::Elements.Skill _skill, global::Elements.BasePartsData _target)
    {
        // The level comes from the skill level for the owner's current skill when one is recorded;
        // otherwise the unit's own level is used.
        var level = __instance.Owner.SkillLevels.TryGetValue(__instance.Owner.CurrentSkillId, out var l) ? l : (Int32)__instance.Owner.ComponentParameter.Level;

        var is_other = __instance.Owner?.IsOther == true && __instance.Owner.UnitId < 1000000;

        if (!BattleDataProcessor.Instance.ActionIds.TryGetValue(_action.ActionId, out var action))
        {
            // SingleOrDefault gives null for an unknown action id and throws if two rows share it;
            // a null result is cached too, so Describe falls back without a repeat search.
            action = MasterDataContext.Instance.SkillActions.SingleOrDefault(s => s.ActionId == _action.ActionId);

            BattleDataProcessor.Instance.ActionIds.TryAdd(_action.ActionId, action);
        }

        // Target names are cached by unit id in their own dictionary, separate from the source
        // names.
        if (!BattleDataProcessor.Instance.TargetOwnerUnitIds.TryGetValue(_target.Owner.UnitId, out var target_name))
        {
            target_name = PrincessStudioDefinition.Utility.Utils.CacheSearchName(_target.Owner.UnitId);

            BattleDataProcessor.Instance.TargetOwnerUnitIds.TryAdd(_target.Owner.UnitId, target_name);
        }

        // The shifted owner id is used twice, as the key here and in the record's Unitid, so
        // records for the same unit line up.
        BattleDataProcessor.Instance.AppendExecAction(is_other ? __instance.Owner.UnitId + 500000 : __instance.Owner.UnitId, _skill.SkillId, new()
        {
            ExecLogicalFrame = Mathf.RoundToInt(60 * (Int32.Parse(Localization.dictionary["time_limit"][0]) - __instance.battleManager.Cast<global::Elements.Battle.BattleManager>().TimeLimit)),
            ExecRenderFrameCount = (Int32)__instance.battleManager.Cast<global::Elements.Battle.BattleManager>().FrameCount,
            Describe = action?.ToString(new() { hp = (Int64)__instance.Owner.ComponentParameter.Hp,
                                              atk = (Int64)__instance.Owner.ComponentParameter.Atk,
                                              def = (Int64)__instance.Owner.ComponentParameter.Def,
                                              magicStr = (Int64)__instance.Owner.ComponentParameter.MagicStr,
                                              magicDef = (Int64)__instance.Owner.ComponentParameter.MagicDef }, level) ?? "咕咕咕",
            ActionID = _action.ActionId,
            Unitid = is_other ? __instance.Owner.UnitId + 500000 : __instance.Owner.UnitId,
            ActionType = _action.ActionType.ToString(),

            TargetNames = new() { _target.Owner.IsOther ? target_name + PrincessStudioDefinition.Utility.StringEx.GetLocalizedValue("parenthesized_enemy") : target_name },

            Result = UnitActionExecData.ActionState.Success,
        });

        return true;
    }
}
