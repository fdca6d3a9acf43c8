/*
 * Checks what the plug-in writes into Host.Record as a battle runs: log entries with their logical
 * frame, damage with its critical rule and totals, buffs and debuffs with their times, stat
 * changes, defence reports and breaks, skill starts with named actions, cooldowns, and the
 * wave-end summary. Host's ally is unit 100101 and its parts boss is 300100, whose Head and Wing
 * are parts 0 and 1; skill and cooldown records list the boss as 800100. Tests that touch static
 * state, such as the log settings or the auto-UB queues, clear it first or restore it in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elements;
using Elements.Battle;
using Elements.Battle.Core;
using Xunit;
using Il2CppDictionary = Il2CppSystem.Collections.Generic.Dictionary<Elements.BasePartsData, long>;
using RecordKind = PrincessStudioDefinition.Models.Battle.UnitCtrl.BuffParamKind;

public class BattleRecordTests
{
    [Fact]
    public void LogEntry_IsBuiltKeptAndSentWithItsFrame_AndTheCsvIsSent()
    {
        var host = new Host();
        // Wave 1 with offset 2 is expected to give WaveCount 4. Six frames give Frame 6, both in
        // the entry and beside it in the record.
        host.Battle.CurrentWave = 1;
        host.Battle.CurrentWaveOffset = 2;
        host.Frames(6);

        host.Battle.battleLog.AppendBattleLog(eBattleLogType.BUFF_DEBUFF, 1001, 50, 550, 3, 77, 2, 4, host.Ally, host.Boss);

        var (log, frame) = host.Record.Logs.Last();
        Assert.Equal(6, frame);
        Assert.Equal(((int)eBattleLogType.BUFF_DEBUFF, 4, 6, 100101, 101, 300100, 203),
            (log.BattleLogType, log.WaveCount, log.Frame, log.SourceUnitId, log.SourceIsOwnUnit, log.TargetUnitId, log.TargetIsOwnUnit));
        Assert.Equal((1001, 50L, 550L, 3, 77, 2, 4), (log.Type, log.Value1, log.CurrentValue, log.Duration, log.ActionId, log.Value2, log.Value3));
        // The record and the game's own list hold the same object, not a copy.
        Assert.Same(log, host.Battle.battleLog.battleLogList.Last());

        host.Battle.battleLog.AddSendBattleLogCsvPostParam();
        // The CSV equals this one row's ToString, so this entry is the only row sent.
        Assert.Equal(log.ToString(), host.Record.BattleLogCsv);
    }

    [Theory]
    [InlineData(eBattleLogType.BUFF_DEBUFF, false)]
    [InlineData(eBattleLogType.Damage, true)]
    public void LogTypeSwitchedOff_IsRecordedButKeptOnlyForDamage(eBattleLogType type, bool kept)
    {
        var host = new Host();
        // BATTLE_LOG_SETTING is static; finally sets it back to true so later tests log every
        // type.
        BattleLog.BATTLE_LOG_SETTING[type] = false;
        try
        {
            host.Battle.battleLog.AppendBattleLog(type, 0, 1, 1, 0, 0, 1, 1, null, null);
        }
        finally
        {
            BattleLog.BATTLE_LOG_SETTING[type] = true;
        }

        // The record takes the entry whatever the setting, while the game's list keeps a
        // switched-off type only for Damage.
        Assert.Single(host.Record.Logs);
        Assert.Equal(kept ? 1 : 0, host.Battle.battleLog.battleLogList.Count);
    }

    [Theory]
    [InlineData(true, 0, true)]
    [InlineData(false, 0, true)] // a source missing from the unit list counts as slot 5
    [InlineData(true, 1, false)] // a press for another frame stays as it is
    public void AutoUbPress_IsMarkedWhenItsFrameIsNow(bool inUnitList, int frameOffset, bool pressed)
    {
        var host = new Host();
        host.Frames(10);
        // Host.Held reads the plug-in's shared auto-UB state by name: a pressed flag per press, a
        // queue of flag indices per slot, and a (slot, frame) pair per press.
        var flags = Host.Held<List<bool>>("autoub_pressed");
        var queues = Host.Held<Queue<int>[]>("autoub_queues");
        var details = Host.Held<List<Tuple<int, int>>>("autoub_details");
        // The queues may still hold presses from earlier tests, so they are emptied before the
        // single press for frame 10 plus the offset is queued.
        foreach (var queue in queues) queue.Clear();
        var slot = inUnitList ? 0 : 5;
        flags.Add(false);
        details.Add(Tuple.Create(slot, 10 + frameOffset));
        queues[slot].Enqueue(flags.Count - 1);

        host.Battle.battleLog.AppendBattleLog(eBattleLogType.ItemUnitSkill, 0, 0, 0, 0, 0, 1, 1, inUnitList ? host.Ally : host.Boss, null);

        // At frame 10, a press for frame 10 is marked and dequeued; a press for frame 11 stays
        // false and stays queued.
        Assert.Equal(pressed, flags[^1]);
        Assert.Equal(pressed ? 0 : 1, queues[slot].Count);
    }

    [Fact]
    public void Damage_IsRecordedWithAmountAppliedPartIndexAndTotals()
    {
        var host = new Host();
        host.Boss.ComponentAbnormal.AbnormalStates.Add(eAbnormalState.BarrierCritical);
        // Under BarrierCritical with IsLogBarrierCritical set, this 1000-damage hit on the Wing
        // counts as critical.
        host.Boss.ComponentDamageControl.SetDamage(new DamageData { Target = host.Wing, Source = host.Ally, Damage = 1000, CriticalRate = 0.5f, CriticalDamageRate = 1, ActionType = eActionType.Attack, IsLogBarrierCritical = true }, true, 1001001);
        // The boss's 5000 on the ally is recorded as 3000, the HP the ally reports at start.
        host.Ally.ComponentDamageControl.SetDamage(new DamageData { Target = host.AllyBody, Source = host.Boss, Damage = 5000 }, true, 0);
        host.Battle.battleLog.AppendBattleLog(eBattleLogType.Damage, 0, 1, 1, 9, 0, 1, 1, host.Ally, host.Boss);

        // The ally's hit comes first: target 300100, source 100101, action 1001001, with isOther
        // true for the boss side.
        var (unitId, sourceId, damage, actionId, _, isOther, _) = host.Record.Damages[0];
        Assert.Equal((300100, 100101, 1000L, true, 1001001, true), (unitId, sourceId, damage.DealtDamage, damage.IsCritical, actionId, isOther));
        Assert.Equal(3000L, host.Record.Damages[1].Damage.DealtDamage);
        // The part index goes to the next Damage entry only, -1 for a target that is no part.
        Assert.Equal(new[] { 1, -1, 9 }, host.Record.Logs.Where(l => l.Log.BattleLogType == (int)eBattleLogType.Damage).Select(l => l.Log.Duration));
        // Only damage to the other side counts; expected: 1000 / 2 × (1 + 0.5 × (2 − 1)).
        Assert.Equal((1000L, 1000L, 750L), (host.Record.TotalDealtDamage, host.Record.TotalCriticalDamage, host.Record.TotalExpectedDamage));
    }

    /// <summary>
    /// A rate or damage rate of 0 alone gives no critical, and both at 1 give one. BarrierCritical
    /// makes a zero-rate hit critical when IsLogBarrierCritical is set, and BarrierCriticalByAttack
    /// keeps a physical hit at full rates from being critical.
    /// </summary>
    [Theory]
    [InlineData(0f, 1f, null, true, false)]
    [InlineData(1f, 0f, null, true, false)]
    [InlineData(1f, 1f, null, false, true)]
    [InlineData(0f, 1f, eAbnormalState.BarrierCritical, true, true)]
    [InlineData(1f, 1f, eAbnormalState.BarrierCriticalByAttack, false, false)]
    [InlineData(1f, 1f, eAbnormalState.BarrierCriticalByMagic, false, true)] // a physical hit ignores it
    public void Damage_CriticalRule(float rate, float damageRate, eAbnormalState? state, bool logBarrierCritical, bool critical)
    {
        var host = new Host();
        if (state is { } s) host.Boss.ComponentAbnormal.AbnormalStates.Add(s);

        host.Boss.ComponentDamageControl.SetDamage(new DamageData { Target = host.Head, Source = host.Ally, Damage = 100, CriticalRate = rate, CriticalDamageRate = damageRate, ActionType = eActionType.Attack, DamageType = DamageData.eDamageType.Physics, IsLogBarrierCritical = logBarrierCritical }, true, 0);

        Assert.Equal(critical, host.Record.Damages.Single().Damage.IsCritical);
        // Recording takes the game's own roll and draws nothing more from the battle's sequence.
        var sequence = new Random(Host.Seed);
        // Seeded like the battle, one value is skipped and the next must match. So exactly one
        // draw was taken before this call, and recording took none.
        sequence.NextDouble();
        Assert.Equal((float)sequence.NextDouble(), BattleManager.Random(0f, 1f));
    }

    [Fact]
    public void Buff_IsRecordedWithItsTimePerPartAndAsAbnormalStateChange()
    {
        var host = new Host();
        host.Frames(3);
        // The Head, part 0, gets −40 DEF with a time of 12 from the ally at frame 3.
        var value = new Il2CppDictionary { [host.Head] = -40 };

        host.Boss.ComponentAbnormal.SetBuffParam(BuffParamKind.DEF, value, 12f, host.Ally, false);

        // BuffTimes is keyed by the value dictionary's hash code plus the source unit's hash code.
        Assert.Equal(12f, host.Record.BuffTimes[value.GetHashCode() + host.Ally.GetHashCode()]);
        var buff = host.Record.Buffs.Single();
        Assert.Equal((300100, 100101, 0, true, -40L, RecordKind.DEF, 3), (buff.UnitId, buff.SourceId, buff.PartIndex, buff.Enable, buff.Value, buff.Kind, buff.LogicalFrame));
        var change = host.Record.AbnormalStateChanges.Single();
        // The same buff is also recorded as an abnormal state change at render frame 3, with the
        // target on the other side and the source not.
        Assert.Equal((300100, true, -40L, (int)BuffParamKind.DEF, 3, true, false),
            (change.UnitId, change.Change.Enable, change.Change.MainValue, change.Change.BuffParamKind, change.RenderFrame, change.IsOther, change.SourceIsOther));
    }

    [Theory]
    [InlineData(100f, false, true, false)]
    [InlineData(50f, false, false, true)]
    [InlineData(100f, true, false, false)] // under CantMagic a debuff records nothing
    public void Debuff_FullyResistedIsAResistMiss(float resistPercent, bool cantMagic, bool resistMiss, bool timed)
    {
        var host = new Host();
        // The Head resists DEF debuffs by the given percent. At 100 the debuff is logged as a
        // RESIST miss with no timed buff; at 50 it goes through and is timed.
        host.Head.DebuffResistPercent[BuffParamKind.DEF] = resistPercent;
        if (cantMagic) host.Boss.ComponentAbnormal.AbnormalStates.Add(eAbnormalState.CantMagic);

        host.Boss.ComponentAbnormal.SetBuffParam(BuffParamKind.DEF, new Il2CppDictionary { [host.Head] = -40 }, 12f, host.Ally, false);

        Assert.Equal(resistMiss, host.Record.Logs.Any(l => l.Log.BattleLogType == (int)eBattleLogType.MISS && l.Log.Type == (int)eMissLogType.RESIST));
        Assert.Equal(timed, host.Record.BuffTimes.Count == 1);
    }

    [Theory]
    [InlineData(BuffParamKind.ATK, true, 100, 600, 1001)]
    [InlineData(BuffParamKind.ATK, false, 100, 400, 2001)] // a removal applies the negated value
    [InlineData(BuffParamKind.RECEIVE_CRITICAL_DMG_RATE, true, 10, -10, 1014)] // receive-damage kinds subtract
    public void UnitBuff_ChangesTheStatAndIsLogged(BuffParamKind kind, bool enable, int value, long stat, int code)
    {
        var host = new Host();

        // The ally starts with Atk 500, so +100 gives 600 and a removal of 100 gives 400. The log
        // Type is 1000 plus the kind for an enable and 2000 plus the kind for a removal: ATK 1
        // gives 1001 and 2001, RECEIVE_CRITICAL_DMG_RATE 14 gives 1014.
        host.AllyBody.SetBuffDebuff(enable, value, kind, host.Boss, host.Battle.battleLog, false);

        var log = host.Record.Logs.Single().Log;
        // Value3 -1 stands for a unit rather than a part. The source here is the boss, 300100.
        Assert.Equal((code, stat, -1, 300100, 100101), (log.Type, log.CurrentValue, log.Value3, log.SourceUnitId, log.TargetUnitId));
    }

    [Fact]
    public void UnitBuff_OfABoss_ReportsItsDefences()
    {
        var host = new Host();
        // Reports made at unit start are counted first, so only the reports this test causes are
        // compared.
        var reports = host.Record.BossDefChanges.Count;

        host.BossBody.SetBuffDebuff(true, -30, BuffParamKind.DEF, host.Ally, host.Battle.battleLog, false);
        host.AllyBody.SetBuffDebuff(true, -30, BuffParamKind.DEF, host.Boss, host.Battle.battleLog, false);

        // Only the boss's buff adds a report; the ally's equal debuff adds none.
        Assert.Equal(new (long, long, int, bool?, int)[] { (120, 150, 0, false, -1) }, host.Record.BossDefChanges.Skip(reports));
        Assert.Equal((120, -30), (host.Boss.ComponentParameter.Def, host.Boss.ComponentParameter.DefForDamagedEnergy));
    }

    [Fact]
    public void AdditionalUnitBuff_OnlyAddsUpInTheDictionary()
    {
        var host = new Host();

        host.AllyBody.SetBuffDebuff(true, 30, BuffParamKind.ATK, host.Boss, host.Battle.battleLog, true);
        host.AllyBody.SetBuffDebuff(true, 20, BuffParamKind.ATK, host.Boss, host.Battle.battleLog, true);

        // The two additional buffs add up to 50 in AdditionalBuffDictionary, while Atk stays 500
        // and nothing is logged.
        Assert.Equal(50, host.Ally.ComponentAbnormal.AdditionalBuffDictionary[BuffParamKind.ATK]);
        Assert.Equal(500, host.Ally.ComponentParameter.Atk);
        Assert.Empty(host.Record.Logs);
    }

    [Fact]
    public void MaxHpCutToZero_KillsTheUnitAndKeepsMaxHp()
    {
        var host = new Host();

        // Cutting the full 3000 max HP sets Hp to 0 and the unit to DEAD, while MaxHp keeps 3000.
        host.AllyBody.SetBuffDebuff(true, -3000, BuffParamKind.HP, host.Boss, host.Battle.battleLog, false);

        Assert.Equal((0L, 3000L, ActionState.DEAD), (host.Ally.ComponentParameter.Hp, host.Ally.ComponentParameter.MaxHp, host.Ally.ComponentState.CurrentState));
    }

    [Fact]
    public void PartBuffAndBreak_AreRecordedPerPart()
    {
        var host = new Host();
        var reports = host.Record.BossDefChanges.Count;

        // The Wing's Def goes from the 250 reported at start to 200 and its DefForDamagedEnergy to
        // -50. The report and the log carry part index 1, and log Type 1002 is 1000 plus DEF 2.
        host.Wing.SetBuffDebuff(true, -50, BuffParamKind.DEF, host.Ally, host.Battle.battleLog, false);
        host.Head.SetBreak(true, null, true);
        host.Wing.SetBreak(true, null, true); // no cursor: not reported

        Assert.Equal((200, -50), (host.Wing.Def, host.Wing.DefForDamagedEnergy));
        Assert.Equal(new (long, long, int, bool?, int)[] { (200, 250, 0, false, 1) }, host.Record.BossDefChanges.Skip(reports));
        var log = host.Record.Logs.Single().Log;
        Assert.Equal((1002, -50L, 200L, 1), (log.Type, log.Value1, log.CurrentValue, log.Value3));
        Assert.Equal(new[] { (300100, 300, true, 0, 0) }, host.Record.Breaks);
    }

    [Fact]
    public void UnitStart_ReportsHpAndDefences_PerPartForAPartsBoss()
    {
        var host = new Host();

        // The ally reports 3000 HP and the boss 50000. The defence reports hold one entry with
        // part index -1, then one per part: Head 0, then Wing 1.
        Assert.Equal(new[] { (100101, false, 3000, 0), (300100, true, 50000, 0) }, host.Record.HpChanges);
        Assert.Equal(new (long, long, int, bool?, int)[] { (100, 80, 0, false, -1), (300, 200, 0, true, 0), (250, 250, 0, true, 1) }, host.Record.BossDefChanges);
    }

    [Fact]
    public void SkillStartAndActions_AreRecordedWithMasterDataNamesAndDescriptions()
    {
        var host = new Host();
        var slash = new Skill { SkillId = 1001, SkillName = "Twin Slash" };
        host.AllyActions.skillDictionary[1001] = slash;
        host.BossActions.skillDictionary[2001] = new Skill { SkillId = 2001, SkillName = "Roar" };

        // A skill start is recorded under the acting unit's name; the boss's shows as 800100 with
        // the enemy suffix.
        host.AllyActions.StartAction(1001);
        // Action 1001001 is a physical damage action aimed at the Head.
        host.AllyActions.ExecAction(new ActionParameter { ActionId = 1001001, ActionType = eActionType.Attack }, slash, host.Head);
        host.AllyActions.ExecAction(new ActionParameter { ActionId = 1009999 }, slash, host.Head);
        host.BossActions.StartAction(2001);

        var (ally, boss) = (host.Record.Skills[0], host.Record.Skills[1]);
        Assert.Equal((100101, "Swordswoman", "Twin Slash", PrincessStudioDefinition.Models.Battle.UnitSkillExecData.SkillState.Success), (ally.Unitid, ally.UnitName, ally.SkillName, ally.CurrentSkillState));
        Assert.Equal((800100, "Wyvern (enemy)"), (boss.Unitid, boss.UnitName));
        // 100 + 10 × level 100 + 1.5 × atk 500, for a physical damage action; a missing row gives the placeholder.
        Assert.Equal(new[] { "Slash for 1850", "咕咕咕" }, ally.Actions.Select(a => a.Describe));
        // The target's own side gives the suffix, not the acting unit's.
        Assert.Equal(new[] { "Wyvern (enemy)" }, ally.Actions[0].TargetNames);
    }

    [Fact]
    public void Cooldown_IsRecordedUnderTheEnemyOffset_AndSkillZeroIsNot()
    {
        var host = new Host();
        host.Boss.CastTimer = 3.5f;

        // The test sets CastTimer because this SetRecastTime leaves it as it is, and the recorded
        // 3.5 is read from it. Skill 0 adds no record.
        host.Boss.SetRecastTime(2001);
        host.Boss.SetRecastTime(0);

        Assert.Equal(new[] { (800100, 2001, 3.5f) }, host.Record.RecastTimes);
    }

    [Fact]
    public void WaveEnd_SendsTotalsAndSeed_AndFinishesTheBattle()
    {
        var host = new Host();
        host.Frames(4);
        // A 1000-damage, non-critical hit on the Head at frame 4. The four wave-end notifications
        // then carry 1000, 0, 1000 and the seed, and the boss finishes at 49000 of its 50000 HP.
        host.Boss.ComponentDamageControl.SetDamage(new DamageData { Target = host.Head, Source = host.Ally, Damage = 1000 }, true, 0);

        host.Battle.appendWaveEndLog();

        Assert.Equal(new[] { (1, 1000L), (2, 0L), (3, 1000L), (4, (long)Host.Seed) },
            host.Record.Logs.Where(l => l.Log.BattleLogType == (int)eBattleLogType.SystemNotification).Select(l => (l.Log.Type, l.Log.Value1)));
        Assert.Equal(new[] { (100101, 3000, false), (300100, 49000, true) }, host.Record.FinishUnits.Select(u => (u.UnitId, u.Hp, u.IsOther)));
        Assert.Equal((4, 4, false), (host.Record.FinishLogicalFrame, host.Record.FinishRenderFrame, host.Record.InBattle));
    }
}
