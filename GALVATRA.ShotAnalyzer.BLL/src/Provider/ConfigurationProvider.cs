/*
 * Keeps one Configuration in memory and stores it as a serialized file. The file is either the
 * path given to the constructor or, when that path is empty, ShotAnalyzer\ShotAnalyzer.cfg under
 * the common application data folder. Both constructors call Load right away. When the file is
 * missing, Load writes defaults through Save and then reads the file back, so new and existing
 * files get the same fix-ups. Reads and writes of ActualConfig go through lock_obj, but Save
 * itself takes no lock.
 */
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.Core;

using System;
using System.Diagnostics;
using System.IO;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
	/// <summary>
	/// thread save solution
	/// </summary>
	public class ConfigurationProvider 
	{
		/// <summary>
		/// Replaced as a whole by Load and the setter, and changed in place by Load's default
		/// fix-ups.
		/// </summary>
		private Configuration mConfig;
		/// <summary>
		/// An empty string makes Save and Load use the common application data location.
		/// </summary>
		private readonly string configFile;

		private object lock_obj = new object();
		private object lock2_obj = new object();

		public ConfigurationProvider()
		{
			configFile = string.Empty;
            Load();
		}

		public ConfigurationProvider(string configFile)
		{
			this.configFile = configFile;
			Load();
		}

		/// <summary>
		/// The lock only guards swapping the reference; changes to fields of the returned
		/// Configuration happen outside it.
		/// </summary>
		public Configuration ActualConfig
		{
			get
			{
				lock (lock_obj)
				{
					return mConfig;
				}
			}
			set
			{
				lock (lock_obj)
				{
					mConfig = value;
				}
			}
		}

        /// <summary>
        /// The compiler drops calls to this method unless DEBUG is defined where it is called; it
        /// overwrites the file with defaults.
        /// </summary>
        [Conditional("DEBUG")]
        public void CreateTestCfg()
        {
			var cfg = new Configuration();
			cfg.SetDefault();
			ActualConfig = cfg;
			Save();
		}

		/// <summary>
		/// Speichern Einstellungen
		/// </summary>
		public bool Save()
		{
			string studentsPath = configFile;
			if (string.IsNullOrEmpty(studentsPath))
			{
				studentsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				if (!studentsPath.EndsWith(@"\"))
				{
					studentsPath += @"\";
				}
				if (!Directory.Exists(studentsPath))
				{
					return false;
				}
				studentsPath += @"ShotAnalyzer\";
				if (!Directory.Exists(studentsPath))
				{
					// Save creates the ShotAnalyzer subfolder when it is missing, while Load
					// returns false instead.
					Directory.CreateDirectory(studentsPath);
				}
				studentsPath += "ShotAnalyzer.cfg";
			}
			// Stamps the current format version before writing, so every saved file carries
			// Configuration.ActualVersion.
			ActualConfig.Version = Configuration.ActualVersion;
			var serializer = Serializer.CreateDefaultXmlSerializer(ActualConfig.GetType());
			// StreamWriter truncates an existing file, and IO or serialization exceptions reach
			// the caller.
			using (var strWriter = new StreamWriter(studentsPath))
			{
				serializer.Serialize(strWriter, ActualConfig);
			}
			return true;
		}

		/// <summary>
		/// Laden Einstellungen
		/// </summary>
		public bool Load()
		{
			try
			{
				// Monitor locks are reentrant, so the nested locks in the ActualConfig accessors
				// do not block this thread.
				lock (lock_obj)
				{
					string pstrFilePath = configFile;
					if (string.IsNullOrEmpty(pstrFilePath))
					{
						pstrFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
						if (!pstrFilePath.EndsWith(@"\"))
						{
							pstrFilePath += @"\";
						}
						if (!Directory.Exists(pstrFilePath))
						{
							return false;
						}
                        pstrFilePath += @"ShotAnalyzer\";
						if (!Directory.Exists(pstrFilePath))
						{
							return false;
						}
						pstrFilePath += "ShotAnalyzer.cfg";
					}
					if (!File.Exists(pstrFilePath))
					{
						// A missing file is first written with defaults through Save and then read
						// back below.
						ActualConfig = new Configuration();
                        ActualConfig.SetDefault();
						Save();
					}

					using (var strReader = new StreamReader(pstrFilePath))
					{
						Configuration config = (Configuration)Serializer.CreateDefaultXmlSerializer(typeof(Configuration)).Deserialize(strReader);
						ActualConfig = config;
						ActualConfig.ExtendProperties();
					}

					// A zero counts as unset: DeepPointBeforeShot 0 becomes 4 and
					// MillisecondsBeforeShot 0 becomes 200, while nonzero values are kept.
					if (ActualConfig.DeepPointBeforeShot == 0)
					{
						ActualConfig.DeepPointBeforeShot = 4;
					}
					if (ActualConfig.SecondsBeforeShot == 0)
					{
						ActualConfig.SecondsBeforeShot = 1;
					}
					if (ActualConfig.MillisecondsBeforeShot == 0)
					{
						ActualConfig.MillisecondsBeforeShot = 200;
					}
					if (ActualConfig.SecondsAfterShotMax == 0)
					{
						ActualConfig.SecondsAfterShotMax = 1000;
					}
					if (ActualConfig.SecondsAfterShotMin == 0)
					{
						ActualConfig.SecondsAfterShotMin = 300;
					}
					if (ActualConfig.ReplayDelay == 0)
					{
						ActualConfig.ReplayDelay = 1;
					}
					if (string.IsNullOrEmpty(ActualConfig.Language))
					{
						ActualConfig.Language = "German";
					}
					// Files from before the MTrigger port setting get the Windows name.
					if (string.IsNullOrEmpty(ActualConfig.MTriggerPortName))
					{
						ActualConfig.MTriggerPortName = "COM";
					}
					// Reset to false on every load, whatever the file holds.
					ActualConfig.Phase1Winkel = false;

					// Lets callers enumerate MeytonIps without a null check.
					if (ActualConfig.MeytonIps == null)
					{
						ActualConfig.MeytonIps = new System.Collections.Generic.List<string>();
					}
				}
				return true;
			}
			catch
			{
				if (ActualConfig == null)
				{
					var cfg = new Configuration();
					cfg.SetDefault();
					ActualConfig = cfg;
				}
			}
			// Any read or parse error leaves the previous ActualConfig in place, or defaults when there was none.
			return false;
		}

	}
}
