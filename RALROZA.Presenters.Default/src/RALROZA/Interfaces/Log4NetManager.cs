/*
 * Exposes one log4net logger through ILogManager as a lazily created singleton. Only the Init
 * overloads that take a SettingsTarget work. They get or create a repository named after the
 * logger, attach a size-rolling file appender that keeps INFO and above, and store the target and
 * platform that later gate output. Logging and Is…Enabled members throw ApplicationException until
 * Init has run, except that Info calls on Android under Ralroza3 return first. Debug calls write
 * only under Ralroza2. The logger and the initialised flag are static, while archive count, target
 * and platform live on the single instance.
 */
using System;
using log4net;
using log4net.Core;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Filter;
using log4net.Repository;
using System.Linq;
using RALROZA.Common;
using RALROZA.Utility.Enums;

namespace RALROZA.Interfaces
{
	public class Log4NetManager : ILogManager
	{
		#region Singleton Pattern Members

		private static bool _initialized = false;
		private static ILog _log4netLogger = null;
		private static readonly object synclock = new object();
		private static Log4NetManager _self = null;
		/// <summary>
		/// Used as the backup count when the five-argument Init is called directly; the
		/// six-argument overload overwrites it first.
		/// </summary>
		private int archiveFileCount = 3;
		private SettingsTarget settingsTarget;
		private Platform platform;

		private Log4NetManager()
		{ }

		/// <summary>
		/// The instance is created on first access with double-checked locking, but it cannot log
		/// until an Init overload with a SettingsTarget has run.
		/// </summary>
		public static ILogManager Instance
		{
			get
			{
				if (_self == null)
				{
					lock (synclock)
					{
						if (_self == null)
						{
							_self = new Log4NetManager();
						}
					}
				}
				return _self;
			}
		}
		#endregion

		#region ILogManager Members

		/// <summary>
		/// Both overloads without a SettingsTarget throw on every call.
		/// </summary>
		public void Init(string loggerName, string loggerLocation, int archiveFileCount, string header = null)
		{
			throw new Exception("DO NOT USE INIT WITHOUT SETTINGS TARGET");
		}

		public void Init(string loggerName, string loggerLocation, string header = null)
		{
			throw new Exception("DO NOT USE INIT WITHOUT SETTINGS TARGET");
		}

		public void Init(string loggerName, string loggerLocation, int archiveFileCount, SettingsTarget settingsTarget, string header = null, Platform platform = default)
		{
			this.archiveFileCount = archiveFileCount;
			Init(loggerName, loggerLocation, settingsTarget, header, platform);
		}

		public void Init(string loggerName, string loggerLocation, SettingsTarget settingsTarget, string header = null, Platform platform = default)
		{
			ILoggerRepository repository;
			// An existing repository of this name is reused, since log4net's CreateRepository
			// fails for a name already in use.
			if (LogManager.GetAllRepositories().Any(x => x.Name == loggerName))
			{
				repository = LogManager.GetRepository(loggerName);
			}
			else
			{
				repository = LogManager.CreateRepository(loggerName);
			}

			this.settingsTarget = settingsTarget;
			this.platform = platform;

			// BasicConfigurator adds a console appender with a default layout to the repository's
			// root, so every level goes to the console, while the file appender below keeps only
			// INFO and above.
			BasicConfigurator.Configure(repository);

			// Logger and repository share one name; this static logger serves every call on the
			// singleton.
			_log4netLogger = LogManager.GetLogger(loggerName, loggerName);

			GlobalContext.Properties["NDC"] = "main";

			var consoleAppender = new ConsoleAppender();
			var fileAppender = new RollingFileAppender();
			fileAppender.Name = "MainLog";
			fileAppender.File = loggerLocation;
			fileAppender.AppendToFile = true;
			// The file rolls when it passes 1000KB and keeps archiveFileCount backups; with the
			// default 3, there is the live file plus up to three rolled ones.
			fileAppender.RollingStyle = RollingFileAppender.RollingMode.Size;
			fileAppender.MaximumFileSize = "1000KB";
			fileAppender.MaxSizeRollBackups = archiveFileCount;

			// Each line holds the date, the thread, the level padded to five characters, the
			// logger name, the nested context and the message.
			var layout = new PatternLayout("%d [%t] %-5p %c [%x] - %m%n");
			if (!string.IsNullOrWhiteSpace(header)) {
				// The header is written at the top of each log file the appender opens.
				layout.Header = header;
			}
			layout.ActivateOptions();

			fileAppender.Layout = layout;

			// Only log at least INFO messages
			var filter = new LevelRangeFilter();
			filter.LevelMin = Level.Info;
			// With only LevelMin set, DEBUG events are kept out of the file, so Debug output
			// allowed under Ralroza2 reaches only the console.
			fileAppender.AddFilter(filter);

			// An exception while opening the log file is ignored; the appender is still attached
			// and Init still marks the manager as initialised.
			try
			{
				fileAppender.ActivateOptions();
			}
			catch (Exception) { }

			//Add the file appender to all other loggers
			foreach (var log in LogManager.GetCurrentLoggers(loggerName))
			{
				var l = log.Logger as log4net.Repository.Hierarchy.Logger;
				l.AddAppender(fileAppender);
				l.Repository.Configured = true;
			}

			// Set last, so the logging members pass their check only once a full Init has
			// finished.
			_initialized = true;
		}

