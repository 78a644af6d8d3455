/*
 * Its Path is prefixed to each mapped method path of the class.
 */
using System;

namespace CarePlanApp.web {
	public class ControllerAttribute : Attribute {
		public string Path { get; private set; } = string.Empty;
	}
}
