// Stand-in for the plug-in loader (BepInEx for IL2CPP games): the attribute that names a plug-in
// and the base class whose Load() the loader calls.
namespace BepInEx
{
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class BepInPlugin : System.Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public abstract void Load();
    }
}