		public void KillLogger()
		{
			// LogManager.Shutdown closes appenders in every log4net repository, not only this one;
			// _initialized stays true afterwards.
			LogManager.Shutdown();
		}

		public bool IsDebugEnabled
		{
			get
			{
				// Each property fails with ApplicationException before Init instead of
				// dereferencing the null static logger.
				if (!_initialized)
					OnNotInitialized();

				return _log4netLogger.IsDebugEnabled;
			}
		}

		public bool IsErrorEnabled
		{
			get
			{
				if (!_initialized)
					OnNotInitialized();

				return _log4netLogger.IsErrorEnabled;
			}
		}

		public bool IsFatalEnabled
		{
			get
			{
				if (!_initialized)
					OnNotInitialized();

				return _log4netLogger.IsFatalEnabled;
			}
		}

		public bool IsInfoEnabled
		{
			get
			{
				if (!_initialized)
					OnNotInitialized();

				return _log4netLogger.IsInfoEnabled;
			}
		}

		public bool IsWarnEnabled
		{
			get
			{
				if (!_initialized)
					OnNotInitialized();

				return _log4netLogger.IsWarnEnabled;
			}
		}

		public void Debug(object message)
		{
			if (!_initialized)
				OnNotInitialized();

			// Debug output is written only for Ralroza2 and dropped for other targets. The
			// initialisation check runs first, so an uninitialised manager throws even where
			// nothing would be written.
			if (settingsTarget == SettingsTarget.Ralroza2)
			{
				_log4netLogger.Debug(message);
			}
		}

		public void Debug(object message, Exception exception)
		{
			if (!_initialized)
				OnNotInitialized();

			if (settingsTarget == SettingsTarget.Ralroza2)
			{
				_log4netLogger.Debug(message, exception);
			}
		}

		public void DebugFormat(IFormatProvider provider, string format, params object[] args)
		{
			if (!_initialized)
				OnNotInitialized();

			if (settingsTarget == SettingsTarget.Ralroza2)
			{
				_log4netLogger.DebugFormat(provider, format, args);
			}
		}

		public void DebugFormat(string format, params object[] args)
		{
			if (!_initialized)
				OnNotInitialized();

			if (settingsTarget == SettingsTarget.Ralroza2)
			{
				_log4netLogger.DebugFormat(format, args);
			}
		}

		public void DebugFormat(string format, object arg0)
		{
			if (!_initialized)
				OnNotInitialized();

			if (settingsTarget == SettingsTarget.Ralroza2)
			{
				_log4netLogger.DebugFormat(format, arg0);
			}
		}

		public void Error(object message)
		{
			if (!_initialized)
				OnNotInitialized();

			// Error, Fatal and Warn calls have no target or platform gate; they reach the logger
			// whenever Init has run.
			_log4netLogger.Error(message);
		}

