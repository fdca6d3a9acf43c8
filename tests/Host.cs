using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Elements;
using Elements.Battle;
using PrincessStudioDefinition;
using PrincessStudioDefinition.Models.Db;
using Xunit;

// The patches and the record are process-wide: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The host's part for the tests: the game's master data and the plug-in, loaded once a run as the
/// loader does, and one battle a test: an ally and a parts boss with two parts.
/// </summary>
public sealed class Host
{
    [ModuleInitializer]
    internal static void Start()
    {
        var db = MasterDataContext.Instance;
        db.Database.EnsureDeleted();
        db.Database.EnsureCreated();
        db.UnitData.Add(new UnitData { UnitId = 100101, UnitName = "Swordswoman" });
        db.UnitEnemyData.Add(new UnitEnemyData { UnitId = 300100, UnitName = "Wyvern" });
        db.SkillActions.Add(new SkillAction { ActionId = 1001001, ActionType = 1, ActionDetail1 = 1, ActionValue1 = 100, ActionValue2 = 10, ActionValue3 = 1.5, Description = "Slash for" });
        db.SaveChanges();

        new Plugin().Load();
    }

    public const int Seed = 4242;

    public readonly BattleManager Battle = new() { TimeLimit = 90, BattleReady = true };
    public readonly UnitCtrl Ally = new() { UnitId = 100101, UnitInstanceId = 1, ComponentParameter = { Hp = 3000, MaxHp = 3000, Atk = 500, MagicStr = 400, Def = 100, MagicDef = 80, Level = 100 } };
    public readonly UnitCtrl Boss = new() { UnitId = 300100, UnitInstanceId = 3, IsOther = true, IsBoss = true, IsPartsBoss = true, ComponentParameter = { Hp = 50000, MaxHp = 50000, Def = 150, MagicDef = 150 } };
    public readonly UnitActionController AllyActions = new(), BossActions = new();
    public readonly BasePartsData AllyBody, BossBody;
    public readonly PartsData Head, Wing;

    public Host()
    {
        AllyBody = new() { Owner = Ally };
        BossBody = new() { Owner = Boss };
        Head = new() { Owner = Boss, Index = 0, Def = 300, MagicDef = 200, BreakTime = 5, MultiTargetCursor = new() };
        Wing = new() { Owner = Boss, Index = 1, Def = 250, MagicDef = 250, BreakTime = 4 };
        Boss.ComponentMultiPartsBoss.BossPartsListForBattle.AddRange(new[] { Head, Wing });
        Battle.UnitList.Add(Ally);
        Battle.UnitUiCtrl.UnitCtrls.AddRange(new[] { Ally, Boss });

        BattleManager.RandomSeed = Seed;
        Battle.Init();
        new PrincessFormProcessor().Initialize(Ally, AllyActions, Battle, Battle);
        new PrincessFormProcessor().Initialize(Boss, BossActions, Battle, Battle);
    }

    public BattleData Record => BattleDataProcessor.Instance;

    public void Frames(int count)
    {
        for (var i = 0; i < count; i++) Battle.Update();
    }

    /// <summary>What a GC handle of the plug-in's start holds.</summary>
    public static T Held<T>(string key) => (T)GCHandle.FromIntPtr(new IntPtr(long.Parse(Localization.dictionary[key][0]))).Target!;
}
