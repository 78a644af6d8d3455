/*
 * A single process-wide stopwatch times script polling against limit_time_of_js milliseconds;
 * RequestDispatcher starts it, polls Compare until it fails, and Stop resets it.
 */
using CarePlanApp.util;
using System.Diagnostics;

namespace CarePlanApp.api {
    /// <summary>
    /// スクリプト実行の制限時間を計測する。
    /// </summary>
    public static class StopWatchToJs {
        public static Stopwatch stopwatch = new Stopwatch();

        public static TimeSpan limitTime = TimeSpan.FromMilliseconds(double.Parse(AppConfig.Get("limit_time_of_js")));

        public static void Start() {
            stopwatch.Start();
        }

        public static void Stop() {
            stopwatch.Stop();
            stopwatch.Reset();
        }

        /// <summary>
        /// 経過時間が制限時間内であれば true を返す。
        /// </summary>
        public static bool Compare() {
            // With a 500 ms limit, 500 ms elapsed still passes and 501 ms fails.
            if (TimeSpan.Compare(limitTime, stopwatch.Elapsed) < 0) {
                return false;
            }
            return true;
        }
    }
}
