using log4net;
using RALROZA.Common;

namespace RALROZA.Interfaces
{
	/// <summary>
	/// Provides standard programmatic interfaces to logging.
	/// </summary>
	public static class Service
	{
		private static ILogManager log4netLogger;

		/// <summary>
		/// Called by application once to 'wire' logger up.
		/// </summary>
		public static ILogManager Log
		{
			get { return log4netLogger;}
			set { log4netLogger = value; }
		}

	}
}
