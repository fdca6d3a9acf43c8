/*
 * Replaces initEquippedDictionary so the dialog's initial equipped dictionary is always a new
 * empty one and the original method never runs.
 */
using Elements;
using HarmonyLib;

namespace _Elements;

[HarmonyPatch]
public class _PartsDialogSelectExtraEquip
{
    [HarmonyPatch(typeof(PartsDialogSelectExtraEquip), "initEquippedDictionary"), HarmonyPrefix]
    public static bool InitEquippedDictionary(PartsDialogSelectExtraEquip __instance)
    {
        __instance.initialEquippedDic = new();
        return false;
    }
}
