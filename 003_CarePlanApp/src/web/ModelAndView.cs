/*
 * Holds the result of a request: a view name, named model values and an optional exception. A null
 * view name means the default view, while ViewName then reads as empty.
 */
using CarePlanApp.util;
using CarePlanAppCommon.batch;
using System.Diagnostics;

namespace CarePlanApp.web {
	public class ModelAndView {
		private string? viewName;
		public string ViewName {
			get {
				return this.viewName ?? string.Empty;
			}
			private set {
				this.viewName = value;
			}
		}
		public bool IsDefaultView {
			get {
				return viewName == null;
			}
		}
		public Exception? Exception { get; private set; }

		public Dictionary<string, object> Model { get; } = new();

		public ModelAndView() {
		}

		public ModelAndView(string viewName) {
			this.ViewName = viewName;
		}

		public void addObject(object attributeValue) {
			var className = attributeValue.GetType().Name;
			// The key is the class name with a lowercased first letter, so a UserInfo object is
			// stored as "userInfo". Adding the same key again throws.
			Model.Add(char.ToLower(className[0]) + className.Substring(1), attributeValue);
		}

		public void addObject(string attributeName, object attributeValue) {
			Model.Add(attributeName, attributeValue);
		}

		public void setException(Exception exception, string? errorCode = null) {
			// For example, setException(ioError, "E01") logs the IOException and stores a new
			// BatchError("E01"). A BatchError whose Code is already "E01" is stored unlogged and
			// unchanged.
			if (exception is not BatchError se || se.Code != errorCode) {
				NLogAdapter.GetLogger(new StackFrame(1).GetMethod()?.DeclaringType?.FullName ?? string.Empty)
					.Error(exception);
				if (!string.IsNullOrEmpty(errorCode)) {
					exception = new BatchError(errorCode);
				}
			}
			Exception = exception;
		}
	}
}
