/*
 * Plain data carriers for the battle record. A skill start holds the actions filed under it, and
 * the damage, abnormal-state and unit-snapshot classes are what BattleData's lists keep per event.
 * No field carries a check, and the string and list fields start non-null.
 */
namespace PrincessStudioDefinition.Models.Battle;

using System.Collections.Generic;

public class UnitSkillExecData
{
    public enum SkillState { Success, Failed }

    /// <summary>
    /// BattleData.AppendExecAction matches an action to a skill start by Unitid and SkillID, taking
    /// the latest match.
    /// </summary>
    public int SkillID, StartLogicalFrameCount, StartRenderFrameCount, Unitid;
    public string SkillName = "", UnitName = "";
    public SkillState CurrentSkillState;

    /// <summary>The actions executed under this skill start.</summary>
    public List<UnitActionExecData> Actions = new();
}

public class UnitActionExecData
{
    public enum ActionState { Success }

    public int ExecLogicalFrame, ExecRenderFrameCount, ActionID, Unitid;
    public string Describe = "", ActionType = "";
    public List<string> TargetNames = new();
    public ActionState Result;
}

public class PlayerDamageData
{
    public int LogicalFrameCount, SkillId, RenderFrameCount;
    public long DealtDamage;
    public bool IsCritical;
    /// <summary>
    /// OnReceiveDamage divides a critical hit by CriticalDamageRateDoubled to get its plain amount.
    /// For example, a 3000 critical at rate 2 with CriticalRate 0.5 counts as 1500 × (1 + 0.5 × 1)
    /// = 2250 expected.
    /// </summary>
    public float CriticalRate, CriticalDamageRateDoubled;
}

public class AbnormalStateChangeData
{
    public int CurrentAbnormalState, BuffParamKind;
    public bool Enable, IsBuff;
    public long MainValue;
}

/// <summary>A unit's snapshot.</summary>
public class UnitCtrl
{
    /// <summary>The game's kinds, by the same names.</summary>
    public enum BuffParamKind
    {
        /// <summary>
        /// Values count up from 1, so HP is 20.
        /// </summary>
        ATK = 1, DEF, MATK, MDEF, DODGE, PHYSICAL_CRI, MAGIC_CRI, ENERGY_RECOVER, LIFE_STEAL, SPEED,
        PHYSICAL_CRI_DAMAGE_RATE, MAGIC_CRI_DAMAGE_RATE, ACCURACY, RECEIVE_CRITICAL_DMG_RATE,
        ADD_RECEIVE_DMG_PER_MAGIC_AND_PHYSICAL, ADD_RECEIVE_DMG_PER_PHYSICAL, ADD_RECEIVE_DMG_PER_MAGIC,
        ADD_PHYSICAL_DAMAGE_UP_PERCENT, ADD_MAGIC_DAMAGE_UP_PERCENT, HP,
    }

    public int UnitId, Hp;
    public float Energy;
    public bool IsOther;
}
