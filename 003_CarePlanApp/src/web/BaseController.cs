/*
 * Routes request paths to controller methods by reflection. A static scan registers every public
 * method that carries RequestMappingAttribute in a BaseController subclass marked with
 * ControllerAttribute. InvokeRequest looks up a path, creates a fresh controller, checks the login
 * rule, binds the parameters and calls the method. Instances also get a logger named after their
 * concrete type, plus transaction helpers that forward to the current WebRequestContext.
 */
using CarePlanApp.util;
using NLog;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using NLoggerEx = CarePlanAppCommon.util.NLoggerEx;

namespace CarePlanApp.web {
	public class BaseController {

		private class MappedMethodInfo {
			public Type Type { get; }
			public MethodInfo MethodInfo { get; }
			public MappedMethodInfo(Type type, MethodInfo methodInfo) {
				Type = type;
				MethodInfo = methodInfo;
			}
		}

		private static Dictionary<string, MappedMethodInfo> requestMappingMap = new();

		/// <summary>
		/// Runs once before the type is first used. A duplicate path throws here, and any later use
		/// of BaseController then fails with TypeInitializationException.
		/// </summary>
		static BaseController() {
			var types = Assembly.GetExecutingAssembly().GetTypes().Where(t => t.IsSubclassOf(typeof(BaseController)));
			foreach (var type in types) {
				var classAttribute = (ControllerAttribute?)type.GetCustomAttribute(typeof(ControllerAttribute));
				if (classAttribute == null) {
					continue;
				}
				foreach (var method in type.GetMethods()) {
					var methodAttribute = (RequestMappingAttribute?)method.GetCustomAttribute(typeof(RequestMappingAttribute));
					if (methodAttribute == null) {
						continue;
					}
					// For example, a class path "/care" and a method path "list" combine to
					// "/care/list". An empty class path gives "/list".
					var b = new StringBuilder(classAttribute.Path);
					b.PathCombine(methodAttribute.Path);
					if (!BaseController.requestMappingMap.TryAdd(b.ToString(), new MappedMethodInfo(type, method))) {
						throw new Exception(@"already assigned. type=" + type.FullName + @" path=" + methodAttribute.Path);
					}
				}
			}
		}

		public static WebResult? InvokeRequest(string path, WebRequest request) {
			// The lookup is exact and case-sensitive. Null means no method is mapped to the path.
			if (!requestMappingMap.TryGetValue(path, out var mappedMethodInfo)) {
				return null;
			}
			return InvokeRequest(request, mappedMethodInfo.Type, mappedMethodInfo.MethodInfo);
		}

		protected static WebResult InvokeRequest(WebRequest request, Type controllerType, MethodInfo methodInfo) {
			// A new instance per call keeps controller fields from being shared between requests.
			// It needs a public parameterless constructor.
			var instance = (BaseController?)Activator.CreateInstance(controllerType);
			if (instance == null) {
				throw new Exception(@"cannot instantiate controller. type=" + controllerType.FullName);
			}
			// Without a current user, only methods marked ShowLogin run. Every other method gets a
			// Forbidden result and is not invoked.
			if (UserInfo.Current == null && methodInfo.GetCustomAttribute(typeof(ShowLoginAttribute)) == null) {
				return new WebResult(instance, HttpStatusCode.Forbidden);
			}
			var paramInfo = methodInfo.GetParameters();
			object?[] p = new object[paramInfo.Length];
			// Each parameter must be of type WebRequest. Any other type throws before the method
			// is invoked, and a method with no parameters gets an empty array.
			for (int i = 0; i < p.Length; i++) {
				Type type = paramInfo[i].ParameterType;
				if (type == typeof(WebRequest)) {
					p[i] = request;
				} else {
					throw new Exception(@"not support. type=" + type.FullName);
				}
			}
			try {
				return new WebResult(instance, methodInfo.Invoke(instance, p));
			} catch (TargetInvocationException e) {
				// Rethrows the method's own exception with its original stack trace instead of the
				// reflection wrapper.
				ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
				throw;
			}
		}

		public static string? GetDefaultView(string path) {
			if (!requestMappingMap.TryGetValue(path, out var mappedMethodInfo)) {
				return null;
			}
			// The view comes from ViewAttribute on the class that declares the method, not on the
			// method itself. Null is returned when that class has no ViewAttribute.
			return ((ViewAttribute?)mappedMethodInfo.MethodInfo.DeclaringType?.GetCustomAttribute(typeof(ViewAttribute)))?.ViewName;
		}

		protected NLog.ILogger log;

		protected BaseController() {
			log = NLogAdapter.GetLogger(this.GetType());
		}

		protected void ScreenChangeLog(string screen_id) {
			var ei = new LogEventInfo(LogLevel.Debug, this.log.Name, @"SCREEN CHANGE_" + screen_id);
			NLoggerEx.SetCallerInfo(ei, NLoggerEx.GetCallerInfo(this.log, 1));
			this.log.Log(this.GetType(), ei);
		}

		protected void BeginTransaction() {
			WebRequestContext.BeginTransaction(this.log, NLoggerEx.GetCallerInfo(log, 1));
		}

		protected void EndTransaction() {
			WebRequestContext.EndTransaction(this.log, NLoggerEx.GetCallerInfo(log, 1));
		}

		protected void Commit() {
			WebRequestContext.Commit(this.log, NLoggerEx.GetCallerInfo(log, 1));
		}

		protected void Rollback() {
			WebRequestContext.Rollback(this.log, NLoggerEx.GetCallerInfo(log, 1));
		}
	}
}
