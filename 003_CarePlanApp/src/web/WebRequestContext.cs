/*
 * Tracks per-request state on one static stack, whose top is Current. Constructors push a context,
 * and Cleanup or Pop remove it, so contexts must be cleaned up in reverse order of creation. Each
 * context can hold a database connection and a transaction with a nesting counter.
 * BeginTransaction opens a real transaction only at depth 0. Commit and Rollback act only at depth
 * 1, and EndTransaction rolls back uncommitted work and lowers the depth. SetResponse answers the
 * WebView2 event that the context was built from.
 */
using CarePlanApp.api;
using CarePlanApp.util;
using CarePlanAppAPI.client;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using NLog;
using Request = CarePlanAppAPI.client.Request;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Net;
using NLoggerEx = CarePlanAppCommon.util.NLoggerEx;

namespace CarePlanApp.web {
	public class WebRequestContext {
		/// <summary>
		/// The stack is a single process-wide instance and Stack&lt;T&gt; is not synchronized.
		/// </summary>
		private static Stack<WebRequestContext> stack = new Stack<WebRequestContext>();

		public static WebRequestContext? Current => (stack.Count > 0 ? stack.Peek() : null);

		public WebRequest? Request { get; set; }

		/// <summary>
		/// API呼び出しデータ
		/// </summary>
		public Request APIRequest;

		internal DbConnection? Connection { get; set; }
		private DbTransaction? transaction;
		/// <summary>
		/// Counts nested BeginTransaction calls and shared Duplicate copies. The transaction field
		/// is set only between the outermost begin and its commit or rollback.
		/// </summary>
		private int transactionStackCount = 0;

		internal List<string>? WorkFiles;

		/// <summary>
		/// ブラウザ
		/// </summary>
		public WebView2? WebView { get; set; }

		public static NativeAPI? TestNativeAPI { get; set; } = null;
		/// <summary>
		/// A TestNativeAPI, when set, replaces the one MainForm supplies for this context's
		/// WebView.
		/// </summary>
		public NativeAPI? NativeAPI => TestNativeAPI ?? MainForm.Current.GetNativeAPI(WebView);
		public bool IsAPI => WebView == null ? false : WebView.Name == @"API";

		/// <summary>
		/// Records whether this context is on the stack, so Push can refuse a second push.
		/// </summary>
		private bool _pushed = true;

		private CoreWebView2WebResourceRequestedEventArgs? rawRequestEvent;

		/// <summary>
		/// Constructing a context pushes it, so the new context immediately becomes Current.
		/// </summary>
		public WebRequestContext(WebView2 webView, CoreWebView2WebResourceRequestedEventArgs rawRequestEvent) {
			WebView = webView;
			this.rawRequestEvent = rawRequestEvent;
			Request = new WebRequest(rawRequestEvent);
			stack.Push(this);
		}

		private WebRequestContext() {
			stack.Push(this);
		}

		/// <summary>
		/// WebRequestContextを作成する
		/// </summary>
		public static WebRequestContext Create() {
			return new WebRequestContext();
		}

		/// <summary>
		/// WebRequestContextを作成する
		/// </summary>
		/// <param name="APIRequest">API呼び出しデータ</param>
		/// <returns>作成したWebRequestContext</returns>
		public static WebRequestContext Create(Request APIRequest) {
			return new WebRequestContext() { WebView = MainForm.Current.ApiWebView, APIRequest = APIRequest };
		}

		/// <summary>
		/// When the source is inside a transaction, the copy shares its connection and transaction,
		/// and both counters rise to the same value. For example, 1 becomes 2. The copy's Cleanup
		/// then leaves the connection open, pops itself and brings the source back to 1. Outside a
		/// transaction, the copy opens its own connection when it first needs one.
		/// </summary>
		public WebRequestContext Duplicate(bool push = true) {
			var webRequestContext = WebRequestContext.Create();
			if (!push) {
				// Create has just pushed the new context, so this removes the copy from the stack
				// again.
				stack.Pop(); //自身をpop
				webRequestContext._pushed = false;
			}
			webRequestContext.Request = this.Request;
			webRequestContext.APIRequest = this.APIRequest;
			webRequestContext.rawRequestEvent = this.rawRequestEvent;
			webRequestContext.WebView = this.WebView;
			if (this.transactionStackCount > 0) {
				webRequestContext.Connection = this.Connection;
				webRequestContext.transaction = this.transaction;
				webRequestContext.transactionStackCount = ++this.transactionStackCount;
			}
			return webRequestContext;
		}

		public void Pop() {
			stack.Pop();
			_pushed = false;
		}
		public void Push() {
			if (_pushed) {
				throw new Exception("cannot Push");
			}
			stack.Push(this);
			_pushed = true;
		}

