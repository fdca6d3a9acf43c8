namespace PrincessStudioDefinition.Config
{
    using System.IO;
    using System.Text.Json;

    /// <summary>
    /// The plug-in's settings, read once from settings.json beside the library.
    /// </summary>
    public class Settings
    {
        public static Settings Current { get; } = JsonSerializer.Deserialize<Settings>(File.ReadAllText(PathOf("settings.json")))!;

        public string ServerRoot { get; set; } = "";
        public string AsmVersion { get; set; } = "";
        public int ClanBattleId { get; set; }
        public string MasterDatabase { get; set; } = "";

        /// <summary>A file beside the library, where the loader keeps the plug-in's files.</summary>
        public static string PathOf(string file) => Path.Combine(Path.GetDirectoryName(typeof(Settings).Assembly.Location)!, file);
    }

    public static class BattleConfigurations
    {
        public static string _serverRoot = Settings.Current.ServerRoot;
        public static string _asmVerString = Settings.Current.AsmVersion;
    }
}

namespace PrincessStudioDefinition.Controllers
{
    using PrincessStudioDefinition.Config;

    public record Session(Settings Config);

    public static class ApiController
    {
        public static Session Session { get; } = new(Settings.Current);
    }
}
