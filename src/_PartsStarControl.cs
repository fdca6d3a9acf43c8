/*
 * Before setStars runs, the unit rarity argument is set to the maximum, so a max of 6 makes the
 * original draw rarity 6.
 */
using Elements;
using HarmonyLib;

namespace _Elements;

[HarmonyPatch]
public class _PartsStarControl
{
    [HarmonyPatch(typeof(PartsStarControl), "setStars"), HarmonyPrefix]
    public static bool SetStars(ref int _unitRarity, int _currentRarity, int _max, PartsStarControl.StarInfo _star)
    {
        _unitRarity = _max;
        return true;
    }
}
