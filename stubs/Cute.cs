// Stand-in for the game's framework (namespaces Cute and Cute.Download): its server address
// preference, CPU frame-rate probe, target frame rate and the download scheduler.
namespace Cute
{
    public static class CustomPreference
    {
        public static string _applicationServerUrl;
    }

    public class CpuUsageManager
    {
        /// <summary>The measured frame rate, -1 while unknown; the host sets it.</summary>
        public int CpuFrameRate = -1;

        public int GetCpuFrameRate() => CpuFrameRate;
    }

    public static class Toolbox
    {
        public static CpuUsageManager CpuUsageManagerPre;
    }

    public static class OverrideApplication
    {
        public static int targetFrameRate = 60;
    }
}

namespace Cute.Download
{
    public class DownloadScheduler
    {
        private const int DEFAULT_PARALLEL_NUM = 4;

        public int parallelNum = DEFAULT_PARALLEL_NUM, parllelCheckCount, retryOccurCount, retryDownloadCount, waitingCount, runningCount;
        public float FRAME_RATE_LOW_DEFAULT = 0.8f, FRAME_RATE_HI_DEFAULT = 0.95f;
        public System.Func<bool> viewDownloadChecker = () => false;

        public bool isRetryDownloadExist() => retryDownloadCount > 0;

        /// <summary>Starts waiting downloads while fewer than parallelNum run.</summary>
        public void checkNewDownloadAndStart()
        {
            while (runningCount < parallelNum && waitingCount > 0)
            {
                waitingCount--;
                runningCount++;
            }
        }

        /// <summary>Replaced by the plug-in on every path.</summary>
        public void parallelControllUpdate() { }

        public void reset()
        {
            parallelNum = DEFAULT_PARALLEL_NUM;
            parllelCheckCount = 0;
            retryOccurCount = 0;
        }
    }
}
