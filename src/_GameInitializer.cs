/*
 * After the game sets up its server scheme, this overwrites the application server URL with the
 * configured root, a slash, the version string and a trailing slash.
 */
using Cute;
using Elements;
using HarmonyLib;
using PrincessStudioDefinition.Config;

namespace _Elements;

[HarmonyPatch]
public class _GameInitializer
{
    [HarmonyPatch(typeof(GameInitializer), "InitializeFrameworkServerScheme"), HarmonyPostfix]
    public static void InitializeFrameworkServerScheme()
    {
        CustomPreference._applicationServerUrl =
            BattleConfigurations._serverRoot + "/" + BattleConfigurations._asmVerString + "/";
    }
}
