// Stand-in for the game's own types in namespace Elements (and the global SingletonMonoBehaviour):
// units, their parts and parameters, skills, the battle log entry and the game's singletons.
// Only what the patches name, with the parameter names their patch methods bind to.
using System.Collections.Generic;
using Elements.Battle;
using Elements.Battle.Core;
using UnityEngine;

public class SingletonMonoBehaviour<T> where T : new()
{
    public static T Instance = new();
}

namespace Elements
{
    public class Singleton<T> where T : new()
    {
        public static T Instance = new();
    }

    public class ManagerSingleton<T> where T : new()
    {
        public static T Instance = new();
    }

    public enum eBattleLogType { Damage = 1, MISS, BUFF_DEBUFF, ItemUnitSkill, SystemNotification }

    public enum BuffParamKind
    {
        ATK = 1, DEF, MATK, MDEF, DODGE, PHYSICAL_CRI, MAGIC_CRI, ENERGY_RECOVER, LIFE_STEAL, SPEED,
        PHYSICAL_CRI_DAMAGE_RATE, MAGIC_CRI_DAMAGE_RATE, ACCURACY, RECEIVE_CRITICAL_DMG_RATE,
        ADD_RECEIVE_DMG_PER_MAGIC_AND_PHYSICAL, ADD_RECEIVE_DMG_PER_PHYSICAL, ADD_RECEIVE_DMG_PER_MAGIC,
        ADD_PHYSICAL_DAMAGE_UP_PERCENT, ADD_MAGIC_DAMAGE_UP_PERCENT, HP,
    }

    public enum eAbnormalState { CantMagic = 1, BarrierCritical, BarrierCriticalByAttack, BarrierCriticalByMagic }

    public enum eMissLogType { RESIST = 1 }

    public enum eDamageEffectType { CMD_MISS = 1 }

    public enum eActionType { Attack = 1 }

    public enum eStateIconType { }

    public enum ActionState { IDLE, DEAD }

    public enum eBattleSkipState { NoSkip, SkipForRevival }

    public delegate void OnDamageHitDelegate();

    public static class ExtensionMethods
    {
        public static void SetActive(GameObject _gameObject, bool _active) => _gameObject.activeSelf = _active;

        public static void Call(this System.Action<float> _action, float _value) => _action(_value);
    }

    public class BattleHeaderController
    {
        public bool IsPaused;
    }

    public class ViewManager
    {
        public PartsBattleSkipAnime PartsBattleSkipAnime = new();
    }

    public class PartsBattleSkipAnime
    {
        public bool IsLoaded = true;

        public void Unload() => IsLoaded = false;
    }

    public class UnitParameter
    {
        public long Hp, MaxHp;
        public float Energy, MoveSpeed;
        public int Level, Atk, Def, DefForDamagedEnergy, MagicStr, MagicDef, MagicDefForDamagedEnergy, Dodge,
            PhysicalCritical, MagicCritical, EnergyRecoveryRate, LifeSteal, PhysicalCriticalDamageRate,
            MagicCriticalDamageRate, Accuracy, ReceiveCriticalDamageRate,
            AdditionalPhysicalAndMagicReceiveDamagePercent, AdditionalPhysicalReceiveDamagePercent,
            AdditionalMagicReceiveDamagePercent, AdditionalPhysicalDamageUpPercent, AdditionalMagicDamageUpPercent;

        public void SetCurrentHp(long _hp) => Hp = _hp;
    }

    public class UnitComponentState
    {
        public ActionState CurrentState;

        public bool IsDead => CurrentState == ActionState.DEAD;

        public void SetState(ActionState _state) => CurrentState = _state;
    }

    public class UnitComponentMultiPartsBoss
    {
        public List<PartsData> BossPartsListForBattle = new();
    }

    public class UnitCtrl
    {
        public int UnitId, UnitInstanceId, CurrentSkillId;
        public bool IsOther, IsBoss, IsPartsBoss;
        public float CastTimer;
        public BattleManager battleManager;
        public UnitParameter ComponentParameter = new();
        public UnitComponentState ComponentState = new();
        public UnitComponentMultiPartsBoss ComponentMultiPartsBoss = new();
        public Dictionary<int, int> SkillLevels = new();
        public UnitComponentAbnormal ComponentAbnormal;
        public UnitComponentDamageControl ComponentDamageControl;

