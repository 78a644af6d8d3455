/*
 * Turns a decoded Request into a call on CarePlanAppServerImpl. batch_id names a public method
 * that must carry RemoteMethodAttribute, JSON arguments are converted to its parameter types, and
 * a shared WebRequestContext fills the context slot. Before the call, a version check runs as
 * script in the main form's page and is polled until it answers or StopWatchToJs times out. Every
 * failure, including a bad name, a wrong argument count, a version-check error or an exception
 * from the method, becomes a Response with result_code "2", so callers always receive a Response.
 */
using CarePlanApp.web;
using CarePlanAppAPI.client;
using CarePlanAppCommon.batch;
using CarePlanAppCommon.util;
using NLog;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace CarePlanApp.api {
    public class RequestDispatcher {
        Logger log = LogManager.GetCurrentClassLogger();
        CarePlanAppServerImpl carePlanAppServer = new CarePlanAppServerImpl();

        public async Task<Response> ProcessRequest(Request request) {
            WebRequestContext context = WebRequestContext.Create(request);
            Response? response = null;
            try {
                // GetMethod matches the name case-sensitively among public methods; an ambiguous
                // overload makes it throw, which also ends in a failure Response.
                MethodInfo? m = this.carePlanAppServer.GetType().GetMethod(request.batch_id);

                if (m == null || m.GetCustomAttribute<RemoteMethodAttribute>() == null) {
                    throw new Exception("実行メソッドが存在しません。");
                }

                // WebRequestContextのクォータを除いた引数の数が異なるとエラーとする
                ParameterInfo[] parameters = m.GetParameters();

                int webRequestContextCount = 0;

                for (int i = 0; i < parameters.Length; i++) {
                    // Counts by simple type name, so any type named WebRequestContext counts.
                    if (parameters[i].ParameterType.Name == "WebRequestContext") {
                        webRequestContextCount++;
                    }
                }

                // For B0059(DraftDataInfo, WebRequestContext) there are 2 parameters and 1
                // context, so args must hold exactly 1 element; null args counts as 0.
                if (parameters.Length - webRequestContextCount != (request.args?.Length ?? 0)) {
                    throw new ArgumentException("入力情報と実行メソッドの引数の数が一致しません。");
                }

                // メソッドの実行に必要な引数リストを作る。
                object[]? args = null;

                if (parameters.Length > 0) {
                    args = new object[parameters.Length];

                    // NOTE WebRequestContextを除いたパラメータ分だけ変換。
                    for (int i = 0; i < parameters.Length - webRequestContextCount; i++) {
                        // Non-context parameters are taken to come first, each paired with the
                        // argument at the same index.
                        args[i] = ConvertParameter(parameters[i], request.args[i]);
                    }

                    // WebRequestContextはコンテキスト全体で1つだけのインスタンスを共有する。
                    if (webRequestContextCount == 1) {
                        // The context goes into the last slot, so a remote method is expected to
                        // declare it last.
                        args[parameters.Length - 1] = context;
                    }
                }

                string? result = null;

                // One stopwatch covers both polling loops, so their combined time counts against
                // limit_time_of_js.
                StopWatchToJs.Start();

                try {
                    // Each script step is bracketed by Pop and Push on the context, with Push in
                    // finally so it runs even when a step throws.
                    context.Pop();

                    try {
                        // api_version is JSON-serialized, so it enters the script as a quoted,
                        // escaped string literal; a missing version becomes an empty string.
                        await MainForm.Current.ApiNativeAPI.ExecuteScriptAsync(@$"apiVersionCheck({{apiVersion: {JsonSerializer.Serialize(request.api_version ?? string.Empty)}}})");

                        // The result comes back as text, and an unset variable reads as "null";
                        // polling continues until the page sets something else.
                        while (result == null || result.Equals("null")) {
                            // タイムアウトチェック
                            if (!StopWatchToJs.Compare()) {
                                throw new Exception("タイムアウトによりスクリプト実行に失敗しました。");
                            }

                            result = await MainForm.Current.ApiNativeAPI.ExecuteScriptAsync("apiVersionCheckResult");
                        }
                    } finally {
                        context.Push();
                    }

                    // Clearing the page variable and waiting until it reads "null" leaves no stale
                    // answer for the next request's first poll.
                    context.Pop();

                    try {
                        // スクリプト実行成功時、executeCommand実行前にexecuteCommandからの戻り値領域を初期化する。
                        await MainForm.Current.ApiNativeAPI.ExecuteScriptAsync("apiVersionCheckResult = null;");

                        // 戻り値領域が初期化されるまで待ちます。
                        // 実行制限時間を超える場合はタイムアウトとしてエラーにします。
                        while (!(await MainForm.Current.ApiNativeAPI.ExecuteScriptAsync("apiVersionCheckResult")).Equals("null")) {

                            // タイムアウトチェック
                            if (!StopWatchToJs.Compare()) {
                                throw new Exception("タイムアウトによりスクリプト実行に失敗しました。");
                            }
                        }
                    } finally {
                        context.Push();
                    }

                    // エラーが発生していたらここで例外を送出する。
                    try {
                        // Parsing into VersionCheckResultJson only tests the shape: a JSON object
                        // passes and the value is discarded, while a JSON string fails and is read
                        // as the error text.
                        JsonSerializer.Deserialize<VersionCheckResultJson>(result);
                    } catch (Exception) {
                        string errorMessage = JsonSerializer.Deserialize<string>(result) ?? string.Empty;

                        // Only text shaped like ERR-1234-5678 becomes a BatchError, whose code is
                        // looked up in MessageSource; any other text is kept raw.
                        if (Regex.IsMatch(errorMessage, @"^ERR-\d{4}-\d{4}$")) {
                            throw new BatchError(errorMessage);
                        } else {
                            throw new Exception(errorMessage);
                        }
                    }

                    result = null;
                } finally {
                    // Stop also resets, so the next request's limit starts from zero.
                    StopWatchToJs.Stop();
                }

                // バッチ処理実行
                context.Pop();

                try {
                    // MethodInfo.Invoke wraps a synchronous throw in TargetInvocationException;
                    // the general catch unwraps it when the inner exception is a BatchError.
                    object? invokeResult = m.Invoke(this.carePlanAppServer, args);
                    // A null return, as from a method with no return value, is replaced by the
                    // failure Response.
                    if (invokeResult == null) {
                        // E_02. 連携処理で何らか失敗した際は呼び出し元メソッドを確認し、
                        // 連携処理で例外発生した際の戻り値と情報の整合性を図る。
                        invokeResult = Task.FromResult(new Response() {
                            result_code = "2",
                            result_message = "API連携に失敗しました。再度実行してください。"
                        });
                    }
                    // An exception from the awaited task surfaces unwrapped, so a BatchError
                    // thrown asynchronously reaches the BatchError catch directly; a return type
                    // other than Task<Response> fails this cast and lands in the general catch.
                    response = await (Task<Response>)invokeResult;
                } finally {
                    context.Push();
                }

            } catch (BatchError ex) {
                // バッチ処理での例外の場合。
                MessageSource.ErrorMessage? errorMessage = MessageSource.GetErrorMessage(ex.Code);
                // Main and sub message are joined by a space; an unknown code leaves both empty,
                // giving a single space.
                response = new Response() {
                    result_code = "2",
                    result_message = $"{errorMessage?.メインメッセージ} {errorMessage?.サブメッセージ}"
                };
                this.log.Error(ex.ErrorMessage);

            } catch (Exception ex) {
                // バッチ処理外の場合。
                response = new Response() {
                    result_code = "2",
                    result_message = $"API連携に失敗しました。再度実行してください。 {ex.Message}"
                };

                if (ex.InnerException is BatchError batchError) {
                    // バッチ処理で発生したinner exceptionの場合。
                    MessageSource.ErrorMessage? errorMessage = MessageSource.GetErrorMessage(batchError.Code);
                    response.result_message = $"{errorMessage?.メインメッセージ} {errorMessage?.サブメッセージ}";
                    this.log.Error(batchError.ErrorMessage);
                } else {
                    // それ以外の例外の場合。
                    this.log.Error(ex);
                }

            } finally {
                // Runs on every path, after the response has been chosen.
                context.Cleanup(this.log);
            }

            // 処理結果。
            return response;
        }

        static object? ConvertParameter(ParameterInfo parameterInfo, object? targetParam) {
            return ConvertParameter(parameterInfo, parameterInfo.ParameterType, targetParam);
        }

        /// <summary>
        /// Only DataContract-attributed types are converted: the argument's ToString text is parsed
        /// as JSON into that type and null stays null; any other type throws ArgumentException,
        /// which becomes a failure Response.
        /// </summary>
        static object? ConvertParameter(ParameterInfo parameterInfo, Type? type, object? targetParam) {
            // 型をDataContractアトリビュートで判定する。
            if (type != null && type.GetCustomAttribute(typeof(System.Runtime.Serialization.DataContractAttribute)) != null) {
                if (targetParam == null) {
                    return null;
                }
                return JsonSerializer.Deserialize(targetParam.ToString() ?? string.Empty, type);
            } else {
                // 入力情報の型がサポートしていない場合。
                throw new ArgumentException($"入力情報の型がサポートされていません。 {parameterInfo.Name}");
            }
        }

        /// <summary>
        /// Used only to test whether the version-check result is a JSON object; its property values
        /// are never read here.
        /// </summary>
        class VersionCheckResultJson {
            public string version_check_result { get; set; } = string.Empty;

            public string main_message { get; set; } = string.Empty;

            public string sub_message { get; set; } = string.Empty;
        }

    }
}
