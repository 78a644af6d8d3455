/*
 * Lets a mapped method run when no user is logged in.
 */
using System;

namespace CarePlanApp.web {
	public class ShowLoginAttribute : Attribute{
	}
}
