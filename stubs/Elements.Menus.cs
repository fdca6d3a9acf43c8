// Stand-in for the game's other patched screens and data (namespaces Elements and Elements.Data):
// clan battle schedules, training and score, user data, the server scheme, the extra-equip screens,
// the star display and the talent quest start.
using System;
using Elements.Data;
using LitJson;
using static Elements.Data.MasterClanBattleTrainingSchedule;

namespace Elements.Data
{
    public class MasterClanBattleTrainingSchedule
    {
        public class ClanBattleTrainingSchedule
        {
            public int training_id;
        }

        public Il2CppSystem.Collections.Generic.Dictionary<int, ClanBattleTrainingSchedule> dictionary = new();
    }

    public class MasterClanBattleSchedule
    {
        public class ClanBattleSchedule
        {
            public long start_time, end_time;
        }

        public Il2CppSystem.Collections.Generic.Dictionary<int, ClanBattleSchedule> dictionary = new();

        /// <summary>Replaced by the plug-in on every path.</summary>
        public ClanBattleSchedule GetDesignationPeriodSchedule(long _nowTime) => null;
    }

    /// <summary>The game's master data.</summary>
    public class MasterDataManager
    {
        public MasterClanBattleTrainingSchedule masterClanBattleTrainingSchedule = new();
        public MasterClanBattleSchedule masterClanBattleSchedule = new();

        /// <summary>Score rate by quest id, phase and boss number.</summary>
        public System.Collections.Generic.Dictionary<(int, int, int), double> masterClanBattleBossScore = new();
    }
}

namespace Elements
{
    public static class UserUtil
    {
        public static bool IsWithinTheTimeLimit(long _nowTime, long _startTime, long _endTime) =>
            _startTime <= _nowTime && _nowTime <= _endTime;
    }

    public class UserData
    {
        /// <summary>Unix seconds from which training mode is open.</summary>
        public long ClanBattleTrainingModeReleaseTime;

        public bool IsClanBattleTrainingModeReleaseTime() =>
            DateTimeOffset.UtcNow.ToUnixTimeSeconds() >= ClanBattleTrainingModeReleaseTime;
    }

    public static class ClanBattleUtil
    {
        /// <summary>Replaced by the plug-in on every path.</summary>
        public static bool IsTrainingModeTerm(out ClanBattleTrainingSchedule _outTrainingSchedule)
        {
            _outTrainingSchedule = null;
            return false;
        }

        /// <summary>The interval term is any time that no clan battle schedule covers.</summary>
        public static bool IsIntervalTerm()
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            foreach (var schedule in ManagerSingleton<MasterDataManager>.Instance.masterClanBattleSchedule.dictionary.Values)
                if (UserUtil.IsWithinTheTimeLimit(now, schedule.start_time, schedule.end_time)) return false;
            return true;
        }
    }

    public class ClanBattleTempData
    {
        public int BattleTrainingId, BattlePhase, BossOrderNum;
        public long ClanBattleBossRealDamage;
    }

    public static class TrialBattleUtility
    {
        public static double GetClanBattleBossScore(int _questId, int _phase, int _bossNo) =>
            ManagerSingleton<MasterDataManager>.Instance.masterClanBattleBossScore[(_questId, _phase, _bossNo)];
    }

    public class ClanBattleTask
    {
        /// <summary>The training result as last parsed.</summary>
        public JsonData trainingFinish;

        public void ParseClanBattleTrainingFinishPartial(JsonData _data) => trainingFinish = _data;
    }

    public static class GameInitializer
    {
        /// <summary>Sets the game's own address.</summary>
        public static void InitializeFrameworkServerScheme() => Cute.CustomPreference._applicationServerUrl = "https://app.game.invalid/";
    }

    public class PartsDialogSelectExtraEquip
    {
        public class EquippedParam { }

        public Il2CppSystem.Collections.Generic.Dictionary<int, EquippedParam> initialEquippedDic;

        /// <summary>Replaced by the plug-in on every path.</summary>
        public void initEquippedDictionary() { }
    }

    public class PartsSelectExtraEquipScrollController
    {
        public Il2CppSystem.Collections.Generic.Dictionary<int, PartsDialogSelectExtraEquip.EquippedParam> equipped;

        public void Init(Il2CppSystem.Collections.Generic.Dictionary<int, PartsDialogSelectExtraEquip.EquippedParam> _equipped) =>
            equipped = _equipped;
    }

    public class PartsStarControl
    {
        public class StarInfo { }

        /// <summary>The rarity the stars are drawn at.</summary>
        public int unitRarity;

        public void setStars(int _unitRarity, int _currentRarity, int _max, StarInfo _star) => unitRarity = _unitRarity;
    }

    public static class TalentQuestUtility
    {
        public static void onRequestTalentQuestBattleStart(int _questId) { }
    }
}
