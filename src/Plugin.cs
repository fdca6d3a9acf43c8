using BepInEx;
using BepInEx.Unity.IL2CPP;

using HarmonyLib;

using PrincessStudioDefinition;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

/// <summary>
/// The plug-in's start: the loader calls Load(), which sets up what the patches read and applies
/// every patch.
/// </summary>
[BepInPlugin(Guid, "Battle record patches", "1.0.0")]
public class Plugin : BasePlugin
{
    private const String Guid = "battle.record.patches";

    public override void Load()
    {
        // The auto-UB state that _BattleLog reads: pressed flags, per-slot queues of press indexes
        // and press details, held by GC handles whose pointers stand in the localization dictionary.
        Localization.dictionary["autoub_pressed"] = Handle(new List<Boolean>());
        Localization.dictionary["autoub_queues"] = Handle(Enumerable.Range(0, 6).Select(_ => new Queue<Int32>()).ToArray());
        Localization.dictionary["autoub_details"] = Handle(new List<Tuple<Int32, Int32>>());

        new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
    }

    private static List<String> Handle(Object target) => new() { GCHandle.ToIntPtr(GCHandle.Alloc(target)).ToInt64().ToString() };
}
