using System;
using RALROZA.Utility.Enums;

namespace RALROZA.Common
{
	/// <summary>
	/// The application's logger: set up once, then written to from anywhere through Service.Log.
	/// Debug messages are kept only for a development target; Init opens the log file.
	/// </summary>
	public interface ILogManager
	{
		void Init(string loggerName, string loggerLocation, int archiveFileCount, SettingsTarget settingsTarget, string header = null, Platform platform = default);

		void Init(string loggerName, string loggerLocation, SettingsTarget settingsTarget, string header = null, Platform platform = default);

		void KillLogger();

		void Debug(object message);

		void Debug(object message, Exception exception);

		void DebugFormat(string format, params object[] args);

		void DebugFormat(string format, object arg0);

		void Error(object message);

		void Error(object message, Exception exception);

		void ErrorFormat(string format, params object[] args);

		void ErrorFormat(string format, object arg0);

		void Fatal(object message);

		void Fatal(object message, Exception exception);

		void FatalFormat(string format, params object[] args);

		void FatalFormat(string format, object arg0);

		void Info(object message);

		void Info(object message, Exception exception);

		void InfoFormat(string format, params object[] args);

		void InfoFormat(string format, object arg0);

		void Warn(object message);

		void Warn(object message, Exception exception);

		void WarnFormat(string format, params object[] args);

		void WarnFormat(string format, object arg0);
	}
}
