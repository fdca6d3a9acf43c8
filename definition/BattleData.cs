namespace PrincessStudioDefinition;

using System;
using System.Collections.Generic;
using System.Linq;

using Elements;

using PrincessStudioDefinition.Models.Battle;
using PrincessStudioDefinition.Models.Db;

using UnitCtrl = PrincessStudioDefinition.Models.Battle.UnitCtrl;

/// <summary>
/// The battle records: one BattleData per battle, the current one last.
/// </summary>
public static class BattleDataProcessor
{
    public static List<BattleData> Instances { get; } = new();

    public static BattleData Instance => Instances[^1];

    /// <summary>Background mode and the instance count it was set for.</summary>
    public static (bool, int) BackgroundMode { get; set; }
}

/// <summary>
/// One battle's record: each call keeps what it is sent, a list or map per kind.
/// </summary>
public class BattleData
{
    private double totalExpectedDamage;

    public bool InBattle { get; set; }
    public int RandomSeed { get; set; }
    public long TotalDealtDamage { get; private set; }
    public long TotalCriticalDamage { get; private set; }
    public long TotalExpectedDamage => (long)Math.Round(totalExpectedDamage);

    /// <summary>Caches: unit id to name, and action id to master row (null when there is none).</summary>
    public Dictionary<int, string> SourceOwnerUnitIds { get; } = new();
    public Dictionary<int, string> TargetOwnerUnitIds { get; } = new();
    public Dictionary<int, SkillAction> ActionIds { get; } = new();

    public List<(BattleLogData Log, int LogicalFrame)> Logs { get; } = new();
    public string BattleLogCsv { get; private set; }
    public List<(int UnitId, int SourceId, PlayerDamageData Damage, int ActionId, int LogicalFrame, bool? IsOther, bool? SourceIsOther)> Damages { get; } = new();
    public Dictionary<int, float> BuffTimes { get; } = new();
    public List<(int UnitId, int SourceId, int PartIndex, bool Enable, long Value, UnitCtrl.BuffParamKind Kind, int Key, int LogicalFrame)> Buffs { get; } = new();
    public List<(int UnitId, AbnormalStateChangeData Change, int LogicalFrame, int RenderFrame, bool SourceIsOther, bool IsOther)> AbnormalStateChanges { get; } = new();
    public List<(long Def, long MagicDef, int LogicalFrame, bool? IsOther, int PartIndex)> BossDefChanges { get; } = new();
    public List<(int UnitId, int BreakFrames, bool Enable, int LogicalFrame, int PartIndex)> Breaks { get; } = new();
    public List<(int UnitId, bool IsOther, int Hp, int LogicalFrame)> HpChanges { get; } = new();
    public List<UnitSkillExecData> Skills { get; } = new();

    /// <summary>Actions with no skill start of their unit and skill id to file under.</summary>
    public List<UnitActionExecData> UnmatchedActions { get; } = new();

    public List<(int UnitId, int SkillId, float Time)> RecastTimes { get; } = new();
    public List<UnitCtrl> FinishUnits { get; private set; }
    public int FinishLogicalFrame { get; private set; }
    public int FinishRenderFrame { get; private set; }

    public void OnReceiveLog(BattleLogData log, int logicalFrame) => Logs.Add((log, logicalFrame));

    public void OnBattleLog(string csv) => BattleLogCsv = csv;

    /// <summary>
    /// Keeps the hit; damage that an other-side unit receives adds to the totals, the expected
    /// damage being the hit's mean over the critical roll.
    /// </summary>
    public void OnReceiveDamage(int unitId, int sourceId, PlayerDamageData damage, int actionId, int logicalFrame, bool? isOther, bool? sourceIsOther)
    {
        Damages.Add((unitId, sourceId, damage, actionId, logicalFrame, isOther, sourceIsOther));
        if (isOther != true) return;

        TotalDealtDamage += damage.DealtDamage;
        if (damage.IsCritical) TotalCriticalDamage += damage.DealtDamage;
        var nonCritical = damage.IsCritical ? damage.DealtDamage / (double)damage.CriticalDamageRateDoubled : damage.DealtDamage;
        totalExpectedDamage += nonCritical * (1 + damage.CriticalRate * (damage.CriticalDamageRateDoubled - 1));
    }

    public void SetBuffTime(int key, float time) => BuffTimes[key] = time;

    public void OnBuff(int unitId, int sourceId, int partIndex, bool enable, long value, UnitCtrl.BuffParamKind kind, int key, int logicalFrame) =>
        Buffs.Add((unitId, sourceId, partIndex, enable, value, kind, key, logicalFrame));

    public void OnAbnormalStateChange(int unitId, AbnormalStateChangeData change, int logicalFrame, int renderFrame, bool sourceIsOther, bool isOther) =>
        AbnormalStateChanges.Add((unitId, change, logicalFrame, renderFrame, sourceIsOther, isOther));

    /// <summary>A part index of -1 marks the whole unit.</summary>
    public void OnBossDEFChange(long def, long magicDef, int logicalFrame, bool? isOther, int partIndex = -1) =>
        BossDefChanges.Add((def, magicDef, logicalFrame, isOther, partIndex));

    public void OnBreak(int unitId, int breakFrames, bool enable, int logicalFrame, int partIndex) =>
        Breaks.Add((unitId, breakFrames, enable, logicalFrame, partIndex));

    public void OnUnitHPChange(int unitId, bool isOther, int hp, int logicalFrame) => HpChanges.Add((unitId, isOther, hp, logicalFrame));

    public void AppendStartSkill(UnitSkillExecData skill) => Skills.Add(skill);

    /// <summary>Files the action under that unit's latest skill start with that skill id.</summary>
    public void AppendExecAction(int unitId, int skillId, UnitActionExecData action) =>
        (Skills.LastOrDefault(s => s.Unitid == unitId && s.SkillID == skillId)?.Actions ?? UnmatchedActions).Add(action);

    public void SetRecastTime(int unitId, int skillId, float time) => RecastTimes.Add((unitId, skillId, time));

    /// <summary>Keeps the unit snapshot and both frames, and ends the battle.</summary>
    public void OnBattleFinish(List<UnitCtrl> units, int logicalFrame, int renderFrame)
    {
        FinishUnits = units;
        FinishLogicalFrame = logicalFrame;
        FinishRenderFrame = renderFrame;
        InBattle = false;
    }
}
