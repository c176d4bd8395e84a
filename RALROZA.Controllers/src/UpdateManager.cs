/*
 * Decides whether a newer build is published by downloading a versions XML document and comparing
 * dotted version numbers. The constructor fixes the source URL, brand and platform. CheckVersion
 * reads the block for that brand and platform, sets CurrentDownloadPath and returns a pair: Item1
 * means the running version is older than the listed current one, and Item2 means it is older than
 * the listed minimum.
 */
using System;
using System.Linq;
using System.Xml;
using static RALROZA.Interfaces.Service;
using System.Net;
using RALROZA.Utility.Enums;
using static RALROZA.Utility.Enums.NetworkStatus;
using RALROZA.Common;

namespace RALROZA.Controllers
{
	public class UpdateManager
	{
		/// <summary>
		/// Last pair from CheckVersion. The early returns for Web, for an empty debug download or
		/// for a missing block leave it unchanged.
		/// </summary>
		private Tuple<bool, bool> LastSentState = new Tuple<bool, bool>(false, false);
		private string versionURL = "";
		public string CurrentDownloadPath;
		private string ShortAppVersion;
		private Platform appPlatform;
		private string AppBrandFlag;
		private SettingsTarget buildConfig;

		public UpdateManager(string AppVersion, string appBrandFlag, Platform appPlat, SettingsTarget buildConfig, string versionUrlOverride)
		{
			this.buildConfig = buildConfig;
			// Debug builds on any platform but Windows read the development server. A non-empty
			// override replaces either URL.
			if (this.buildConfig == SettingsTarget.Debug && appPlat != Platform.Windows)
			{
				this.versionURL = "http://devserver.example/versions.xml";
			}
			else
			{
				this.versionURL = "https://updates.example/versions.xml";
			}
			if (!string.IsNullOrEmpty(versionUrlOverride))
			{
				this.versionURL = versionUrlOverride;
			}
			this.ShortAppVersion = AppVersion;
			// The brand "prolibro" is stored as "velsavik", so both read the same XML element.
			if (appBrandFlag == "prolibro")
			{
				appBrandFlag = "velsavik";
			}
			this.AppBrandFlag = appBrandFlag;
			this.appPlatform = appPlat;
		}

		public Tuple<bool, bool> CheckVersion(NetworkStatus current)
		{
			if (this.appPlatform == Platform.Web)
			{
				return new Tuple<bool, bool>(false, false);
			}
			try
			{
				bool hasUpdate = false;
				XmlDocument xmlDoc = new XmlDocument();


				if (this.buildConfig == SettingsTarget.Debug)
				{
					string xmlDown = "";
					using (var client = new WebClient())
					{
						xmlDown = client.DownloadString(versionURL);
					}
					if (string.IsNullOrWhiteSpace(xmlDown))
					{
						Log.InfoFormat("UpdateManager.CheckVersion: error getting versions xml from url {0}", versionURL);
						return new Tuple<bool, bool>(false, false);
					}
					xmlDoc.LoadXml(xmlDown);
				}
				else
				{
					string xmlDown = "";
					using (WebClient wc = new WebClient())
						xmlDown = wc.DownloadString(versionURL);
					xmlDoc.LoadXml(xmlDown);
				}

				//Get AppBlock Information
				var appBlock = xmlDoc.DocumentElement.SelectSingleNode("/versions/" + this.AppBrandFlag + "/" + this.appPlatform.ToString().ToLower());
				if (appBlock == null)
				{
					Log.Error("Could not reach versions XML at url " + versionURL);
					return new Tuple<bool, bool>(false, false);
				}
				// A missing child makes SelectSingleNode return null and InnerText throw, and the
				// catch turns that into (false, false).
				string current_version = appBlock.SelectSingleNode("current").InnerText;
				string current_path = appBlock.SelectSingleNode("currentpath").InnerText;

				bool is_patch = Convert.ToBoolean(appBlock.SelectSingleNode("ispatch").InnerText);
				string latest_full_version = appBlock.SelectSingleNode("latestfullversion").InnerText;
				string latest_full_path = appBlock.SelectSingleNode("latestfullpath").InnerText;

				string minimumVersion = appBlock.SelectSingleNode("minimumVersion").InnerText;
				appBlock = null;
				xmlDoc = null;

				// A suffix in parentheses is dropped, so "2.4.1 (77)" becomes [2, 4, 1]. A
				// non-numeric part throws.
				int[] av = (this.ShortAppVersion.Split(new char[] { '(' })[0].TrimEnd().Split(new char[] { '.' }).Select<string, int>((string P) => Convert.ToInt32(P))).ToArray<int>();
				int[] nv = (current_version.Split(new char[] { '.' }).Select<string, int>((string P) => Convert.ToInt32(P))).ToArray<int>();
				int[] mv = (minimumVersion.Split(new char[] { '.' }).Select<string, int>((string P) => Convert.ToInt32(P))).ToArray<int>();
				int[] lfv = (latest_full_version.Split(new char[] { '.' }).Select<string, int>((string P) => Convert.ToInt32(P))).ToArray<int>();

				hasUpdate = CompareVersion(av, nv) < 0;

				this.CurrentDownloadPath = current_path;
				// A patch suits only a client already on the latest full version. For example, app
				// 2.3 with current 2.4.1 and latest full 2.4 gets the full path.
				if (hasUpdate && is_patch && CompareVersion(av, lfv) != 0)
				{
					this.CurrentDownloadPath = latest_full_path;
				}

				LastSentState = new Tuple<bool, bool>(hasUpdate, CompareVersion(av, mv) < 0);
				return LastSentState;
			}
			catch (Exception ex)
			{
				Log.Error(ex.ToString());
				LastSentState = new Tuple<bool, bool>(false, false);
				return LastSentState;
			}
		}

		/// <summary>
		/// Returns -1, 0 or 1 at the first differing component and pads the shorter array with
		/// zeros. For example, [1, 2] vs [1, 2, 3] reaches i = 2 with 0 &lt; 3 and returns -1.
		/// </summary>
		private int CompareVersion(int[] currentVersion, int[] comparedVersion)
		{
			var len = Math.Max(currentVersion.Length, comparedVersion.Length);
			for (var i = 0; i < len; i++)
			{
				var cv = i < currentVersion.Length ? currentVersion[i] : 0;
				var compV = i < comparedVersion.Length ? comparedVersion[i] : 0;

				if (cv < compV)
					return -1;
				else if (cv > compV)
					return 1;
			}

			return 0;
		}
	}
}
