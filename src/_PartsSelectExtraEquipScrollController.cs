/*
 * Before Init runs, the equipped-parameter dictionary argument is swapped for a new empty one. The
 * original Init then runs with that empty dictionary.
 */
using Elements;
using HarmonyLib;

namespace _Elements;

[HarmonyPatch]
public class _PartsSelectExtraEquipScrollController
{
    [HarmonyPatch(typeof(PartsSelectExtraEquipScrollController), "Init"), HarmonyPrefix]
    public static bool Init(ref Il2CppSystem.Collections.Generic.Dictionary<int, PartsDialogSelectExtraEquip.EquippedParam> _equipped)
    {
        _equipped = new();
        return true;
    }
}
