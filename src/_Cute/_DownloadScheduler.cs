/*
 * Harmony patches take over the scheduler's parallel download count. The count is set to
 * PARALLEL_COUNTS when new downloads are checked and after a reset. The per-update tuning is
 * replaced: it lowers the count by one on retries or slow frames and raises it by one on fast
 * frames at a periodic check.
 */
using Cute.Download;
using HarmonyLib;
using UnityEngine;

namespace _Cute;

[HarmonyPatch]
internal class _DownloadScheduler
{
    private const int PARALLEL_COUNTS = 8192;

    [HarmonyPatch(typeof(DownloadScheduler), nameof(DownloadScheduler.checkNewDownloadAndStart))]
    [HarmonyPrefix]
    public static bool CheckNewDownloadAndStart(DownloadScheduler __instance)
    {
        __instance.parallelNum = PARALLEL_COUNTS;
        // Returning true lets the original method run with the raised count.
        return true;
    }

    [HarmonyPatch(typeof(DownloadScheduler), nameof(DownloadScheduler.parallelControllUpdate))]
    [HarmonyPrefix]
    public static bool ParallelControllUpdate(DownloadScheduler __instance)
    {
        if (Cute.Toolbox.CpuUsageManagerPre == null)
        {
            // Returning false skips the original update, so nothing changes while no CPU frame
            // rate is available.
            return false;
        }
        var fps = Cute.Toolbox.CpuUsageManagerPre.GetCpuFrameRate();
        if (fps == -1)
        {
            return false;
        }
        __instance.parllelCheckCount++;
        var appFps = Cute.OverrideApplication.targetFrameRate;
        // This is true once every 16 × fps calls; at fps 30, that is every 480th update.
        var hasCheckTiming = __instance.parllelCheckCount % (16 * fps) == 0;
        var low = (int)(appFps * __instance.FRAME_RATE_LOW_DEFAULT);
        var hi = (int)(appFps * __instance.FRAME_RATE_HI_DEFAULT);

        // A pending retry costs one step and clears the counter, so each burst of retries lowers
        // the count only once.
        if (__instance.parallelNum > 1 && __instance.retryOccurCount > 0)
        {
            __instance.retryOccurCount = 0;
            __instance.parallelNum--;
            return false;
        }

        if (!__instance.isRetryDownloadExist())
        {
            if (__instance.viewDownloadChecker.Invoke())
            {
                __instance.parallelNum = PARALLEL_COUNTS;
                return false;
            }

            if (__instance.parallelNum > 1 && fps < low)
            {
                __instance.parallelNum--;
                return false;
            }
            else if (__instance.parallelNum < PARALLEL_COUNTS && hasCheckTiming && fps > hi)
            {
                __instance.parallelNum++;
            }
        }

        // Every path returns false, so the original update never runs.
        return false;
    }

    [HarmonyPatch(typeof(DownloadScheduler), nameof(DownloadScheduler.reset))]
    [HarmonyPostfix]
    public static void Reset(DownloadScheduler __instance)
    {
        // As a postfix, this runs after the original reset, so this value replaces whatever the
        // reset set.
        __instance.parallelNum = PARALLEL_COUNTS;
    }
}
