namespace PrincessStudioDefinition
{
    using System.Collections.Generic;
    using System.IO;
    using System.Text.Json;

    using PrincessStudioDefinition.Config;

    /// <summary>
    /// Key to values, loaded from localization.json; readers take the first value.
    /// </summary>
    public static class Localization
    {
        public static readonly Dictionary<string, List<string>> dictionary =
            JsonSerializer.Deserialize<Dictionary<string, List<string>>>(File.ReadAllText(Settings.PathOf("localization.json")))!;
    }
}

namespace PrincessStudioDefinition.Utility
{
    using System.Linq;

    using PrincessStudioDefinition.Models.Db;

    public static class StringEx
    {
        public static string GetLocalizedValue(this string key) => Localization.dictionary[key][0];
    }

    public static class Utils
    {
        /// <summary>The unit's name from unit_data, else from unit_enemy_data, else the id as text.</summary>
        public static string CacheSearchName(int unitId) =>
            MasterDataContext.Instance.UnitData.Where(u => u.UnitId == unitId).Select(u => u.UnitName).FirstOrDefault()
            ?? MasterDataContext.Instance.UnitEnemyData.Where(u => u.UnitId == unitId).Select(u => u.UnitName).FirstOrDefault()
            ?? unitId.ToString();
    }
}

namespace PrincessStudioDefinition.Utility.Fmk
{
    public static class Log
    {
        /// <summary>Writes the line to standard error, which the loader's console keeps.</summary>
        public static void Error(string line) => System.Console.Error.WriteLine(line);
    }
}
