using System;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Einstellungen zum Elridex Light Gate
	/// </summary>
	[Serializable]
	public class ElridexConfig
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ElridexConfig"/> class.
		/// </summary>
		public ElridexConfig()
		{
			// Defaults are set before XmlSerializer fills the object, so elements missing from a
			// file keep these values.
			SetDefault();
		}

		/// <summary>
		/// Gets or sets the brightness.
		/// </summary>
		/// <value>The brightness.</value>
		public float Brightness { get; set; }

		/// <summary>
		/// Gets or sets the contrast.
		/// </summary>
		/// <value>The contrast.</value>
		public float Contrast { get; set; }

		/// <summary>
		/// Gets or sets the trigger.
		/// </summary>
		/// <value>The trigger.</value>
		public float Trigger { get; set; }

		/// <summary>
		/// Gets or sets the timestamp.
		/// </summary>
		/// <value>The timestamp.</value>
		public DateTime Timestamp { get; set; }

		/// <summary>
		/// Gets or sets the X pos.
		/// </summary>
		/// <value>The X pos.</value>
		public int XPos { get; set; }

		/// <summary>
		/// Gets or sets the Y pos.
		/// </summary>
		/// <value>The Y pos.</value>
		public int YPos { get; set; }


		/// <summary>
		/// Sets the default.
		/// </summary>
		public void SetDefault()
		{
			// Brightness, contrast and trigger default to fractions below 1. Timestamp takes the
			// local time of construction, so each new instance or reset gets the current time.
			Brightness = 0.3f;
			Contrast = 0.8f;
			Trigger = 0.6f;
			Timestamp = DateTime.Now;
			XPos = 0;
			YPos = 0;
		}


		/// <summary>
		/// Die aktuelle Version
		/// </summary>
		public static int ActualVersion = 100;
	}
}
