// The host's part: loads the plug-in as the loader does, then plays one short battle on the
// stand-in game and prints what the battle record holds.
using System;
using System.Linq;
using Elements;
using Elements.Battle;
using Elements.Battle.Core;
using PrincessStudioDefinition;
using PrincessStudioDefinition.Models.Db;

// The game's master data: two allies, an enemy boss and two skill actions.
var db = MasterDataContext.Instance;
// Deleting and recreating the database on each run builds the schema from the entity classes and
// keeps the keyed rows below from clashing with an earlier run's rows.
db.Database.EnsureDeleted();
db.Database.EnsureCreated();
db.UnitData.AddRange(new UnitData { UnitId = 100101, UnitName = "Swordswoman" }, new UnitData { UnitId = 100201, UnitName = "Mage" });
db.UnitEnemyData.Add(new UnitEnemyData { UnitId = 300100, UnitName = "Wyvern" });
// Action 1001003 gets no row here, and the second ExecAction below uses that id.
db.SkillActions.AddRange(
    new SkillAction { ActionId = 1001001, ActionType = 1, ActionDetail1 = 1, ActionValue1 = 100, ActionValue2 = 10, ActionValue3 = 1.5, Description = "Slash the enemy for" },
    new SkillAction { ActionId = 1001002, ActionType = 10, Description = "Raise own ATK" });
db.SaveChanges();

// The battle: a 90 second limit, two allies and a boss with two parts.
BattleManager.RandomSeed = 20261213;
var battle = new BattleManager { TimeLimit = 90, BattleReady = true };
// Allies start at 3000 HP and the boss at 50000, and all units share the other stats.
UnitCtrl Unit(int id, int instance, bool other) => new()
{
    UnitId = id, UnitInstanceId = instance, IsOther = other,
    ComponentParameter = { Hp = other ? 50000 : 3000, MaxHp = other ? 50000 : 3000, Atk = 800, MagicStr = 600, Def = 120, MagicDef = 90, Level = 120 },
};
var swordswoman = Unit(100101, 0, false);
var mage = Unit(100201, 1, false);
var wyvern = Unit(300100, 0, true);
wyvern.IsBoss = wyvern.IsPartsBoss = true;
var head = new PartsData { Owner = wyvern, Index = 0, Def = 300, MagicDef = 200, BreakTime = 5, MultiTargetCursor = new() };
var wing = new PartsData { Owner = wyvern, Index = 1, Def = 250, MagicDef = 250, BreakTime = 5, MultiTargetCursor = new() };
wyvern.ComponentMultiPartsBoss.BossPartsListForBattle.AddRange(new[] { head, wing });
battle.UnitList.AddRange(new[] { swordswoman, mage });
battle.UnitUiCtrl.UnitCtrls.AddRange(new[] { swordswoman, mage, wyvern });

// Load applies the Harmony patches and fills the entries they read, so it has to come before the
// battle is set up and run. Calls made earlier go unpatched.
new Plugin().Load();

battle.Init();
var controller = new UnitActionController();
// Only the swordswoman's controller is kept, for the skill calls below, and the other units get
// their own.
foreach (var unit in new[] { swordswoman, mage, wyvern })
    new PrincessFormProcessor().Initialize(unit, unit == swordswoman ? controller : new UnitActionController(), battle, battle);
// Each unpaused update adds a frame and takes 1/60 s off TimeLimit. After these 30, FrameCount is
// 30 and TimeLimit is 89.5.
for (var i = 0; i < 30; i++) battle.Update();

// A skill start and its actions, then its hits on the boss's parts.
var slash = new Skill { SkillId = 1001, SkillName = "Twin Slash" };
controller.skillDictionary[slash.SkillId] = slash;
controller.StartAction(slash.SkillId);
controller.ExecAction(new ActionParameter { ActionId = 1001001, ActionType = eActionType.Attack }, slash, head);
controller.ExecAction(new ActionParameter { ActionId = 1001003, ActionType = eActionType.Attack }, slash, wing);
// SetDamage rolls a number from 0 to 1 from the seeded generator, and a roll at or under 0.5 makes
// the hit critical because both rates are nonzero. Each hit takes min(1500, current HP) off the
// damaged unit.
foreach (var part in new[] { head, wing })
    wyvern.ComponentDamageControl.SetDamage(new DamageData { Target = part, Source = swordswoman, Damage = 1500, CriticalRate = 0.5f, CriticalDamageRate = 1 }, true, 1001001, _skill: slash);