        public UnitCtrl()
        {
            ComponentAbnormal = new() { unitController = this };
            ComponentDamageControl = new() { unitController = this, componentAbnormal = ComponentAbnormal };
            ComponentAbnormal.componentDamageControl = ComponentDamageControl;
        }

        public void _Update() { }

        /// <summary>The host sets CastTimer; this stand-in keeps it.</summary>
        public void SetRecastTime(int _skillId) { }
    }

    public class BasePartsData
    {
        public UnitCtrl Owner;
        public int Index;
        public Dictionary<BuffParamKind, float> DebuffResistPercent = new();

        public BattleManager battleManager => Owner.battleManager;

        public float GetDebuffResistPercent(BuffParamKind _kind) => DebuffResistPercent.TryGetValue(_kind, out var percent) ? percent : 0f;

        /// <summary>Replaced by the plug-in on every path.</summary>
        public virtual void SetBuffDebuff(bool _enable, int _value, BuffParamKind _kind, UnitCtrl _source, IBattleLog _battleLog, bool _additional) { }
    }

    public class PartsData : BasePartsData
    {
        public int Atk, MagicStr, Def, MagicDef, DefForDamagedEnergy, MagicDefForDamagedEnergy, Dodge, PhysicalCritical,
            MagicCritical, LifeSteal, Accuracy;
        public float BreakTime;
        public bool IsBreak;
        public GameObject MultiTargetCursor;
        public Dictionary<BuffParamKind, int> additionalBuffDictionary = new();

        /// <summary>Replaced by the plug-in on every path.</summary>
        public override void SetBuffDebuff(bool _enable, int _value, BuffParamKind _kind, UnitCtrl _source, IBattleLog _battleLog, bool _additional) { }

        public void SetBreak(bool _enable, Transform _unitUiCtrl, bool _displayEffect) => IsBreak = _enable;
    }

    public class Skill
    {
        public int SkillId;
        public string SkillName;
    }

    public class UnitActionController
    {
        public UnitCtrl Owner;
        public Dictionary<int, Skill> skillDictionary = new();

        public BattleManager battleManager => Owner.battleManager;

        public bool StartAction(int skillId)
        {
            Owner.CurrentSkillId = skillId;
            return skillDictionary.ContainsKey(skillId);
        }

        public void ExecAction(ActionParameter _action, Skill _skill, BasePartsData _target) { }
    }

    public class PrincessFormProcessor
    {
        /// <summary>Puts the unit and its action controller into the battle.</summary>
        public void Initialize(UnitCtrl _unitCtrl, UnitActionController _unitActionController, BattleManager _battleManager, IBattleTimeScaleForUnitCtrl _battleTimeScale)
        {
            _unitCtrl.battleManager = _battleManager;
            _unitActionController.Owner = _unitCtrl;
        }
    }

    public class BattleLogData
    {
        public int BattleLogType, SourceUnitId, TargetUnitId, TargetIsOwnUnit, Type, Duration, Frame, SourceIsOwnUnit,
            ActionId, WaveCount, Value2, Value3;
        public long CurrentValue, Value1;

        public void SetBattleLogType(int _value) => BattleLogType = _value;
        public void SetSourceUnitId(int _value) => SourceUnitId = _value;
        public void SetTargetUnitId(int _value) => TargetUnitId = _value;
        public void SetTargetIsOwnUnit(int _value) => TargetIsOwnUnit = _value;
        public void SetType(int _value) => Type = _value;
        public void SetCurrentValue(long _value) => CurrentValue = _value;
        public void SetValue1(long _value) => Value1 = _value;
        public void SetDuration(int _value) => Duration = _value;
        public void SetFrame(int _value) => Frame = _value;
        public void SetSourceIsOwnUnit(int _value) => SourceIsOwnUnit = _value;
        public void SetActionId(int _value) => ActionId = _value;
        public void SetWaveCount(int _value) => WaveCount = _value;
        public void SetValue2(int _value) => Value2 = _value;
        public void SetValue3(int _value) => Value3 = _value;

        /// <summary>One CSV row.</summary>
        public override string ToString() => string.Join(",", BattleLogType, WaveCount, Frame, SourceUnitId, SourceIsOwnUnit,
            TargetUnitId, TargetIsOwnUnit, Type, Value1, CurrentValue, Duration, ActionId, Value2, Value3);
    }
}
