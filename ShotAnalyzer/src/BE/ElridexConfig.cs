/*
 * Holds brightness, contrast and trigger settings; the constructor calls SetDefault, which sets
 * them to 0.3, 0.8 and 0.6.
 */
using System;

namespace ShotAnalyzer.BE
{
	[Serializable]
	public class ElridexConfig
	{
		public static Int32 ActualVersion = 100;
		public Single Brightness { get; set; }
		public Single Contrast { get; set; }
		public Single Trigger { get; set; }

		public ElridexConfig()
		{
			this.SetDefault();
		}

		public void SetDefault()
		{
			ElridexConfig config = this;
			config.Brightness = 0.3f;
			config.Contrast = 0.8f;
			config.Trigger = 0.6f;
		}
	}
}
