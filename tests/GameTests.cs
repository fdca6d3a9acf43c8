/*
 * Checks that the plug-in applies its patches at start, and what the patched game code then does.
 * The tests cover the clan battle training term, interval term, training result and designation
 * schedule, the download scheduler's parallel limit, the server address from Settings.Current, the
 * extra-equip maps, star rarity and the talent quest id. Master data, user data, clan battle temp
 * data and the CPU usage manager are static singletons that the tests overwrite in place.
 */
using System;
using System.Linq;
using System.Reflection;
using Cute;
using Cute.Download;
using Elements;
using Elements.Data;
using HarmonyLib;
using LitJson;
using PrincessStudioDefinition;
using PrincessStudioDefinition.Config;
using Xunit;
using EquippedMap = Il2CppSystem.Collections.Generic.Dictionary<int, Elements.PartsDialogSelectExtraEquip.EquippedParam>;

public class GameTests
{
    [Fact]
    public void Start_AppliesEveryPatch_AndSetsUpTheAutoUbState()
    {
        // Every static method in the plug-in's assembly with a HarmonyPatch attribute is compared
        // with every prefix, postfix and finalizer Harmony has applied, both sorted by metadata
        // token. So each declared patch is applied once and no other patch is.
        var declared = typeof(Plugin).Assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly))
            .Where(m => m.GetCustomAttributes<HarmonyPatch>().Any());
        var applied = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
            .SelectMany(info => info.Prefixes.Concat(info.Postfixes).Concat(info.Finalizers)).Select(p => p.PatchMethod);

        Assert.Equal(declared.OrderBy(m => m.MetadataToken), applied.OrderBy(m => m.MetadataToken));
        // Six auto-UB queues, one for each slot from 0 to 5.
        Assert.Equal(6, Host.Held<System.Collections.Generic.Queue<int>[]>("autoub_queues").Length);
    }

    [Theory]
    [InlineData(-60, true)]
    [InlineData(60, false)]
    public void TrainingTerm_IsTheConfiguredClanBattlesSchedule_AfterTheReleaseTime(int releaseFromNow, bool open)
    {
        // A release time 60 seconds in the past opens the term; one 60 seconds ahead keeps it
        // closed.
        Singleton<UserData>.Instance.ClanBattleTrainingModeReleaseTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + releaseFromNow;
        var schedules = ManagerSingleton<MasterDataManager>.Instance.masterClanBattleTrainingSchedule.dictionary;
        schedules.Clear();
        schedules[1] = new() { training_id = 999 };
        // Of the two schedules, only the one whose training_id equals
        // Settings.Current.ClanBattleId is returned.
        schedules[2] = new() { training_id = Settings.Current.ClanBattleId };

        Assert.Equal(open, ClanBattleUtil.IsTrainingModeTerm(out var schedule));
        Assert.Equal(open ? schedules[2] : null, schedule);
    }

    [Fact]
    public void IntervalTerm_IsNeverReported()
    {
        // Even with the schedule table emptied, the interval term stays false.
        ManagerSingleton<MasterDataManager>.Instance.masterClanBattleSchedule.dictionary.Clear();

        Assert.False(ClanBattleUtil.IsIntervalTerm());
    }

    [Fact]
    public void TrainingResult_TakesTheScoreRateTimesTheRealDamage_AndAnEmptyOnePassesThrough()
    {
        // With score rate 1.5 for training 10, phase 2 and boss order 3, the real damage of 1000
        // becomes a damage_result of 1500, replacing the 5 in the response.
        ManagerSingleton<MasterDataManager>.Instance.masterClanBattleBossScore[(10, 2, 3)] = 1.5;
        Singleton<ClanBattleTempData>.Instance = new() { BattleTrainingId = 10, BattlePhase = 2, BossOrderNum = 3, ClanBattleBossRealDamage = 1000 };
        var task = new ClanBattleTask();

        task.ParseClanBattleTrainingFinishPartial(JsonMapper.ToObject("{\"damage_result\": 5}"));
        Assert.Equal(1500.0, (double)task.trainingFinish["damage_result"]);

        // JSON without damage_result is left as it came.
        task.ParseClanBattleTrainingFinishPartial(JsonMapper.ToObject("{}"));
        Assert.Equal("{}", task.trainingFinish.ToJson());
    }

    [Fact]
    public void DesignationPeriodSchedule_IsTheLastOne()
    {
        var master = new MasterClanBattleSchedule();
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // Now lies inside the first schedule, yet the second, the last entry, is returned.
        master.dictionary[1] = new() { start_time = now - 10, end_time = now + 10 };
        master.dictionary[2] = new() { start_time = now + 100, end_time = now + 200 };

        Assert.Same(master.dictionary[2], master.GetDesignationPeriodSchedule(now));
    }

    [Fact]
    public void DownloadLimit_IsRaisedToTheMaximumOnStartAndReset()
    {
        var scheduler = new DownloadScheduler { waitingCount = 10 };

        // All ten waiting downloads start at once.
        scheduler.checkNewDownloadAndStart();
        Assert.Equal(10, scheduler.runningCount);

        // reset raises the 3 set here back to 8192.
        scheduler.parallelNum = 3;
        scheduler.reset();
        Assert.Equal(8192, scheduler.parallelNum);
    }

    /// <summary>
    /// Each row starts from a limit of 100. One retry or a frame rate of 30 lowers it to 99, and
    /// the view checker raises it to 8192. With CpuUsageManagerPre null it stays 100, even when the
    /// view checker answers true.
    /// </summary>
    [Theory]
    [InlineData(true, 60, 1, false, 99)] // a retry lowers it by one
    [InlineData(true, 30, 0, false, 99)] // a low frame rate lowers it
    [InlineData(true, 30, 0, true, 8192)] // the view checker raises it to the maximum
    [InlineData(false, 30, 1, true, 100)] // with no CPU manager nothing changes
    public void DownloadLimit_FollowsTheSchedulersRules(bool cpuManager, int fps, int retries, bool viewDownload, int limit)
    {
        Toolbox.CpuUsageManagerPre = cpuManager ? new() { CpuFrameRate = fps } : null;
        var scheduler = new DownloadScheduler { parallelNum = 100, retryOccurCount = retries, viewDownloadChecker = () => viewDownload };

        scheduler.parallelControllUpdate();

        Assert.Equal(limit, scheduler.parallelNum);
    }

    [Fact]
    public void ServerAddress_IsTheConfiguredRootAndVersion()
    {
        // The URL is the configured server root and AsmVersion joined by a slash, with a trailing
        // slash.
        GameInitializer.InitializeFrameworkServerScheme();

        Assert.Equal($"{Settings.Current.ServerRoot}/{Settings.Current.AsmVersion}/", CustomPreference._applicationServerUrl);
    }

    [Fact]
    public void ExtraEquipDialog_StartsWithAnEmptyEquippedMap()
    {
        var dialog = new PartsDialogSelectExtraEquip();

        dialog.initEquippedDictionary();

        Assert.Empty(dialog.initialEquippedDic);
    }

    [Fact]
    public void ExtraEquipScroll_GetsAnEmptyEquippedMap()
    {
        var scroll = new PartsSelectExtraEquipScrollController();

        // A map with one entry goes in, but the scroll keeps an empty one.
        scroll.Init(new EquippedMap { [1] = new() });

        Assert.Empty(scroll.equipped);
    }

    [Fact]
    public void Stars_AreDrawnAtTheMaximum()
    {
        var stars = new PartsStarControl();

        // Given the arguments 2, 2 and 6, the control records rarity 6.
        stars.setStars(2, 2, 6, null);

        Assert.Equal(6, stars.unitRarity);
    }

    [Fact]
    public void TalentQuestId_IsKept()
    {
        // The quest id passed in is kept on _Elements._TalentQuestUtility.
        TalentQuestUtility.onRequestTalentQuestBattleStart(42);

        Assert.Equal(42, _Elements._TalentQuestUtility.QuestId);
    }
}
