/*
 * Extension methods that take the class, method, file and line of a calling method from the stack
 * and copy them onto an NLog LogEventInfo, so an entry logged through a wrapper can name the
 * wrapper's caller. GetCallerInfo builds a CallerInfo and SetCallerInfo applies it.
 */
using System.Diagnostics;
using System.Reflection;

namespace CarePlanAppCommon.util;

/// <summary>
/// NLogの拡張メソッドクラス
/// </summary>
public static class NLoggerEx
{
    /// <summary>
    /// 呼び出し元情報の取得
    /// </summary>
    /// <param name="skipFrames">スキップする呼び出しフレーム数</param>
    /// <returns>呼び出し元の情報(クラス名/メソッド名/ファイルパス/行数)</returns>
    public static CallerInfo GetCallerInfo(this NLog.ILogger logger, int skipFrames = 1)
    {
        // The extra 1 skips GetCallerInfo's own frame, so the default of 1 describes the caller of
        // the method that called GetCallerInfo; file and line come back null and 0 when no debug
        // symbols are available.
        if (skipFrames >= 0)
        {
            var frame = new StackFrame(skipFrames + 1, true);
            MethodBase? method = frame.GetMethod();
            return new CallerInfo
            {
                ClassName = method?.DeclaringType?.FullName,
                MemberName = method?.Name,
                FilePath = frame.GetFileName(),
                LineNumber = frame.GetFileLineNumber()
            };
        }
        else
        {
            // A negative skipFrames skips the stack walk and reports the logger name as class and
            // file.
            return new CallerInfo
            {
                ClassName = logger.Name,
                MemberName = string.Empty,
                FilePath = logger.Name,
                LineNumber = 0
            };
        }
    }

    /// <summary>
    /// NLOG情報に呼出元情報を設定する
    /// </summary>
    /// <param name="info"></param>
    /// <param name="callerInfo"></param>
    public static void SetCallerInfo(this NLog.LogEventInfo info, CallerInfo callerInfo)
    {
        info.SetCallerInfo(callerInfo?.ClassName ?? string.Empty,
                           callerInfo?.MemberName ?? string.Empty,
                           callerInfo?.FilePath ?? string.Empty,
                           callerInfo?.LineNumber ?? 0);
    }

    /// <summary>
    /// 呼び出し元情報を格納するクラス
    /// </summary>
    public class CallerInfo
    {
        /// <summary>
        /// 呼び出し元のクラス名
        /// </summary>
        public string? ClassName { get; set; }

        /// <summary>
        /// 呼び出し元のメソッド
        /// </summary>
        public string? MemberName { get; set; }

        /// <summary>
        /// ファイル名
        /// </summary>
        public string? FilePath { get; set; }

        /// <summary>
        /// ファイル上の行番号
        /// </summary>
        public int LineNumber { get; set; }
    }
}