swordswoman.CastTimer = 4.5f;
swordswoman.SetRecastTime(slash.SkillId);

// A buff and its removal, a debuff on the boss's head, and a part break.
var self = new BasePartsData { Owner = swordswoman };
// SetBuffParam ignores the 10 s time and turns the buff on through EnableBuffParam, which passes
// 200 to the part's SetBuffDebuff.
swordswoman.ComponentAbnormal.SetBuffParam(BuffParamKind.ATK, new() { [self] = 200 }, 10, swordswoman, true);
// The 30 frames between setting the buff and removing it give the two buff entries different
// frames.
for (var i = 0; i < 30; i++) battle.Update();
swordswoman.ComponentAbnormal.EnableBuffParam(BuffParamKind.ATK, new() { [self] = 200 }, false, swordswoman, true, false);
// This adds a debuff of -50 on the head part, with the mage as its source.
wyvern.ComponentAbnormal.SetBuffParam(BuffParamKind.DEF, new() { [head] = -50 }, 8, mage, false);
head.SetBreak(true, null, true);
// CriticalRate stays 0, so this hit is never critical and applies min(700, current HP).
mage.ComponentDamageControl.SetDamage(new DamageData { Target = new BasePartsData { Owner = mage }, Source = wyvern, Damage = 700 }, true, 0);

battle.appendWaveEndLog();
// The CSV is battleLogList joined with line breaks, one row per kept log entry.
battle.battleLog.AddSendBattleLogCsvPostParam();

// Instance is the last entry of Instances, and the index throws if no record was added.
var record = BattleDataProcessor.Instance;
Console.WriteLine($"Battle record (seed {record.RandomSeed}, in battle: {record.InBattle})");
foreach (var skill in record.Skills)
{
    Console.WriteLine($"  skill {skill.SkillName} by {skill.UnitName} ({skill.Unitid}) at frame {skill.StartLogicalFrameCount}: {skill.CurrentSkillState}");
    foreach (var action in skill.Actions)
        Console.WriteLine($"    action {action.ActionID} on {string.Join(", ", action.TargetNames)}: {action.Describe}");
}
// Every hit is listed, including the one on the mage, while the totals count only hits whose
// isOther is true.
foreach (var hit in record.Damages)
    Console.WriteLine($"  damage to {hit.UnitId} from {hit.SourceId}: {hit.Damage.DealtDamage}{(hit.Damage.IsCritical ? " (critical)" : "")} at frame {hit.LogicalFrame}");
Console.WriteLine($"  totals: dealt {record.TotalDealtDamage}, critical {record.TotalCriticalDamage}, expected {record.TotalExpectedDamage}");
foreach (var buff in record.Buffs)
    Console.WriteLine($"  buff {buff.Kind} {(buff.Enable ? "on" : "off")} unit {buff.UnitId} part {buff.PartIndex}: {buff.Value} at frame {buff.LogicalFrame}");
Console.WriteLine($"  buff times: {string.Join(", ", record.BuffTimes.Values)}");
Console.WriteLine($"  abnormal-state changes: {record.AbnormalStateChanges.Count}");
foreach (var def in record.BossDefChanges)
    Console.WriteLine($"  DEF report part {def.PartIndex}: DEF {def.Def}, MDEF {def.MagicDef} at frame {def.LogicalFrame}");
foreach (var hp in record.HpChanges)
    Console.WriteLine($"  start HP of {hp.UnitId}: {hp.Hp}");
foreach (var brk in record.Breaks)
    Console.WriteLine($"  break of {brk.UnitId} part {brk.PartIndex}: {brk.BreakFrames} frames");
foreach (var recast in record.RecastTimes)
    Console.WriteLine($"  cooldown of {recast.UnitId} skill {recast.SkillId}: {recast.Time} s");
Console.WriteLine($"  log entries: {record.Logs.Count}, kept by the game: {battle.battleLog.battleLogList.Count}");
foreach (var (log, frame) in record.Logs)
    Console.WriteLine($"    frame {frame}: {log}");
// Split on an empty CSV still gives one row.
Console.WriteLine($"  CSV sent: {record.BattleLogCsv.Split('\n').Length} rows");
// Only OnBattleFinish sets FinishUnits and FinishLogicalFrame.
Console.WriteLine($"  finish at frame {record.FinishLogicalFrame}: {string.Join(", ", record.FinishUnits.Select(u => $"{u.UnitId} HP {u.Hp}"))}");