		public void Cleanup(NLog.ILogger log, NLoggerEx.CallerInfo? callerInfo = null) {
			// Only a context outside any transaction closes its connection. Inside one, the
			// connection stays with the parent, whose counter is lowered after the pop.
			if (transactionStackCount == 0 && Connection != null) {
				EndTransaction(log, callerInfo);
				var logEventInfo = new LogEventInfo(LogLevel.Debug, log.Name, @"DB DISCONNECT");
				NLoggerEx.SetCallerInfo(logEventInfo, callerInfo ?? NLoggerEx.GetCallerInfo(log, 0));
				log.Log(typeof(WebRequestContext), logEventInfo);
				Connection.Dispose();
				Connection = null;
			}
			WorkFile.Dispose(this);
			stack.Pop();
			if (transactionStackCount > 0 && Current != null) {
				Current.transactionStackCount--;
			}
		}

		public static DbConnection GetConnection(ILogger log, NLoggerEx.CallerInfo callerInfo) {
			// Callers within the same context reuse one connection. A missing one is opened
			// through DAOUtil, and a context is created first if the stack is empty.
			var connection = Current?.Connection;
			if (connection == null) {
				var logEventInfo = new LogEventInfo(LogLevel.Debug, log.Name, @"DB CONNECT");
				NLoggerEx.SetCallerInfo(logEventInfo, callerInfo);
				log.Log(typeof(WebRequestContext), logEventInfo);
				connection = DAOUtil.GetConnection();
				if (Current == null) {
					Create();
				}
				Current!.Connection = connection;
			}
			return connection;
		}

		public static void BeginTransaction(ILogger log, NLoggerEx.CallerInfo callerInfo) {
			// Throws when no context exists. For example, two nested calls leave the depth at 2
			// with a single database transaction.
			var context = Current ?? throw new Exception("no context");
			if (context.transactionStackCount == 0) {
				Rollback(log, callerInfo);
				var connection = GetConnection(log, callerInfo);
				var logEventInfo = new LogEventInfo(LogLevel.Info, log.Name, @"BEGIN TRANSACTION");
				NLoggerEx.SetCallerInfo(logEventInfo, callerInfo);
				log.Log(typeof(WebRequestContext), logEventInfo);
				context.transaction = connection.BeginTransaction();
			}
			context.transactionStackCount++;
		}

		public static void Commit(ILogger log, NLoggerEx.CallerInfo callerInfo) {
			var context = Current;
			if (context != null) {
				// At deeper levels this does nothing, so only the outermost level commits. Commit
				// does not lower the depth, so EndTransaction must still follow.
				if (context.transactionStackCount == 1 && context.transaction != null) {
					var logEventInfo = new LogEventInfo(LogLevel.Info, log.Name, @"COMMIT TRANSACTION");
					NLoggerEx.SetCallerInfo(logEventInfo, callerInfo);
					log.Log(typeof(WebRequestContext), logEventInfo);
					context.transaction.Commit();
					context.transaction.Dispose();
					context.transaction = null;
				}
			}
		}
		public static void Rollback(ILogger log, NLoggerEx.CallerInfo callerInfo) {
			var context = Current;
			if (context != null) {
				// Like Commit, this acts only at depth 1 while a transaction is open.
				if (context.transactionStackCount == 1 && context.transaction != null) {
					var logEventInfo = new LogEventInfo(LogLevel.Info, log.Name, @"ROLLBACK TRANSACTION");
					NLoggerEx.SetCallerInfo(logEventInfo, callerInfo);
					log.Log(typeof(WebRequestContext), logEventInfo);
					context.transaction.Rollback();
					context.transaction.Dispose();
					context.transaction = null;
				}
			}
		}

		public static void EndTransaction(ILogger log, NLoggerEx.CallerInfo callerInfo) {
			// For example, Begin, work, then EndTransaction without Commit rolls back and leaves
			// depth 0. After a Commit, the transaction is already null and only the depth drops.
			Rollback(log, callerInfo);
			var context = Current;
			if (context != null && context.transactionStackCount > 0) {
				context.transactionStackCount--;
			}
		}

		public void SetResponse(HttpStatusCode StatusCode) {
			// Contexts made by Create have no event to answer, so no response is set for them.
			if (rawRequestEvent == null) {
				return;
			}
			// When the WebView or its CoreWebView2 is missing, Response becomes null. Otherwise
			// the response has no body, the status name as reason phrase and an HTML content type.
			rawRequestEvent.Response = WebView?.CoreWebView2?.Environment?.CreateWebResourceResponse(null, (int)StatusCode, StatusCode.ToString(), "Content-Type: text/html");
		}

		public void SetResponse(Stream Content, HttpStatusCode StatusCode, string Headers) {
			if (rawRequestEvent == null) {
				return;
			}
			rawRequestEvent.Response = WebView?.CoreWebView2?.Environment?.CreateWebResourceResponse(Content, (int)StatusCode, StatusCode.ToString(), Headers);
		}

		public void SetResponse(Stream Content, int StatusCode, string Headers) {
			if (rawRequestEvent == null) {
				return;
			}
			// The reason phrase is the enum name for defined codes, such as "NotFound" for 404,
			// and the digits otherwise, such as "599".
			rawRequestEvent.Response = WebView?.CoreWebView2?.Environment?.CreateWebResourceResponse(Content, StatusCode, ((HttpStatusCode?)StatusCode)?.ToString(), Headers);
		}
	}
}
