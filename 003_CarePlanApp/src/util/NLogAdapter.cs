/*
 * Wraps two NLog loggers per name behind the application's ILogger interface and sends every call
 * to one of them, depending on whether the current web request is an API request. Adapters are
 * obtained through the static GetLogger methods, which cache one instance per name in a locked
 * dictionary, so all callers asking for the same name share it. Construction derives the API
 * logger's name from the requested name by rewriting its prefix. The choice between the two
 * loggers is made again on each call by reading WebRequestContext.Current.IsAPI. Every other
 * member forwards its arguments unchanged to the chosen NLog Logger and returns its result, so
 * levels, formatting and filtering are those of NLog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;

using NLog;
using CarePlanApp.web;

namespace CarePlanApp.util
{
    /// <summary>
    /// Holds a pair of NLog loggers, one for ordinary output and one for API output, and implements
    /// ILogger purely by delegation. The constructor is private, so instances come only from the
    /// static factory methods, and the cache can therefore guarantee a single adapter per name.
    /// </summary>
    public class NLogAdapter : ILogger
    {
        /// <summary>
        /// APIログ出力用接頭辞
        /// </summary>
        const string API_LOGGER_PREFIX = "CarePlanApp.api.";
        /// <summary>
        /// 通常ログ出力用接頭辞
        /// </summary>
        const string NORMAL_LOGGER_PREFIX = "CarePlanApp.";
        /// <summary>
        /// APIログXSDで定義されている通りに加工するときに利用する接頭辞
        /// </summary>
        const string REPLACE_API_LOGGER_PREFIX = "CarePlanAppAPI.";
        /// <summary>
        /// ロガー
        /// </summary>
        private Logger _logger;
        /// <summary>
        /// APIログ用ロガー
        /// </summary>
        private Logger _APIlogger;

        /// <summary>
        /// 現在のログ出力で利用すべきロガーを取得する
        /// </summary>
        /// <returns>通常ログ用Logger or APIログ用Logger</returns>
        private Logger CurrentLogger
        {
            // Evaluated on every access rather than stored. This lets one cached adapter shared
            // across threads serve API and non-API requests alike, because the answer follows the
            // context of the calling request at the moment of each log call.
            get
            {
                // True selects the API logger and false the ordinary one. Example: with the name
                // "CarePlanApp.web.Home", an entry written inside an API request goes under
                // "CarePlanAppAPI.web.Home", while the same adapter in a normal page request
                // writes under "CarePlanApp.web.Home".
                return WebRequestContext.Current.IsAPI ? _APIlogger : _logger;
            }
        }


        /// <summary>
        /// インスタンスを取得する
        /// </summary>
        /// <param name="type"></param>
        private NLogAdapter(String type)
        {
            // The ordinary logger keeps the requested name unchanged, so configuration rules
            // written for the class name apply to non-API output.
            _logger = LogManager.GetLogger(type);
            // The API name comes from three cases, checked in this order. A name already under
            // "CarePlanApp.api." is used as is. Any other name under "CarePlanApp." has that
            // prefix replaced by "CarePlanAppAPI.". Anything else gets "CarePlanApp.api."
            // prepended. The API check must come first: "CarePlanApp.api.X" also starts with
            // "CarePlanApp.", so it would otherwise become "CarePlanAppAPI.api.X". Examples:
            // "CarePlanApp.util.Db" gives "CarePlanAppAPI.util.Db", "Other.Job" gives
            // "CarePlanApp.api.Other.Job", and the empty name gives "CarePlanApp.api.".
            _APIlogger = LogManager.GetLogger(
                type.StartsWith(API_LOGGER_PREFIX) ? type :
                    type.StartsWith(NORMAL_LOGGER_PREFIX) ? REPLACE_API_LOGGER_PREFIX + type.Substring(NORMAL_LOGGER_PREFIX.Length, type.Length - NORMAL_LOGGER_PREFIX.Length) :
                    API_LOGGER_PREFIX + type);
        }

        /// <summary>
        /// インスタンス毎にアクセスを制限する場合に利用します。
        /// </summary>
        private static readonly Dictionary<string, NLogAdapter> _factory = new Dictionary<string, NLogAdapter>();

        /// <summary>
        /// Type 別に使われるように同じ Type のロギングを複数作らないようにします。
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static ILogger GetLogger(Type type)
        {
            // Type-based entry point, keyed by the type's full name, so two Type objects with the
            // same full name share one adapter. FullName is null for some types, such as a generic
            // type parameter; those fall back to the empty key, whose API logger is named
            // "CarePlanApp.api.". A null Type argument throws NullReferenceException here, before
            // the lock is taken.
            return GetLogger(type.FullName ?? String.Empty);
        }

        /// <summary>
        /// Type 別に使われるように同じ Type のロギングを複数作らないようにします。
        /// </summary>
        public static ILogger GetLogger(String type)
        {
            // The lock on the static dictionary makes lookup and insertion one atomic step.
            // Dictionary does not support concurrent writers. Without the lock, two threads asking
            // for a new name could both construct an adapter, and the second Add would throw on
            // the duplicate key. The lock stays held while the constructor calls
            // LogManager.GetLogger twice.
            lock (_factory)
            {
                NLogAdapter obj;
                // A hit means an earlier call used exactly this string; the default string
                // comparer is ordinal and case-sensitive, so "carePlanApp.X" and "CarePlanApp.X"
                // get separate adapters. A null name makes TryGetValue throw
                // ArgumentNullException.
                if (_factory.TryGetValue(type, out obj))
                {
                    // The cached instance is shared by every caller using this name for the life
                    // of the process, because nothing ever removes entries.
                    return obj;
                }
                else
                {
                    // On a miss, both underlying loggers are built once for this name, and later
                    // calls reuse them.
                    obj = new NLogAdapter(type);
                    // Adding inside the same lock as the lookup means Add can never meet an
                    // existing key.
                    _factory.Add(type, obj);
                    // The caller receives the same object that every later call with this name
                    // will get from the cache.
                    return obj;
                }
            }
        }

        /// <summary>
        /// 呼び出し元の ClassName が利用可能な場合に利用も可能です。
        /// </summary>
        public static ILogger GetCurrentClassLogger()
        {
            // Frame 1 is the method that called GetCurrentClassLogger, so the key is that method's
            // declaring type. Example: called from a method of CarePlanApp.web.HomeController,
            // this equals GetLogger("CarePlanApp.web.HomeController"). Nested types give names
            // with '+', such as "CarePlanApp.web.Outer+Inner", which still start with
            // "CarePlanApp." and so take the prefix-replacement path in the constructor.
            return GetLogger(new StackFrame(1).GetMethod().DeclaringType.FullName ?? String.Empty);
        }
        /// <summary>
        /// Level checks answer for whichever logger the current request selects. The same adapter
        /// can therefore report different results in API and non-API requests when the two logger
        /// names match different configuration rules. A flag read in one request should not be
        /// reused in another.
        /// </summary>
        public Boolean IsTraceEnabled
        {
            get { return CurrentLogger.IsTraceEnabled; }
        }

        public Boolean IsDebugEnabled
        {
            get { return CurrentLogger.IsDebugEnabled; }
        }

        public Boolean IsInfoEnabled
        {
            get { return CurrentLogger.IsInfoEnabled; }
        }

        public Boolean IsWarnEnabled
        {
            get { return CurrentLogger.IsWarnEnabled; }
        }

        public Boolean IsErrorEnabled
        {
            get { return CurrentLogger.IsErrorEnabled; }
        }

        public Boolean IsFatalEnabled
        {
            get { return CurrentLogger.IsFatalEnabled; }
        }

        /// <summary>
        /// During API requests this reports the rewritten API name, not the string that was passed
        /// to GetLogger.
        /// </summary>
        public String Name
        {
            get { return CurrentLogger.Name; }
        }

        /// <summary>
        /// Both loggers are obtained through LogManager.GetLogger, so either branch reaches
        /// LogManager's factory.
        /// </summary>
        public LogFactory Factory
        {
            get { return CurrentLogger.Factory; }
        }

        /// <summary>
        /// Subscription goes only to the one logger chosen at the moment of add or remove, never to
        /// both. A handler added during an API request is attached only to the API logger. Removing
        /// it reaches that same logger only if the remove also runs under an API request.
        /// </summary>
        public event EventHandler<EventArgs> LoggerReconfigured
        {
            add { CurrentLogger.LoggerReconfigured += value; }
            remove { CurrentLogger.LoggerReconfigured -= value; }
        }

        /// <summary>
        /// The Debug overloads start here. Each calls the matching NLog Logger.Debug with identical
        /// arguments on the logger picked by CurrentLogger. The set mirrors NLog's overloads one
        /// for one and adds no filtering of its own, so whether anything is written depends on the
        /// chosen logger's Debug level.
        /// </summary>
        public void Debug(Object value)
        {
            CurrentLogger.Debug(value);
        }

        /// <summary>
        /// Format-provider variants pass the provider along, so culture-sensitive values such as
        /// numbers and dates are rendered with it.
        /// </summary>
        public void Debug(IFormatProvider formatProvider, Object value)
        {
            CurrentLogger.Debug(formatProvider, value);
        }

        /// <summary>
        /// Fixed two- and three-object forms bind to NLog's matching overloads without building the
        /// params array that the variadic overload needs.
        /// </summary>
        public void Debug([Localizable(false)] String message, Object arg1, Object arg2)
        {
            CurrentLogger.Debug(message, arg1, arg2);
        }

        public void Debug([Localizable(false)] String message, Object arg1, Object arg2, Object arg3)
        {
            CurrentLogger.Debug(message, arg1, arg2, arg3);
        }

        /// <summary>
        /// The run of typed overloads from here through UInt64 lets a bool, char, byte, string or
        /// numeric argument bind at compile time to the exactly typed NLog overload rather than to
        /// the object one. Each comes in a pair, with and without a format provider.
        /// </summary>
        public void Debug(IFormatProvider formatProvider, [Localizable(false)] String message, Boolean argument)
        {
            CurrentLogger.Debug(formatProvider, message, argument);
        }

        public void Debug([Localizable(false)] String message, Boolean argument)
        {
            CurrentLogger.Debug(message, argument);
        }

        public void Debug(IFormatProvider formatProvider, [Localizable(false)] String message, Char argument)
        {
            CurrentLogger.Debug(formatProvider, message, argument);
        }

        public void Debug([Localizable(false)] String message, Char argument)
        {
            CurrentLogger.Debug(message, argument);
        }

        public void Debug(IFormatProvider formatProvider, [Localizable(false)] String message, Byte argument)
        {
            CurrentLogger.Debug(formatProvider, message, argument);
        }

        public void Debug([Localizable(false)] String message, Byte argument)
        {
            CurrentLogger.Debug(message, argument);
        }

        public void Debug(IFormatProvider formatProvider, [Localizable(false)] String message, String argument)
        {
            CurrentLogger.Debug(formatProvider, message, argument);
        }

        public void Debug([Localizable(false)] String message, String argument)
        {
            CurrentLogger.Debug(message, argument);
        }

        public void Debug(IFormatProvider formatProvider, [Localizable(false)] String message, Int32 argument)
        {
            CurrentLogger.Debug(formatProvider, message, argument);
        }

        public void Debug([Localizable(false)] String message, Int32 argument)
        {
            CurrentLogger.Debug(message, argument);
        }

        public void Debug(IFormatProvider formatProvider, [Localizable(false)] String message, Int64 argument)
        {
            CurrentLogger.Debug(formatProvider, message, argument);
        }

        public void Debug([Localizable(false)] String message, Int64 argument)
        {
            CurrentLogger.Debug(message, argument);
        }

        public void Debug(IFormatProvider formatProvider, [Localizable(false)] String message, Single argument)
        {
            CurrentLogger.Debug(formatProvider, message, argument);
        }

        public void Debug([Localizable(false)] String message, Single argument)
        {
            CurrentLogger.Debug(message, argument);
        }

        public void Debug(IFormatProvider formatProvider, [Localizable(false)] String message, Double argument)
        {
            CurrentLogger.Debug(formatProvider, message, argument);
        }

        public void Debug([Localizable(false)] String message, Double argument)
        {
            CurrentLogger.Debug(message, argument);
        }

        public void Debug(IFormatProvider formatProvider, [Localizable(false)] String message, Decimal argument)
        {
            CurrentLogger.Debug(formatProvider, message, argument);
        }

        public void Debug([Localizable(false)] String message, Decimal argument)
        {
            CurrentLogger.Debug(message, argument);
        }

        /// <summary>
        /// The object overload takes any argument the typed overloads above do not match exactly.
        /// </summary>
        public void Debug(IFormatProvider formatProvider, [Localizable(false)] String message, Object argument)
        {
            CurrentLogger.Debug(formatProvider, message, argument);
        }

        public void Debug([Localizable(false)] String message, Object argument)
        {
            CurrentLogger.Debug(message, argument);
        }

        public void Debug(IFormatProvider formatProvider, [Localizable(false)] String message, SByte argument)
        {
            CurrentLogger.Debug(formatProvider, message, argument);
        }

        public void Debug([Localizable(false)] String message, SByte argument)
        {
            CurrentLogger.Debug(message, argument);
        }

        public void Debug(IFormatProvider formatProvider, [Localizable(false)] String message, UInt32 argument)
        {
            CurrentLogger.Debug(formatProvider, message, argument);
        }

        public void Debug([Localizable(false)] String message, UInt32 argument)
        {
            CurrentLogger.Debug(message, argument);
        }

        public void Debug(IFormatProvider formatProvider, [Localizable(false)] String message, UInt64 argument)
        {
            CurrentLogger.Debug(formatProvider, message, argument);
        }

        public void Debug([Localizable(false)] String message, UInt64 argument)
        {
            CurrentLogger.Debug(message, argument);
        }

        /// <summary>
        /// The generic single-value overload keeps T as is up to NLog's generic Debug, where the
        /// value itself is the message rather than a format argument.
        /// </summary>
        public void Debug<T>(T value)
        {
            CurrentLogger.Debug(value);
        }

        public void Debug<T>(IFormatProvider formatProvider, T value)
        {
            CurrentLogger.Debug(formatProvider, value);
        }

        /// <summary>
        /// The generator delegate reaches NLog uncalled. NLog invokes it only when Debug is enabled
        /// on the chosen logger, so costly message building is skipped when the level is off.
        /// </summary>
        public void Debug(LogMessageGenerator messageFunc)
        {
            CurrentLogger.Debug(messageFunc);
        }

        /// <summary>
        /// Exception-first overloads attach the exception to the log event separately from the
        /// message text, so layouts can render it on their own.
        /// </summary>
        public void Debug(Exception exception, [Localizable(false)] String message)
        {
            CurrentLogger.Debug(exception, message);
        }

        public void Debug(Exception exception, [Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Debug(exception, message, args);
        }

        public void Debug(Exception exception, IFormatProvider formatProvider, [Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Debug(exception, formatProvider, message, args);
        }

        /// <summary>
        /// The args array is passed through as received. A caller's array reaches NLog without
        /// being copied or inspected here.
        /// </summary>
        public void Debug(IFormatProvider formatProvider, [Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Debug(formatProvider, message, args);
        }

        public void Debug([Localizable(false)] String message)
        {
            CurrentLogger.Debug(message);
        }

        public void Debug([Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Debug(message, args);
        }

        /// <summary>
        /// Message-first exception form. When the argument's static type is Exception, this
        /// non-generic overload wins over both the object and the generic single-argument forms.
        /// </summary>
        public void Debug([Localizable(false)] String message, Exception exception)
        {
            CurrentLogger.Debug(message, exception);
        }

        /// <summary>
        /// Generic-argument overloads keep the caller's TArgument types, so value-type arguments
        /// reach NLog without being boxed at this layer.
        /// </summary>
        public void Debug<TArgument>(IFormatProvider formatProvider, [Localizable(false)] String message, TArgument argument)
        {
            CurrentLogger.Debug(formatProvider, message, argument);
        }

        public void Debug<TArgument>([Localizable(false)] String message, TArgument argument)
        {
            CurrentLogger.Debug(message, argument);
        }

        public void Debug<TArgument1, TArgument2>(IFormatProvider formatProvider, [Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2)
        {
            CurrentLogger.Debug(formatProvider, message, argument1, argument2);
        }

        public void Debug<TArgument1, TArgument2>([Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2)
        {
            CurrentLogger.Debug(message, argument1, argument2);
        }

        public void Debug<TArgument1, TArgument2, TArgument3>(IFormatProvider formatProvider, [Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2, TArgument3 argument3)
        {
            CurrentLogger.Debug(formatProvider, message, argument1, argument2, argument3);
        }

        public void Debug<TArgument1, TArgument2, TArgument3>([Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2, TArgument3 argument3)
        {
            CurrentLogger.Debug(message, argument1, argument2, argument3);
        }

        /// <summary>
        /// Forwards to NLog's DebugException of the same name on the chosen logger; the message
        /// comes first and the exception second.
        /// </summary>
        public void DebugException([Localizable(false)] String message, Exception exception)
        {
            CurrentLogger.DebugException(message, exception);
        }

        /// <summary>
        /// The Error overloads repeat the Debug set argument for argument but forward to
        /// Logger.Error. Anything written here is tested against the Error level of the logger
        /// chosen for the current request.
        /// </summary>
        public void Error(Object value)
        {
            CurrentLogger.Error(value);
        }

        public void Error(IFormatProvider formatProvider, Object value)
        {
            CurrentLogger.Error(formatProvider, value);
        }

        /// <summary>
        /// Object arguments fill {0}, {1} and so on in order. Example: Error("Failed {0} of {1}",
        /// 3, 5) produces the text "Failed 3 of 5".
        /// </summary>
        public void Error([Localizable(false)] String message, Object arg1, Object arg2)
        {
            CurrentLogger.Error(message, arg1, arg2);
        }

        public void Error([Localizable(false)] String message, Object arg1, Object arg2, Object arg3)
        {
            CurrentLogger.Error(message, arg1, arg2, arg3);
        }

        public void Error(IFormatProvider formatProvider, [Localizable(false)] String message, Boolean argument)
        {
            CurrentLogger.Error(formatProvider, message, argument);
        }

        public void Error([Localizable(false)] String message, Boolean argument)
        {
            CurrentLogger.Error(message, argument);
        }

        public void Error(IFormatProvider formatProvider, [Localizable(false)] String message, Char argument)
        {
            CurrentLogger.Error(formatProvider, message, argument);
        }

        public void Error([Localizable(false)] String message, Char argument)
        {
            CurrentLogger.Error(message, argument);
        }

        public void Error(IFormatProvider formatProvider, [Localizable(false)] String message, Byte argument)
        {
            CurrentLogger.Error(formatProvider, message, argument);
        }

        public void Error([Localizable(false)] String message, Byte argument)
        {
            CurrentLogger.Error(message, argument);
        }

        public void Error(IFormatProvider formatProvider, [Localizable(false)] String message, String argument)
        {
            CurrentLogger.Error(formatProvider, message, argument);
        }

        public void Error([Localizable(false)] String message, String argument)
        {
            CurrentLogger.Error(message, argument);
        }

        public void Error(IFormatProvider formatProvider, [Localizable(false)] String message, Int32 argument)
        {
            CurrentLogger.Error(formatProvider, message, argument);
        }

        public void Error([Localizable(false)] String message, Int32 argument)
        {
            CurrentLogger.Error(message, argument);
        }

        public void Error(IFormatProvider formatProvider, [Localizable(false)] String message, Int64 argument)
        {
            CurrentLogger.Error(formatProvider, message, argument);
        }

        public void Error([Localizable(false)] String message, Int64 argument)
        {
            CurrentLogger.Error(message, argument);
        }

        public void Error(IFormatProvider formatProvider, [Localizable(false)] String message, Single argument)
        {
            CurrentLogger.Error(formatProvider, message, argument);
        }

        public void Error([Localizable(false)] String message, Single argument)
        {
            CurrentLogger.Error(message, argument);
        }

        public void Error(IFormatProvider formatProvider, [Localizable(false)] String message, Double argument)
        {
            CurrentLogger.Error(formatProvider, message, argument);
        }

        public void Error([Localizable(false)] String message, Double argument)
        {
            CurrentLogger.Error(message, argument);
        }

        public void Error(IFormatProvider formatProvider, [Localizable(false)] String message, Decimal argument)
        {
            CurrentLogger.Error(formatProvider, message, argument);
        }

        public void Error([Localizable(false)] String message, Decimal argument)
        {
            CurrentLogger.Error(message, argument);
        }

        public void Error(IFormatProvider formatProvider, [Localizable(false)] String message, Object argument)
        {
            CurrentLogger.Error(formatProvider, message, argument);
        }

        public void Error([Localizable(false)] String message, Object argument)
        {
            CurrentLogger.Error(message, argument);
        }

        public void Error(IFormatProvider formatProvider, [Localizable(false)] String message, SByte argument)
        {
            CurrentLogger.Error(formatProvider, message, argument);
        }

        public void Error([Localizable(false)] String message, SByte argument)
        {
            CurrentLogger.Error(message, argument);
        }

        public void Error(IFormatProvider formatProvider, [Localizable(false)] String message, UInt32 argument)
        {
            CurrentLogger.Error(formatProvider, message, argument);
        }

        public void Error([Localizable(false)] String message, UInt32 argument)
        {
            CurrentLogger.Error(message, argument);
        }

        public void Error(IFormatProvider formatProvider, [Localizable(false)] String message, UInt64 argument)
        {
            CurrentLogger.Error(formatProvider, message, argument);
        }

        public void Error([Localizable(false)] String message, UInt64 argument)
        {
            CurrentLogger.Error(message, argument);
        }

        public void Error<T>(T value)
        {
            CurrentLogger.Error(value);
        }

        public void Error<T>(IFormatProvider formatProvider, T value)
        {
            CurrentLogger.Error(formatProvider, value);
        }

        /// <summary>
        /// The callback runs only after the chosen logger's Error check passes, and its return
        /// value becomes the message.
        /// </summary>
        public void Error(LogMessageGenerator messageFunc)
        {
            CurrentLogger.Error(messageFunc);
        }

        /// <summary>
        /// Exception-first Error form, which records a caught failure with a fixed message. In an
        /// API request the entry lands under the rewritten logger name.
        /// </summary>
        public void Error(Exception exception, [Localizable(false)] String message)
        {
            CurrentLogger.Error(exception, message);
        }

        public void Error(Exception exception, [Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Error(exception, message, args);
        }

        public void Error(Exception exception, IFormatProvider formatProvider, [Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Error(exception, formatProvider, message, args);
        }

        public void Error(IFormatProvider formatProvider, [Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Error(formatProvider, message, args);
        }

        public void Error([Localizable(false)] String message)
        {
            CurrentLogger.Error(message);
        }

        public void Error([Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Error(message, args);
        }

        public void Error([Localizable(false)] String message, Exception exception)
        {
            CurrentLogger.Error(message, exception);
        }

        public void Error<TArgument>(IFormatProvider formatProvider, [Localizable(false)] String message, TArgument argument)
        {
            CurrentLogger.Error(formatProvider, message, argument);
        }

        public void Error<TArgument>([Localizable(false)] String message, TArgument argument)
        {
            CurrentLogger.Error(message, argument);
        }

        public void Error<TArgument1, TArgument2>(IFormatProvider formatProvider, [Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2)
        {
            CurrentLogger.Error(formatProvider, message, argument1, argument2);
        }

        public void Error<TArgument1, TArgument2>([Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2)
        {
            CurrentLogger.Error(message, argument1, argument2);
        }

        public void Error<TArgument1, TArgument2, TArgument3>(IFormatProvider formatProvider, [Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2, TArgument3 argument3)
        {
            CurrentLogger.Error(formatProvider, message, argument1, argument2, argument3);
        }

        public void Error<TArgument1, TArgument2, TArgument3>([Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2, TArgument3 argument3)
        {
            CurrentLogger.Error(message, argument1, argument2, argument3);
        }

        /// <summary>
        /// Forwards to NLog's ErrorException; the exception is supplied after the message.
        /// </summary>
        public void ErrorException([Localizable(false)] String message, Exception exception)
        {
            CurrentLogger.ErrorException(message, exception);
        }

        /// <summary>
        /// The Fatal overloads follow the same pattern, forwarding to Logger.Fatal on the logger
        /// selected per call. The API/ordinary split therefore applies to the most severe entries
        /// as well.
        /// </summary>
        public void Fatal(Object value)
        {
            CurrentLogger.Fatal(value);
        }

        public void Fatal(IFormatProvider formatProvider, Object value)
        {
            CurrentLogger.Fatal(formatProvider, value);
        }

        public void Fatal([Localizable(false)] String message, Object arg1, Object arg2)
        {
            CurrentLogger.Fatal(message, arg1, arg2);
        }

        public void Fatal([Localizable(false)] String message, Object arg1, Object arg2, Object arg3)
        {
            CurrentLogger.Fatal(message, arg1, arg2, arg3);
        }

        /// <summary>
        /// The bool pair starts the typed run, again with and without a format provider, so a bool
        /// is not converted to object here.
        /// </summary>
        public void Fatal(IFormatProvider formatProvider, [Localizable(false)] String message, Boolean argument)
        {
            CurrentLogger.Fatal(formatProvider, message, argument);
        }

        public void Fatal([Localizable(false)] String message, Boolean argument)
        {
            CurrentLogger.Fatal(message, argument);
        }

        public void Fatal(IFormatProvider formatProvider, [Localizable(false)] String message, Char argument)
        {
            CurrentLogger.Fatal(formatProvider, message, argument);
        }

        public void Fatal([Localizable(false)] String message, Char argument)
        {
            CurrentLogger.Fatal(message, argument);
        }

        public void Fatal(IFormatProvider formatProvider, [Localizable(false)] String message, Byte argument)
        {
            CurrentLogger.Fatal(formatProvider, message, argument);
        }

        public void Fatal([Localizable(false)] String message, Byte argument)
        {
            CurrentLogger.Fatal(message, argument);
        }

        public void Fatal(IFormatProvider formatProvider, [Localizable(false)] String message, String argument)
        {
            CurrentLogger.Fatal(formatProvider, message, argument);
        }

        public void Fatal([Localizable(false)] String message, String argument)
        {
            CurrentLogger.Fatal(message, argument);
        }

        public void Fatal(IFormatProvider formatProvider, [Localizable(false)] String message, Int32 argument)
        {
            CurrentLogger.Fatal(formatProvider, message, argument);
        }

        public void Fatal([Localizable(false)] String message, Int32 argument)
        {
            CurrentLogger.Fatal(message, argument);
        }

        public void Fatal(IFormatProvider formatProvider, [Localizable(false)] String message, Int64 argument)
        {
            CurrentLogger.Fatal(formatProvider, message, argument);
        }

        public void Fatal([Localizable(false)] String message, Int64 argument)
        {
            CurrentLogger.Fatal(message, argument);
        }

        public void Fatal(IFormatProvider formatProvider, [Localizable(false)] String message, Single argument)
        {
            CurrentLogger.Fatal(formatProvider, message, argument);
        }

        public void Fatal([Localizable(false)] String message, Single argument)
        {
            CurrentLogger.Fatal(message, argument);
        }

        public void Fatal(IFormatProvider formatProvider, [Localizable(false)] String message, Double argument)
        {
            CurrentLogger.Fatal(formatProvider, message, argument);
        }

        public void Fatal([Localizable(false)] String message, Double argument)
        {
            CurrentLogger.Fatal(message, argument);
        }

        public void Fatal(IFormatProvider formatProvider, [Localizable(false)] String message, Decimal argument)
        {
            CurrentLogger.Fatal(formatProvider, message, argument);
        }

        public void Fatal([Localizable(false)] String message, Decimal argument)
        {
            CurrentLogger.Fatal(message, argument);
        }

        public void Fatal(IFormatProvider formatProvider, [Localizable(false)] String message, Object argument)
        {
            CurrentLogger.Fatal(formatProvider, message, argument);
        }

        public void Fatal([Localizable(false)] String message, Object argument)
        {
            CurrentLogger.Fatal(message, argument);
        }

        public void Fatal(IFormatProvider formatProvider, [Localizable(false)] String message, SByte argument)
        {
            CurrentLogger.Fatal(formatProvider, message, argument);
        }

        public void Fatal([Localizable(false)] String message, SByte argument)
        {
            CurrentLogger.Fatal(message, argument);
        }

        public void Fatal(IFormatProvider formatProvider, [Localizable(false)] String message, UInt32 argument)
        {
            CurrentLogger.Fatal(formatProvider, message, argument);
        }

        public void Fatal([Localizable(false)] String message, UInt32 argument)
        {
            CurrentLogger.Fatal(message, argument);
        }

        public void Fatal(IFormatProvider formatProvider, [Localizable(false)] String message, UInt64 argument)
        {
            CurrentLogger.Fatal(formatProvider, message, argument);
        }

        public void Fatal([Localizable(false)] String message, UInt64 argument)
        {
            CurrentLogger.Fatal(message, argument);
        }

        public void Fatal<T>(T value)
        {
            CurrentLogger.Fatal(value);
        }

        public void Fatal<T>(IFormatProvider formatProvider, T value)
        {
            CurrentLogger.Fatal(formatProvider, value);
        }

        /// <summary>
        /// The Fatal generator is handed over unevaluated, with the same lazy behaviour as the
        /// Debug and Error generators.
        /// </summary>
        public void Fatal(LogMessageGenerator messageFunc)
        {
            CurrentLogger.Fatal(messageFunc);
        }

        /// <summary>
        /// Exception-first Fatal form; the exception and message travel unchanged to the chosen
        /// logger.
        /// </summary>
        public void Fatal(Exception exception, [Localizable(false)] String message)
        {
            CurrentLogger.Fatal(exception, message);
        }

        public void Fatal(Exception exception, [Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Fatal(exception, message, args);
        }

        public void Fatal(Exception exception, IFormatProvider formatProvider, [Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Fatal(exception, formatProvider, message, args);
        }

        public void Fatal(IFormatProvider formatProvider, [Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Fatal(formatProvider, message, args);
        }

        public void Fatal([Localizable(false)] String message)
        {
            CurrentLogger.Fatal(message);
        }

        public void Fatal([Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Fatal(message, args);
        }

        public void Fatal([Localizable(false)] String message, Exception exception)
        {
            CurrentLogger.Fatal(message, exception);
        }

        public void Fatal<TArgument>(IFormatProvider formatProvider, [Localizable(false)] String message, TArgument argument)
        {
            CurrentLogger.Fatal(formatProvider, message, argument);
        }

        public void Fatal<TArgument>([Localizable(false)] String message, TArgument argument)
        {
            CurrentLogger.Fatal(message, argument);
        }

        public void Fatal<TArgument1, TArgument2>(IFormatProvider formatProvider, [Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2)
        {
            CurrentLogger.Fatal(formatProvider, message, argument1, argument2);
        }

        public void Fatal<TArgument1, TArgument2>([Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2)
        {
            CurrentLogger.Fatal(message, argument1, argument2);
        }

        public void Fatal<TArgument1, TArgument2, TArgument3>(IFormatProvider formatProvider, [Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2, TArgument3 argument3)
        {
            CurrentLogger.Fatal(formatProvider, message, argument1, argument2, argument3);
        }

        public void Fatal<TArgument1, TArgument2, TArgument3>([Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2, TArgument3 argument3)
        {
            CurrentLogger.Fatal(message, argument1, argument2, argument3);
        }

        /// <summary>
        /// Forwards to NLog's FatalException with message first, exception second.
        /// </summary>
        public void FatalException([Localizable(false)] String message, Exception exception)
        {
            CurrentLogger.FatalException(message, exception);
        }

        /// <summary>
        /// The Info overloads forward to Logger.Info, one NLog overload each, on the logger chosen
        /// by the current request kind.
        /// </summary>
        public void Info(Object value)
        {
            CurrentLogger.Info(value);
        }

        public void Info(IFormatProvider formatProvider, Object value)
        {
            CurrentLogger.Info(formatProvider, value);
        }

        public void Info([Localizable(false)] String message, Object arg1, Object arg2)
        {
            CurrentLogger.Info(message, arg1, arg2);
        }

        public void Info([Localizable(false)] String message, Object arg1, Object arg2, Object arg3)
        {
            CurrentLogger.Info(message, arg1, arg2, arg3);
        }

        public void Info(IFormatProvider formatProvider, [Localizable(false)] String message, Boolean argument)
        {
            CurrentLogger.Info(formatProvider, message, argument);
        }

        public void Info([Localizable(false)] String message, Boolean argument)
        {
            CurrentLogger.Info(message, argument);
        }

        public void Info(IFormatProvider formatProvider, [Localizable(false)] String message, Char argument)
        {
            CurrentLogger.Info(formatProvider, message, argument);
        }

        public void Info([Localizable(false)] String message, Char argument)
        {
            CurrentLogger.Info(message, argument);
        }

        public void Info(IFormatProvider formatProvider, [Localizable(false)] String message, Byte argument)
        {
            CurrentLogger.Info(formatProvider, message, argument);
        }

        public void Info([Localizable(false)] String message, Byte argument)
        {
            CurrentLogger.Info(message, argument);
        }

        public void Info(IFormatProvider formatProvider, [Localizable(false)] String message, String argument)
        {
            CurrentLogger.Info(formatProvider, message, argument);
        }

        public void Info([Localizable(false)] String message, String argument)
        {
            CurrentLogger.Info(message, argument);
        }

        public void Info(IFormatProvider formatProvider, [Localizable(false)] String message, Int32 argument)
        {
            CurrentLogger.Info(formatProvider, message, argument);
        }

        public void Info([Localizable(false)] String message, Int32 argument)
        {
            CurrentLogger.Info(message, argument);
        }

        public void Info(IFormatProvider formatProvider, [Localizable(false)] String message, Int64 argument)
        {
            CurrentLogger.Info(formatProvider, message, argument);
        }

        public void Info([Localizable(false)] String message, Int64 argument)
        {
            CurrentLogger.Info(message, argument);
        }

        public void Info(IFormatProvider formatProvider, [Localizable(false)] String message, Single argument)
        {
            CurrentLogger.Info(formatProvider, message, argument);
        }

        public void Info([Localizable(false)] String message, Single argument)
        {
            CurrentLogger.Info(message, argument);
        }

        /// <summary>
        /// Worked example of the provider pair: Info(CultureInfo.InvariantCulture, "{0}", 1.5)
        /// renders "1.5" whatever the thread's culture, whereas a culture with a comma decimal
        /// separator would give "1,5".
        /// </summary>
        public void Info(IFormatProvider formatProvider, [Localizable(false)] String message, Double argument)
        {
            CurrentLogger.Info(formatProvider, message, argument);
        }

        public void Info([Localizable(false)] String message, Double argument)
        {
            CurrentLogger.Info(message, argument);
        }

        public void Info(IFormatProvider formatProvider, [Localizable(false)] String message, Decimal argument)
        {
            CurrentLogger.Info(formatProvider, message, argument);
        }

        public void Info([Localizable(false)] String message, Decimal argument)
        {
            CurrentLogger.Info(message, argument);
        }

        public void Info(IFormatProvider formatProvider, [Localizable(false)] String message, Object argument)
        {
            CurrentLogger.Info(formatProvider, message, argument);
        }

        public void Info([Localizable(false)] String message, Object argument)
        {
            CurrentLogger.Info(message, argument);
        }

        public void Info(IFormatProvider formatProvider, [Localizable(false)] String message, SByte argument)
        {
            CurrentLogger.Info(formatProvider, message, argument);
        }

        public void Info([Localizable(false)] String message, SByte argument)
        {
            CurrentLogger.Info(message, argument);
        }

        public void Info(IFormatProvider formatProvider, [Localizable(false)] String message, UInt32 argument)
        {
            CurrentLogger.Info(formatProvider, message, argument);
        }

        public void Info([Localizable(false)] String message, UInt32 argument)
        {
            CurrentLogger.Info(message, argument);
        }

        public void Info(IFormatProvider formatProvider, [Localizable(false)] String message, UInt64 argument)
        {
            CurrentLogger.Info(formatProvider, message, argument);
        }

        public void Info([Localizable(false)] String message, UInt64 argument)
        {
            CurrentLogger.Info(message, argument);
        }

        public void Info<T>(T value)
        {
            CurrentLogger.Info(value);
        }

        public void Info<T>(IFormatProvider formatProvider, T value)
        {
            CurrentLogger.Info(formatProvider, value);
        }

        /// <summary>
        /// Info generator, invoked by NLog only when Info is enabled for the chosen logger.
        /// </summary>
        public void Info(LogMessageGenerator messageFunc)
        {
            CurrentLogger.Info(messageFunc);
        }

        public void Info(Exception exception, [Localizable(false)] String message)
        {
            CurrentLogger.Info(exception, message);
        }

        public void Info(Exception exception, [Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Info(exception, message, args);
        }

        public void Info(Exception exception, IFormatProvider formatProvider, [Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Info(exception, formatProvider, message, args);
        }

        public void Info(IFormatProvider formatProvider, [Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Info(formatProvider, message, args);
        }

        /// <summary>
        /// A message with no arguments goes through as is; the adapter does not inspect it.
        /// </summary>
        public void Info([Localizable(false)] String message)
        {
            CurrentLogger.Info(message);
        }

        public void Info([Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Info(message, args);
        }

        public void Info([Localizable(false)] String message, Exception exception)
        {
            CurrentLogger.Info(message, exception);
        }

        public void Info<TArgument>(IFormatProvider formatProvider, [Localizable(false)] String message, TArgument argument)
        {
            CurrentLogger.Info(formatProvider, message, argument);
        }

        public void Info<TArgument>([Localizable(false)] String message, TArgument argument)
        {
            CurrentLogger.Info(message, argument);
        }

        public void Info<TArgument1, TArgument2>(IFormatProvider formatProvider, [Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2)
        {
            CurrentLogger.Info(formatProvider, message, argument1, argument2);
        }

        public void Info<TArgument1, TArgument2>([Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2)
        {
            CurrentLogger.Info(message, argument1, argument2);
        }

        public void Info<TArgument1, TArgument2, TArgument3>(IFormatProvider formatProvider, [Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2, TArgument3 argument3)
        {
            CurrentLogger.Info(formatProvider, message, argument1, argument2, argument3);
        }

        public void Info<TArgument1, TArgument2, TArgument3>([Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2, TArgument3 argument3)
        {
            CurrentLogger.Info(message, argument1, argument2, argument3);
        }

        /// <summary>
        /// Forwards to NLog's InfoException with the exception after the message.
        /// </summary>
        public void InfoException([Localizable(false)] String message, Exception exception)
        {
            CurrentLogger.InfoException(message, exception);
        }

        /// <summary>
        /// Level check with the level passed as a value. Like the IsXEnabled properties, its answer
        /// depends on which logger the current request selects.
        /// </summary>
        public Boolean IsEnabled(LogLevel level)
        {
            return CurrentLogger.IsEnabled(level);
        }

        /// <summary>
        /// The Log overloads take the level as a parameter, so callers can choose severity at run
        /// time. Each passes the level and the remaining arguments unchanged to Logger.Log on the
        /// chosen logger.
        /// </summary>
        public void Log(LogLevel level, Object value)
        {
            CurrentLogger.Log(level, value);
        }

        public void Log(LogLevel level, IFormatProvider formatProvider, Object value)
        {
            CurrentLogger.Log(level, formatProvider, value);
        }

        public void Log(LogLevel level, [Localizable(false)] String message, Object arg1, Object arg2)
        {
            CurrentLogger.Log(level, message, arg1, arg2);
        }

        public void Log(LogLevel level, [Localizable(false)] String message, Object arg1, Object arg2, Object arg3)
        {
            CurrentLogger.Log(level, message, arg1, arg2, arg3);
        }

        public void Log(LogLevel level, IFormatProvider formatProvider, [Localizable(false)] String message, Boolean argument)
        {
            CurrentLogger.Log(level, formatProvider, message, argument);
        }

        public void Log(LogLevel level, [Localizable(false)] String message, Boolean argument)
        {
            CurrentLogger.Log(level, message, argument);
        }

        public void Log(LogLevel level, IFormatProvider formatProvider, [Localizable(false)] String message, Char argument)
        {
            CurrentLogger.Log(level, formatProvider, message, argument);
        }

        public void Log(LogLevel level, [Localizable(false)] String message, Char argument)
        {
            CurrentLogger.Log(level, message, argument);
        }

        public void Log(LogLevel level, IFormatProvider formatProvider, [Localizable(false)] String message, Byte argument)
        {
            CurrentLogger.Log(level, formatProvider, message, argument);
        }

        public void Log(LogLevel level, [Localizable(false)] String message, Byte argument)
        {
            CurrentLogger.Log(level, message, argument);
        }

        public void Log(LogLevel level, IFormatProvider formatProvider, [Localizable(false)] String message, String argument)
        {
            CurrentLogger.Log(level, formatProvider, message, argument);
        }

        public void Log(LogLevel level, [Localizable(false)] String message, String argument)
        {
            CurrentLogger.Log(level, message, argument);
        }

        public void Log(LogLevel level, IFormatProvider formatProvider, [Localizable(false)] String message, Int32 argument)
        {
            CurrentLogger.Log(level, formatProvider, message, argument);
        }

        public void Log(LogLevel level, [Localizable(false)] String message, Int32 argument)
        {
            CurrentLogger.Log(level, message, argument);
        }

        public void Log(LogLevel level, IFormatProvider formatProvider, [Localizable(false)] String message, Int64 argument)
        {
            CurrentLogger.Log(level, formatProvider, message, argument);
        }

        public void Log(LogLevel level, [Localizable(false)] String message, Int64 argument)
        {
            CurrentLogger.Log(level, message, argument);
        }

        public void Log(LogLevel level, IFormatProvider formatProvider, [Localizable(false)] String message, Single argument)
        {
            CurrentLogger.Log(level, formatProvider, message, argument);
        }

        public void Log(LogLevel level, [Localizable(false)] String message, Single argument)
        {
            CurrentLogger.Log(level, message, argument);
        }

        public void Log(LogLevel level, IFormatProvider formatProvider, [Localizable(false)] String message, Double argument)
        {
            CurrentLogger.Log(level, formatProvider, message, argument);
        }

        public void Log(LogLevel level, [Localizable(false)] String message, Double argument)
        {
            CurrentLogger.Log(level, message, argument);
        }

        public void Log(LogLevel level, IFormatProvider formatProvider, [Localizable(false)] String message, Decimal argument)
        {
            CurrentLogger.Log(level, formatProvider, message, argument);
        }

        public void Log(LogLevel level, [Localizable(false)] String message, Decimal argument)
        {
            CurrentLogger.Log(level, message, argument);
        }

        public void Log(LogLevel level, IFormatProvider formatProvider, [Localizable(false)] String message, Object argument)
        {
            CurrentLogger.Log(level, formatProvider, message, argument);
        }

        public void Log(LogLevel level, [Localizable(false)] String message, Object argument)
        {
            CurrentLogger.Log(level, message, argument);
        }

        public void Log(LogLevel level, IFormatProvider formatProvider, [Localizable(false)] String message, SByte argument)
        {
            CurrentLogger.Log(level, formatProvider, message, argument);
        }

        public void Log(LogLevel level, [Localizable(false)] String message, SByte argument)
        {
            CurrentLogger.Log(level, message, argument);
        }

        public void Log(LogLevel level, IFormatProvider formatProvider, [Localizable(false)] String message, UInt32 argument)
        {
            CurrentLogger.Log(level, formatProvider, message, argument);
        }

        public void Log(LogLevel level, [Localizable(false)] String message, UInt32 argument)
        {
            CurrentLogger.Log(level, message, argument);
        }

        public void Log(LogLevel level, IFormatProvider formatProvider, [Localizable(false)] String message, UInt64 argument)
        {
            CurrentLogger.Log(level, formatProvider, message, argument);
        }

        public void Log(LogLevel level, [Localizable(false)] String message, UInt64 argument)
        {
            CurrentLogger.Log(level, message, argument);
        }

        /// <summary>
        /// A prebuilt event carries its own level, message and properties. Only the logger it is
        /// sent to is chosen by this adapter.
        /// </summary>
        public void Log(LogEventInfo logEvent)
        {
            CurrentLogger.Log(logEvent);
        }

        /// <summary>
        /// wrapperType is passed straight through, so NLog receives whichever type the caller names
        /// as the logging wrapper.
        /// </summary>
        public void Log(Type wrapperType, LogEventInfo logEvent)
        {
            CurrentLogger.Log(wrapperType, logEvent);
        }

        public void Log<T>(LogLevel level, T value)
        {
            CurrentLogger.Log(level, value);
        }

        public void Log<T>(LogLevel level, IFormatProvider formatProvider, T value)
        {
            CurrentLogger.Log(level, formatProvider, value);
        }

        /// <summary>
        /// The level-parameter generator is evaluated by NLog only if that level is enabled on the
        /// chosen logger.
        /// </summary>
        public void Log(LogLevel level, LogMessageGenerator messageFunc)
        {
            CurrentLogger.Log(level, messageFunc);
        }

        /// <summary>
        /// Exception plus format arguments, with the level given by the caller; the args array is
        /// forwarded as received.
        /// </summary>
        public void Log(LogLevel level, Exception exception, [Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Log(level, exception, message, args);
        }

        public void Log(LogLevel level, Exception exception, IFormatProvider formatProvider, [Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Log(level, exception, formatProvider, message, args);
        }

        public void Log(LogLevel level, IFormatProvider formatProvider, [Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Log(level, formatProvider, message, args);
        }

        public void Log(LogLevel level, [Localizable(false)] String message)
        {
            CurrentLogger.Log(level, message);
        }

        public void Log(LogLevel level, [Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Log(level, message, args);
        }

        public void Log(LogLevel level, [Localizable(false)] String message, Exception exception)
        {
            CurrentLogger.Log(level, message, exception);
        }

        public void Log<TArgument>(LogLevel level, IFormatProvider formatProvider, [Localizable(false)] String message, TArgument argument)
        {
            CurrentLogger.Log(level, formatProvider, message, argument);
        }

        public void Log<TArgument>(LogLevel level, [Localizable(false)] String message, TArgument argument)
        {
            CurrentLogger.Log(level, message, argument);
        }

        public void Log<TArgument1, TArgument2>(LogLevel level, IFormatProvider formatProvider, [Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2)
        {
            CurrentLogger.Log(level, formatProvider, message, argument1, argument2);
        }

        public void Log<TArgument1, TArgument2>(LogLevel level, [Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2)
        {
            CurrentLogger.Log(level, message, argument1, argument2);
        }

        public void Log<TArgument1, TArgument2, TArgument3>(LogLevel level, IFormatProvider formatProvider, [Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2, TArgument3 argument3)
        {
            CurrentLogger.Log(level, formatProvider, message, argument1, argument2, argument3);
        }

        public void Log<TArgument1, TArgument2, TArgument3>(LogLevel level, [Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2, TArgument3 argument3)
        {
            CurrentLogger.Log(level, message, argument1, argument2, argument3);
        }

        /// <summary>
        /// Forwards to NLog's LogException with the level, the message and then the exception.
        /// </summary>
        public void LogException(LogLevel level, [Localizable(false)] String message, Exception exception)
        {
            CurrentLogger.LogException(level, message, exception);
        }

        /// <summary>
        /// Hands the action to NLog's Swallow on the logger chosen now. Any exception it reports
        /// goes to that logger, even if the action itself runs under a different request context.
        /// </summary>
        public void Swallow(Action action)
        {
            CurrentLogger.Swallow(action);
        }

        /// <summary>
        /// Returns what NLog's Swallow returns for the function; when the function throws, the
        /// caller gets NLog's default for T instead of an exception.
        /// </summary>
        public T Swallow<T>(Func<T> func)
        {
            return CurrentLogger.Swallow(func);
        }

        /// <summary>
        /// Same as the previous overload, but the caller supplies the value returned when the
        /// function fails, so the result does not silently become default(T).
        /// </summary>
        public T Swallow<T>(Func<T> func, T fallback)
        {
            return CurrentLogger.Swallow(func, fallback);
        }

        /// <summary>
        /// The logger is fixed when this is called, not when the task completes, so a later change
        /// of request context does not redirect the report.
        /// </summary>
        public void Swallow(System.Threading.Tasks.Task task)
        {
            CurrentLogger.Swallow(task);
        }

        /// <summary>
        /// Returns NLog's task, which callers await in place of the original task.
        /// </summary>
        public System.Threading.Tasks.Task SwallowAsync(System.Threading.Tasks.Task task)
        {
            return CurrentLogger.SwallowAsync(task);
        }

        /// <summary>
        /// The delegate is passed uninvoked; NLog starts the asynchronous work, and any failure is
        /// reported to the logger chosen at this call.
        /// </summary>
        public System.Threading.Tasks.Task SwallowAsync(Func<System.Threading.Tasks.Task> asyncAction)
        {
            return CurrentLogger.SwallowAsync(asyncAction);
        }

        /// <summary>
        /// Asynchronous counterpart of Swallow&lt;T&gt;(Func&lt;T&gt;): the returned task yields
        /// the function's result, or NLog's default for TResult on failure.
        /// </summary>
        public System.Threading.Tasks.Task<TResult> SwallowAsync<TResult>(Func<System.Threading.Tasks.Task<TResult>> asyncFunc)
        {
            return CurrentLogger.SwallowAsync(asyncFunc);
        }

        /// <summary>
        /// As above, but the returned task yields the caller's fallback value if the asynchronous
        /// function fails.
        /// </summary>
        public System.Threading.Tasks.Task<TResult> SwallowAsync<TResult>(Func<System.Threading.Tasks.Task<TResult>> asyncFunc, TResult fallback)
        {
            return CurrentLogger.SwallowAsync(asyncFunc, fallback);
        }

        /// <summary>
        /// The Trace overloads cover NLog's most verbose level, forwarding to Logger.Trace on the
        /// selected logger.
        /// </summary>
        public void Trace(Object value)
        {
            CurrentLogger.Trace(value);
        }

        public void Trace(IFormatProvider formatProvider, Object value)
        {
            CurrentLogger.Trace(formatProvider, value);
        }

        public void Trace([Localizable(false)] String message, Object arg1, Object arg2)
        {
            CurrentLogger.Trace(message, arg1, arg2);
        }

        public void Trace([Localizable(false)] String message, Object arg1, Object arg2, Object arg3)
        {
            CurrentLogger.Trace(message, arg1, arg2, arg3);
        }

        public void Trace(IFormatProvider formatProvider, [Localizable(false)] String message, Boolean argument)
        {
            CurrentLogger.Trace(formatProvider, message, argument);
        }

        public void Trace([Localizable(false)] String message, Boolean argument)
        {
            CurrentLogger.Trace(message, argument);
        }

        public void Trace(IFormatProvider formatProvider, [Localizable(false)] String message, Char argument)
        {
            CurrentLogger.Trace(formatProvider, message, argument);
        }

        public void Trace([Localizable(false)] String message, Char argument)
        {
            CurrentLogger.Trace(message, argument);
        }

        public void Trace(IFormatProvider formatProvider, [Localizable(false)] String message, Byte argument)
        {
            CurrentLogger.Trace(formatProvider, message, argument);
        }

        public void Trace([Localizable(false)] String message, Byte argument)
        {
            CurrentLogger.Trace(message, argument);
        }

        public void Trace(IFormatProvider formatProvider, [Localizable(false)] String message, String argument)
        {
            CurrentLogger.Trace(formatProvider, message, argument);
        }

        public void Trace([Localizable(false)] String message, String argument)
        {
            CurrentLogger.Trace(message, argument);
        }

        public void Trace(IFormatProvider formatProvider, [Localizable(false)] String message, Int32 argument)
        {
            CurrentLogger.Trace(formatProvider, message, argument);
        }

        public void Trace([Localizable(false)] String message, Int32 argument)
        {
            CurrentLogger.Trace(message, argument);
        }

        public void Trace(IFormatProvider formatProvider, [Localizable(false)] String message, Int64 argument)
        {
            CurrentLogger.Trace(formatProvider, message, argument);
        }

        public void Trace([Localizable(false)] String message, Int64 argument)
        {
            CurrentLogger.Trace(message, argument);
        }

        public void Trace(IFormatProvider formatProvider, [Localizable(false)] String message, Single argument)
        {
            CurrentLogger.Trace(formatProvider, message, argument);
        }

        public void Trace([Localizable(false)] String message, Single argument)
        {
            CurrentLogger.Trace(message, argument);
        }

        public void Trace(IFormatProvider formatProvider, [Localizable(false)] String message, Double argument)
        {
            CurrentLogger.Trace(formatProvider, message, argument);
        }

        public void Trace([Localizable(false)] String message, Double argument)
        {
            CurrentLogger.Trace(message, argument);
        }

        public void Trace(IFormatProvider formatProvider, [Localizable(false)] String message, Decimal argument)
        {
            CurrentLogger.Trace(formatProvider, message, argument);
        }

        public void Trace([Localizable(false)] String message, Decimal argument)
        {
            CurrentLogger.Trace(message, argument);
        }

        public void Trace(IFormatProvider formatProvider, [Localizable(false)] String message, Object argument)
        {
            CurrentLogger.Trace(formatProvider, message, argument);
        }

        public void Trace([Localizable(false)] String message, Object argument)
        {
            CurrentLogger.Trace(message, argument);
        }

        public void Trace(IFormatProvider formatProvider, [Localizable(false)] String message, SByte argument)
        {
            CurrentLogger.Trace(formatProvider, message, argument);
        }

        public void Trace([Localizable(false)] String message, SByte argument)
        {
            CurrentLogger.Trace(message, argument);
        }

        public void Trace(IFormatProvider formatProvider, [Localizable(false)] String message, UInt32 argument)
        {
            CurrentLogger.Trace(formatProvider, message, argument);
        }

        public void Trace([Localizable(false)] String message, UInt32 argument)
        {
            CurrentLogger.Trace(message, argument);
        }

        public void Trace(IFormatProvider formatProvider, [Localizable(false)] String message, UInt64 argument)
        {
            CurrentLogger.Trace(formatProvider, message, argument);
        }

        public void Trace([Localizable(false)] String message, UInt64 argument)
        {
            CurrentLogger.Trace(message, argument);
        }

        public void Trace<T>(T value)
        {
            CurrentLogger.Trace(value);
        }

        public void Trace<T>(IFormatProvider formatProvider, T value)
        {
            CurrentLogger.Trace(formatProvider, value);
        }

        /// <summary>
        /// The Trace generator avoids building messages at the level most often disabled, because
        /// NLog calls it only when Trace is enabled for the chosen logger.
        /// </summary>
        public void Trace(LogMessageGenerator messageFunc)
        {
            CurrentLogger.Trace(messageFunc);
        }

        public void Trace(Exception exception, [Localizable(false)] String message)
        {
            CurrentLogger.Trace(exception, message);
        }

        /// <summary>
        /// Exception with format arguments: the exception is attached separately and args fill the
        /// message placeholders.
        /// </summary>
        public void Trace(Exception exception, [Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Trace(exception, message, args);
        }

        public void Trace(Exception exception, IFormatProvider formatProvider, [Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Trace(exception, formatProvider, message, args);
        }

        public void Trace(IFormatProvider formatProvider, [Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Trace(formatProvider, message, args);
        }

        public void Trace([Localizable(false)] String message)
        {
            CurrentLogger.Trace(message);
        }

        public void Trace([Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Trace(message, args);
        }

        public void Trace([Localizable(false)] String message, Exception exception)
        {
            CurrentLogger.Trace(message, exception);
        }

        public void Trace<TArgument>(IFormatProvider formatProvider, [Localizable(false)] String message, TArgument argument)
        {
            CurrentLogger.Trace(formatProvider, message, argument);
        }

        public void Trace<TArgument>([Localizable(false)] String message, TArgument argument)
        {
            CurrentLogger.Trace(message, argument);
        }

        public void Trace<TArgument1, TArgument2>(IFormatProvider formatProvider, [Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2)
        {
            CurrentLogger.Trace(formatProvider, message, argument1, argument2);
        }

        public void Trace<TArgument1, TArgument2>([Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2)
        {
            CurrentLogger.Trace(message, argument1, argument2);
        }

        public void Trace<TArgument1, TArgument2, TArgument3>(IFormatProvider formatProvider, [Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2, TArgument3 argument3)
        {
            CurrentLogger.Trace(formatProvider, message, argument1, argument2, argument3);
        }

        public void Trace<TArgument1, TArgument2, TArgument3>([Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2, TArgument3 argument3)
        {
            CurrentLogger.Trace(message, argument1, argument2, argument3);
        }

        /// <summary>
        /// Forwards to NLog's TraceException, message first and exception second.
        /// </summary>
        public void TraceException([Localizable(false)] String message, Exception exception)
        {
            CurrentLogger.TraceException(message, exception);
        }

        /// <summary>
        /// The Warn overloads forward to Logger.Warn on the logger picked per call.
        /// </summary>
        public void Warn(Object value)
        {
            CurrentLogger.Warn(value);
        }

        public void Warn(IFormatProvider formatProvider, Object value)
        {
            CurrentLogger.Warn(formatProvider, value);
        }

        public void Warn([Localizable(false)] String message, Object arg1, Object arg2)
        {
            CurrentLogger.Warn(message, arg1, arg2);
        }

        public void Warn([Localizable(false)] String message, Object arg1, Object arg2, Object arg3)
        {
            CurrentLogger.Warn(message, arg1, arg2, arg3);
        }

        public void Warn(IFormatProvider formatProvider, [Localizable(false)] String message, Boolean argument)
        {
            CurrentLogger.Warn(formatProvider, message, argument);
        }

        public void Warn([Localizable(false)] String message, Boolean argument)
        {
            CurrentLogger.Warn(message, argument);
        }

        public void Warn(IFormatProvider formatProvider, [Localizable(false)] String message, Char argument)
        {
            CurrentLogger.Warn(formatProvider, message, argument);
        }

        public void Warn([Localizable(false)] String message, Char argument)
        {
            CurrentLogger.Warn(message, argument);
        }

        public void Warn(IFormatProvider formatProvider, [Localizable(false)] String message, Byte argument)
        {
            CurrentLogger.Warn(formatProvider, message, argument);
        }

        public void Warn([Localizable(false)] String message, Byte argument)
        {
            CurrentLogger.Warn(message, argument);
        }

        public void Warn(IFormatProvider formatProvider, [Localizable(false)] String message, String argument)
        {
            CurrentLogger.Warn(formatProvider, message, argument);
        }

        public void Warn([Localizable(false)] String message, String argument)
        {
            CurrentLogger.Warn(message, argument);
        }

        public void Warn(IFormatProvider formatProvider, [Localizable(false)] String message, Int32 argument)
        {
            CurrentLogger.Warn(formatProvider, message, argument);
        }

        public void Warn([Localizable(false)] String message, Int32 argument)
        {
            CurrentLogger.Warn(message, argument);
        }

        public void Warn(IFormatProvider formatProvider, [Localizable(false)] String message, Int64 argument)
        {
            CurrentLogger.Warn(formatProvider, message, argument);
        }

        public void Warn([Localizable(false)] String message, Int64 argument)
        {
            CurrentLogger.Warn(message, argument);
        }

        public void Warn(IFormatProvider formatProvider, [Localizable(false)] String message, Single argument)
        {
            CurrentLogger.Warn(formatProvider, message, argument);
        }

        public void Warn([Localizable(false)] String message, Single argument)
        {
            CurrentLogger.Warn(message, argument);
        }

        public void Warn(IFormatProvider formatProvider, [Localizable(false)] String message, Double argument)
        {
            CurrentLogger.Warn(formatProvider, message, argument);
        }

        public void Warn([Localizable(false)] String message, Double argument)
        {
            CurrentLogger.Warn(message, argument);
        }

        public void Warn(IFormatProvider formatProvider, [Localizable(false)] String message, Decimal argument)
        {
            CurrentLogger.Warn(formatProvider, message, argument);
        }

        public void Warn([Localizable(false)] String message, Decimal argument)
        {
            CurrentLogger.Warn(message, argument);
        }

        public void Warn(IFormatProvider formatProvider, [Localizable(false)] String message, Object argument)
        {
            CurrentLogger.Warn(formatProvider, message, argument);
        }

        public void Warn([Localizable(false)] String message, Object argument)
        {
            CurrentLogger.Warn(message, argument);
        }

        public void Warn(IFormatProvider formatProvider, [Localizable(false)] String message, SByte argument)
        {
            CurrentLogger.Warn(formatProvider, message, argument);
        }

        public void Warn([Localizable(false)] String message, SByte argument)
        {
            CurrentLogger.Warn(message, argument);
        }

        public void Warn(IFormatProvider formatProvider, [Localizable(false)] String message, UInt32 argument)
        {
            CurrentLogger.Warn(formatProvider, message, argument);
        }

        public void Warn([Localizable(false)] String message, UInt32 argument)
        {
            CurrentLogger.Warn(message, argument);
        }

        public void Warn(IFormatProvider formatProvider, [Localizable(false)] String message, UInt64 argument)
        {
            CurrentLogger.Warn(formatProvider, message, argument);
        }

        public void Warn([Localizable(false)] String message, UInt64 argument)
        {
            CurrentLogger.Warn(message, argument);
        }

        public void Warn<T>(T value)
        {
            CurrentLogger.Warn(value);
        }

        public void Warn<T>(IFormatProvider formatProvider, T value)
        {
            CurrentLogger.Warn(formatProvider, value);
        }

        /// <summary>
        /// The Warn generator is passed uncalled and built only when Warn is enabled on the chosen
        /// logger.
        /// </summary>
        public void Warn(LogMessageGenerator messageFunc)
        {
            CurrentLogger.Warn(messageFunc);
        }

        /// <summary>
        /// Exception-first Warn form; the exception goes into the event separately from the message
        /// text.
        /// </summary>
        public void Warn(Exception exception, [Localizable(false)] String message)
        {
            CurrentLogger.Warn(exception, message);
        }

        public void Warn(Exception exception, [Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Warn(exception, message, args);
        }

        public void Warn(Exception exception, IFormatProvider formatProvider, [Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Warn(exception, formatProvider, message, args);
        }

        public void Warn(IFormatProvider formatProvider, [Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Warn(formatProvider, message, args);
        }

        public void Warn([Localizable(false)] String message)
        {
            CurrentLogger.Warn(message);
        }

        /// <summary>
        /// A variadic Warn call allocates its params array at the call site, and this method
        /// forwards that same array.
        /// </summary>
        public void Warn([Localizable(false)] String message, params Object[] args)
        {
            CurrentLogger.Warn(message, args);
        }

        public void Warn([Localizable(false)] String message, Exception exception)
        {
            CurrentLogger.Warn(message, exception);
        }

        public void Warn<TArgument>(IFormatProvider formatProvider, [Localizable(false)] String message, TArgument argument)
        {
            CurrentLogger.Warn(formatProvider, message, argument);
        }

        public void Warn<TArgument>([Localizable(false)] String message, TArgument argument)
        {
            CurrentLogger.Warn(message, argument);
        }

        public void Warn<TArgument1, TArgument2>(IFormatProvider formatProvider, [Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2)
        {
            CurrentLogger.Warn(formatProvider, message, argument1, argument2);
        }

        public void Warn<TArgument1, TArgument2>([Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2)
        {
            CurrentLogger.Warn(message, argument1, argument2);
        }

        public void Warn<TArgument1, TArgument2, TArgument3>(IFormatProvider formatProvider, [Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2, TArgument3 argument3)
        {
            CurrentLogger.Warn(formatProvider, message, argument1, argument2, argument3);
        }

        public void Warn<TArgument1, TArgument2, TArgument3>([Localizable(false)] String message, TArgument1 argument1, TArgument2 argument2, TArgument3 argument3)
        {
            CurrentLogger.Warn(message, argument1, argument2, argument3);
        }

        /// <summary>
        /// Forwards to NLog's WarnException with the exception after the message, ending the set of
        /// forwarded overloads.
        /// </summary>
        public void WarnException([Localizable(false)] String message, Exception exception)
        {
            CurrentLogger.WarnException(message, exception);
        }
    }
}
