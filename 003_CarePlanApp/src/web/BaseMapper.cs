/*
 * Base class for data-access classes. GetConnection returns the connection held by the current
 * WebRequestContext and opens one only when it has none, so all callers within one context share
 * it. The transaction helpers forward to WebRequestContext.
 */
using CarePlanApp.util;
using NLog;
using System.Data.Common;
using NLoggerEx = CarePlanAppCommon.util.NLoggerEx;

namespace CarePlanApp.web {

	public class BaseMapper {

		protected NLog.ILogger log;

		protected BaseMapper() {
			log = NLogAdapter.GetLogger(this.GetType());
		}

		protected DbConnection GetConnection() {
			return WebRequestContext.GetConnection(this.log, NLoggerEx.GetCallerInfo(log, 1));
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