		public void Error(object message, Exception exception)
		{
			if (!_initialized)
				OnNotInitialized();

			_log4netLogger.Error(message, exception);
		}

		public void ErrorFormat(IFormatProvider provider, string format, params object[] args)
		{
			if (!_initialized)
				OnNotInitialized();

			_log4netLogger.ErrorFormat(provider, format, args);
		}

		public void ErrorFormat(string format, params object[] args)
		{
			if (!_initialized)
				OnNotInitialized();

			_log4netLogger.ErrorFormat(format, args);
		}

		public void ErrorFormat(string format, object arg0)
		{
			if (!_initialized)
				OnNotInitialized();

			_log4netLogger.ErrorFormat(format, arg0);
		}

		public void Fatal(object message)
		{
			if (!_initialized)
				OnNotInitialized();

			_log4netLogger.Fatal(message);
		}

		public void Fatal(object message, Exception exception)
		{
			if (!_initialized)
				OnNotInitialized();

			_log4netLogger.Fatal(message, exception);
		}

		public void FatalFormat(IFormatProvider provider, string format, params object[] args)
		{
			if (!_initialized)
				OnNotInitialized();

			_log4netLogger.FatalFormat(provider, format, args);
		}

		public void FatalFormat(string format, params object[] args)
		{
			if (!_initialized)
				OnNotInitialized();

			_log4netLogger.FatalFormat(format, args);
		}

		public void FatalFormat(string format, object arg0)
		{
			if (!_initialized)
				OnNotInitialized();

			_log4netLogger.FatalFormat(format, arg0);
		}

		public void Info(object message)
		{
			// On Android under Ralroza3, every Info overload returns before the initialisation
			// check, so it neither writes nor throws, even before Init.
			if (platform == Platform.Android && settingsTarget == SettingsTarget.Ralroza3)
				return;
			
			if (!_initialized)
				OnNotInitialized();

			_log4netLogger.Info(message);
		}

		public void Info(object message, Exception exception)
		{
			if (platform == Platform.Android && settingsTarget == SettingsTarget.Ralroza3)
				return;
			
			if (!_initialized)
				OnNotInitialized();

			_log4netLogger.Info(message, exception);
		}

		public void InfoFormat(IFormatProvider provider, string format, params object[] args)
		{
			if (platform == Platform.Android && settingsTarget == SettingsTarget.Ralroza3)
				return;
			
			if (!_initialized)
				OnNotInitialized();

			_log4netLogger.InfoFormat(provider, format, args);
		}

		public void InfoFormat(string format, params object[] args)
		{
			if (platform == Platform.Android && settingsTarget == SettingsTarget.Ralroza3)
				return;
			
			if (!_initialized)
				OnNotInitialized();

			_log4netLogger.InfoFormat(format, args);
		}

		public void InfoFormat(string format, object arg0)
		{
			if (platform == Platform.Android && settingsTarget == SettingsTarget.Ralroza3)
				return;
			
			if (!_initialized)
				OnNotInitialized();

			_log4netLogger.InfoFormat(format, arg0);
		}

		public void Warn(object message)
		{
			if (!_initialized)
				OnNotInitialized();

			_log4netLogger.Warn(message);
		}

		public void Warn(object message, Exception exception)
		{
			if (!_initialized)
				OnNotInitialized();

			_log4netLogger.Warn(message, exception);
		}

		public void WarnFormat(IFormatProvider provider, string format, params object[] args)
		{
			if (!_initialized)
				OnNotInitialized();

			_log4netLogger.WarnFormat(provider, format, args);
		}

		public void WarnFormat(string format, params object[] args)
		{
			if (!_initialized)
				OnNotInitialized();

			_log4netLogger.WarnFormat(format, args);
		}

		public void WarnFormat(string format, object arg0)
		{
			if (!_initialized)
				OnNotInitialized();

			_log4netLogger.WarnFormat(format, arg0);
		}
		#endregion

		private void OnNotInitialized()
		{
			// Every guarded member calls this, so a missing Init surfaces as an
			// ApplicationException at the first log call.
			throw new ApplicationException("ILogManager not initialized");
		}
	}
}
