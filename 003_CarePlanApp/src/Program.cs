/*
 * Starts the desktop client. It builds the display name used as the message box caption, loads the
 * NLog settings embedded in the assembly, and then lets only one instance run by using a
 * machine-wide named mutex. The instance that holds the mutex first runs the database version
 * check and patch inside a temporary WebRequestContext. It then shows MainForm, and a LocalServer
 * lives for the whole run of the form. Errors are logged when a logger exists and are shown in a
 * message box.
 */
using CarePlanApp;
using CarePlanApp.api;
using CarePlanApp.util;
using NLog;
using NLog.Config;
using NLog.Layouts;
using System.Diagnostics;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml;
using NLoggerEx = CarePlanAppCommon.util.NLoggerEx;

namespace CarePlanApp {

	static class Program {

		public static string ApplicationName { get; private set; } = @"ケアプランデータ連携システム";
		public static string ApplicationSubName { get; private set; } = @"連携クライアントアプリ";

		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static void Main() {
			Logger? log = null;
			try {
				if (!Environment.Is64BitProcess) {
					ApplicationName += "(32bit)";
				}
				var version = Assembly.GetExecutingAssembly().GetName().Version;
				var versionStr = version?.ToString(3);
				ApplicationName = ApplicationName + " Ver" + versionStr;
				ApplicationSubName = ApplicationSubName + "(Ver" + versionStr + ")";

				var assembly = Assembly.GetExecutingAssembly();
				// Takes the first embedded resource whose name ends in nlog.config, ignoring case.
				// The empty-string fallback and the empty MemoryStream keep null out of the
				// following calls.
				string nlogResourceName = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(@"nlog.config", StringComparison.CurrentCultureIgnoreCase)) ?? string.Empty;
				using (Stream? stream = assembly.GetManifestResourceStream(nlogResourceName)) {
					using (XmlReader xmlReader = XmlReader.Create(stream ?? new MemoryStream())) {
						LogManager.Configuration = new XmlLoggingConfiguration(xmlReader);
					}
				}
				// These variables are set after the configuration is loaded, so layouts inside it
				// can refer to them. LOG_FILENAME is the executable name without its extension, or
				// empty when the main module is unknown.
				LogManager.Configuration.Variables["LOG_PATH"] = CarePlanAppCommon.Config.LogPath;
				LogManager.Configuration.Variables["LOG_FILENAME"] = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule?.FileName) ?? "";
				log = LogManager.GetCurrentClassLogger();
				log.Info("SOFT START");
				try {
					// 多重起動防止処理
					MutexSecurity mutexSecurity = new MutexSecurity();
					// Grants the Everyone SID synchronize and modify rights, so instances started
					// under other accounts can still open the mutex and see that it is held.
					mutexSecurity.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.Synchronize | MutexRights.Modify, AccessControlType.Allow));
					// Held until the program ends, so the lock lasts as long as the main form.
					using var mutex = MutexAcl.Create(false, @"Global\CarePlanApp", out bool mutexWasCreated, mutexSecurity);
					bool hasLock = false;
					try {
						// A zero timeout makes this a non-blocking test. A false result means
						// another process holds the mutex.
						hasLock = mutex.WaitOne(0, false);
					} catch (AbandonedMutexException) {
						// 異常終了等で解放されなかった排他ロックをここで取得する
						hasLock = true;
					}
					if (!hasLock) {
						log.Info("多重起動できません。");
						MessageBox.Show("多重起動できません。", ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
					} else {
						// データベースファイル一覧を読み込み、パッチを適用する
						var context = web.WebRequestContext.Create();
						try {
							DAOUtil.VersionCheckAndPatch();
						} finally {
							context.Cleanup(log, NLoggerEx.GetCallerInfo(log, 0));
						}

						ApplicationConfiguration.Initialize();
						Application.UseWaitCursor = true;
						LocalServer localServer = new LocalServer();
						try {
							Application.Run(new MainForm());
						} finally {
							localServer.Dispose();
						}
					}
				} catch (Exception e) {
					log.Error(e);
					MessageBox.Show(e.Message, ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				log.Info("SOFT END");
			} catch (Exception e) {
				log?.Error(e);
				MessageBox.Show(e.Message, ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
