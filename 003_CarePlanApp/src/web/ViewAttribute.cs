/*
 * Names the default view of a controller class, read by BaseController.GetDefaultView.
 */
using System;

namespace CarePlanApp.web {
	public class ViewAttribute: Attribute {
		public string ViewName { get; set; }

		public ViewAttribute(string viewName) {
			ViewName = viewName;
		}
	}
}
