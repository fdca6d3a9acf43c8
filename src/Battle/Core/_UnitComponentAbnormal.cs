/*
 * Harmony postfixes on UnitComponentAbnormal that report buff and debuff changes to
 * BattleDataProcessor after the game has applied them. SetBuffParam either logs a resist miss or
 * records the effect's duration under a key built from hash codes. EnableBuffParam reports one
 * OnBuff event per affected part, then one OnAbnormalStateChange summary, both stamped with a
 * logical frame taken from the elapsed time limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elements;
using Elements.Battle.Core;
using HarmonyLib;
using PrincessStudioDefinition;
using UnityEngine;
using KeyValuePair = System.Collections.Generic.KeyValuePair<Elements.BasePartsData, long>;

namespace _Elements.Battle.Core;

[HarmonyPatch]
internal class _UnitComponentAbnormal
{
    [HarmonyPatch(typeof(UnitComponentAbnormal), nameof(UnitComponentAbnormal.SetBuffParam))]
    [HarmonyPostfix]
    public static void SetBuffParam(UnitComponentAbnormal __instance,
        BuffParamKind _resistMissCheckParamKind,
        Il2CppSystem.Collections.Generic.Dictionary<BasePartsData, long> _value,
        float _time,
        UnitCtrl _source,
        bool _isBuff)
    {
        // A debuff on a unit under CantMagic is neither logged as a miss nor timed.
        if (!_isBuff && __instance.IsAbnormalState(eAbnormalState.CantMagic))
            return;

        // This managed copy of the Il2Cpp entries is what LINQ's All runs over below.
        var dictionary = new Dictionary<BasePartsData, long>();
        var enumerator = _value.GetEnumerator();
        while (enumerator.MoveNext())
        {
            var keyValuePair = enumerator.Current;
            dictionary.Add(keyValuePair.Key, keyValuePair.Value);
        }

        // All is true for an empty dictionary, so a debuff with no parts is also logged as a
        // resist miss; otherwise every part must resist exactly 100 percent.
        if (!_isBuff && dictionary.All(val => val.Key.GetDebuffResistPercent(_resistMissCheckParamKind) == 100f))
        {
            __instance.componentDamageControl.SetMissAtk(_source, eMissLogType.RESIST, eDamageEffectType.CMD_MISS);
        }
        else if (_source != null)
        {
            // The key is the sum of the two hash codes, raised by 500000 when the source IsOther
            // and the sum is under 1000000: a sum of 1234 becomes 501234, while 2000000 stays as
            // it is.
            BattleDataProcessor.Instance.SetBuffTime(
                _source.IsOther && _value.GetHashCode() + _source.GetHashCode() < 1000000
                    ? _value.GetHashCode() + _source.GetHashCode() + 500000
                    : _value.GetHashCode() + _source.GetHashCode(),
                _time);
        }
    }

    [HarmonyPatch(typeof(UnitComponentAbnormal), nameof(UnitComponentAbnormal.EnableBuffParam))]
    [HarmonyPostfix]
    public static void EnableBuffParam(UnitComponentAbnormal __instance,
        BuffParamKind _kind,
        Il2CppSystem.Collections.Generic.Dictionary<BasePartsData, long> _value,
        bool _enable,
        UnitCtrl _source,
        bool _isBuff,
        bool _additional)
    {
        var enumerator = _value.GetEnumerator();
        while (enumerator.MoveNext())
        {
            var keyValuePair = enumerator.Current;
            // The target id gets the same 500000 offset rule, and the part index is -1 unless the
            // key is PartsData. The kind is mapped by name, so Enum.Parse throws when no member
            // matches. The frame is 60 times the elapsed seconds: a parsed limit of 90 with
            // TimeLimit 75.5 gives 870.
            BattleDataProcessor.Instance.OnBuff(
                _source?.IsOther == true && __instance.unitController.UnitId < 1000000
                    ? __instance.unitController.UnitId + 500000
                    : __instance.unitController.UnitId,
                _source?.UnitId ?? 0,
                keyValuePair.Key is not PartsData ? -1 : keyValuePair.Key.Index,
                _enable,
                keyValuePair.Value,
                Enum.Parse<PrincessStudioDefinition.Models.Battle.UnitCtrl.BuffParamKind>(_kind.ToString()),
                (_value.GetHashCode() + _source?.GetHashCode()) ?? 0,
                Mathf.RoundToInt(60f * (int.Parse(Localization.dictionary["time_limit"][0]) - __instance.battleManager.TimeLimit))
            );
        }
        
        // Keeps the last value enumerated, or 0 if the dictionary is empty, as the single
        // MainValue.
        var damage = 0L;
        
        var enumerator2 = _value.Values.GetEnumerator();
        while (enumerator2.MoveNext())
        {
            damage = enumerator2.Current;
        }
        
        // Sent with IsBuff true whatever _isBuff is, and with the abnormal state left at its
        // default.
        BattleDataProcessor.Instance.OnAbnormalStateChange(__instance.unitController.UnitId, new()
        {
            CurrentAbnormalState = default,
            Enable = _enable,
            MainValue = damage,
            IsBuff = true,
            BuffParamKind = (int)_kind
        }, Mathf.RoundToInt(60f * (int.Parse(Localization.dictionary["time_limit"][0]) - __instance.battleManager.TimeLimit)),
        (int)__instance.battleManager.FrameCount, _source?.IsOther ?? false, __instance?.unitController.IsOther ?? false);
    }
}
