// Stand-in for the game's battle (namespaces Elements.Battle and Elements.Battle.Core): the battle
// manager's frame loop and pause, the battle log, and the unit components that damage and buffs
// go through. Only what the patches name, with the parameter names their patch methods bind to.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Elements.Battle
{
    public interface IBattleTimeScaleForUnitCtrl { }

    public interface IBattleLog
    {
        void AppendBattleLog(eBattleLogType _battleLogType, int _type, long _value, long _currentValue, int _duration,
            int _actionId, int _value2, int _value3, UnitCtrl _source, UnitCtrl _target);
    }

    public static class BattleUtil
    {
        public static bool LessThanOrApproximately(float _a, float _b) => _a <= _b || System.Math.Abs(_a - _b) < 1e-6f;
    }

    public class CoroutineManager
    {
        public bool SystemPause;
    }

    public class BattleTempData
    {
        public eBattleSkipState BattleSkipState;
    }

    public class UnitUiCtrl
    {
        public List<UnitCtrl> UnitCtrls = new();
        public GameObject fullScreenFade = new();
        public bool EnableTap, IsAutoMode = true, SkipRequested;

        public void onClickSkipBattleButton() => SkipRequested |= EnableTap;
    }

    public class BattleManager : Il2CppSystem.Object, IBattleTimeScaleForUnitCtrl
    {
        /// <summary>The seed that Random draws from from the next Init on; the host sets it.</summary>
        public static int RandomSeed;

        private static System.Random random = new();

        public BattleLog battleLog;
        public UnitUiCtrl UnitUiCtrl = new();
        public CoroutineManager CoroutineManager = new();
        public BattleTempData tempData = new();
        public List<UnitCtrl> UnitList = new();
        public float TimeLimit;
        public long FrameCount;
        public int CurrentWave, CurrentWaveOffset;
        public bool BattleReady;

        public BattleManager() => battleLog = new() { battleManager = this };

        public static float Random(float _min, float _max) => _min + (float)random.NextDouble() * (_max - _min);

        public int GetCurrentWaveOffset() => CurrentWaveOffset;

        public void Init()
        {
            random = new System.Random(RandomSeed);
            FrameCount = 0;
        }

        public void Update() => updateFrame();

        public void updateFrame()
        {
            if (CoroutineManager.SystemPause) return;
            FrameCount++;
            TimeLimit -= 1f / 60;
        }

        public void GamePause(bool _pause, bool _isBlackoutEnd = false) => CoroutineManager.SystemPause = _pause;

        public void RevivalAtFinishBattle() { }

        public void RemoveAllCoroutines() { }

        public void appendWaveEndLog() { }
    }

    public class BattleLog : IBattleLog
    {
        /// <summary>Which log types the game keeps in its list.</summary>
        public static Dictionary<eBattleLogType, bool> BATTLE_LOG_SETTING =
            System.Enum.GetValues<eBattleLogType>().ToDictionary(type => type, type => true);

        public BattleManager battleManager;
        public List<BattleLogData> battleLogList = new();
        public string sendBattleLogCsv;

        /// <summary>Replaced by the plug-in on every path.</summary>
        public void AppendBattleLog(eBattleLogType _battleLogType, int _type, long _value, long _currentValue, int _duration,
            int _actionId, int _value2, int _value3, UnitCtrl _source, UnitCtrl _target) { }

        public string battleLogListToCsv(List<BattleLogData> _list) => string.Join("\n", _list);

        public void AddSendBattleLogCsvPostParam() => sendBattleLogCsv = battleLogListToCsv(battleLogList);
    }
}

namespace Elements.Battle.Core
{
    using Il2CppSystem.Collections.Generic;

    public class ActionParameter
    {
        public int ActionId;
        public eActionType ActionType;
    }

    public class DamageData
    {
        public enum eDamageType { Physics, Magic }

        public BasePartsData Target;
        public UnitCtrl Source;
        public long Damage;
        public float CriticalRate, CriticalDamageRate;
        public eActionType ActionType;
        public eDamageType DamageType;
        public bool IsLogBarrierCritical;
    }

    public class UnitComponentAbnormal
    {
        public UnitCtrl unitController;
        public UnitComponentDamageControl componentDamageControl;
        public System.Collections.Generic.Dictionary<BuffParamKind, int> AdditionalBuffDictionary = new();
        public System.Collections.Generic.HashSet<eAbnormalState> AbnormalStates = new();

        public BattleManager battleManager => unitController.battleManager;

        public bool IsAbnormalState(eAbnormalState _abnormalState) => AbnormalStates.Contains(_abnormalState);

        public void ClearKnightGuard() { }

        public void SetBuffParam(BuffParamKind _resistMissCheckParamKind, Dictionary<BasePartsData, long> _value, float _time,
            UnitCtrl _source, bool _isBuff) => EnableBuffParam(_resistMissCheckParamKind, _value, true, _source, _isBuff, false);

        /// <summary>Hands each part and value to that part's SetBuffDebuff.</summary>
        public void EnableBuffParam(BuffParamKind _kind, Dictionary<BasePartsData, long> _value, bool _enable, UnitCtrl _source,
            bool _isBuff, bool _additional)
        {
            foreach (var pair in _value)
                pair.Key.SetBuffDebuff(_enable, (int)pair.Value, _kind, _source, battleManager.battleLog, _additional);
        }
    }

    public class UnitComponentDamageControl
    {
        public UnitCtrl unitController;
        public UnitComponentAbnormal componentAbnormal;
        public System.Collections.Generic.Dictionary<int, System.Action<float>> OnRecoverListForChangeSpeedDisableByMaxHp = new();

        public BattleManager battleManager => unitController.battleManager;

        /// <summary>
        /// Lowers HP and returns the damage applied, for a hit whose critical roll SetDamage has made;
        /// the stand-in applies no critical multiplier.
        /// </summary>
        public long setDamageImpl(DamageData _damageData, bool _critical)
        {
            var damage = System.Math.Min(_damageData.Damage, unitController.ComponentParameter.Hp);
            unitController.ComponentParameter.Hp -= damage;
            return damage;
        }

        public void SetDamage(DamageData _damageData, bool _byAttack, int _actionId, OnDamageHitDelegate _onDamageHit = null,
            bool _hasEffect = true, Skill _skill = null, bool _energyAdd = true, Il2CppSystem.Action _onDefeat = null,
            bool _noMotion = false, float _damageWeight = 1f, float _damageWeightSum = 1f,
            Il2CppSystem.Func<int, float, int> _upperLimitFunc = null, float _energyChargeMultiple = 1,
            System.Collections.Generic.Dictionary<eStateIconType, System.Collections.Generic.List<UnitCtrl>> _usedChargeEnergyByReceiveDamage = null)
        {
            var critical = BattleUtil.LessThanOrApproximately(BattleManager.Random(0f, 1f), _damageData.CriticalRate) &&
                _damageData.CriticalDamageRate != 0f && _damageData.CriticalRate != 0f;
            var damage = setDamageImpl(_damageData, critical);
            battleManager.battleLog.AppendBattleLog(eBattleLogType.Damage, 0, damage, unitController.ComponentParameter.Hp, 0,
                _actionId, 1, 1, _damageData.Source, unitController);
        }

        public void SetMissAtk(UnitCtrl _source, eMissLogType _missLogType, eDamageEffectType _damageEffectType) =>
            battleManager.battleLog.AppendBattleLog(eBattleLogType.MISS, (int)_missLogType, 0, 0, 0, 0, 1, 1, _source, unitController);
    }
}
