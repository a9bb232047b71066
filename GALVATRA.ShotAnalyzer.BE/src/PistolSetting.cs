using System;

using System.Drawing;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Schützenkonfiguration
	/// Parameterklasse für die Ziel-/Trainingsansicht
	/// </summary>
	[Serializable]
	public class PistolSetting : BasicSetting
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PistolSetting"/> class.
		/// </summary>
		public PistolSetting()
		{
			// The base constructor runs first, so the values below override whatever BasicSetting
			// sets for Zoom, StandByShot and the colours. Because SetDefault is private, defaults
			// can only be restored by creating a new instance.
			SetDefault();
		}

		/// <summary>
		/// Gets or sets the width of the rear total.
		/// </summary>
		/// <value>The width of the rear total.</value>
		public double RearTotalWidth { get; set; }
		/// <summary>
		/// Gets or sets the height of the rear total.
		/// </summary>
		/// <value>The height of the rear total.</value>
		public double RearTotalHeight { get; set; }
		/// <summary>
		/// Gets or sets the width of the rear.
		/// </summary>
		/// <value>The width of the rear.</value>
		public double RearWidth { get; set; }
		/// <summary>
		/// Gets or sets the height of the rear.
		/// </summary>
		/// <value>The height of the rear.</value>
		public double RearHeight { get; set; }
		/// <summary>
		/// Gets or sets the width of the front total.
		/// </summary>
		/// <value>The width of the front total.</value>
		public double FrontTotalWidth { get; set; }
		/// <summary>
		/// Gets or sets the length of the arm.
		/// </summary>
		/// <value>The length of the arm.</value>
		public double ArmLength { get; set; }
		/// <summary>
		/// Gets or sets the length of the barrel.
		/// </summary>
		/// <value>The length of the barrel.</value>
		public double BarrelLength { get; set; }
		/// <summary>
		/// Gets or sets the aiming ring.
		/// </summary>
		/// <value>The aiming ring.</value>
		public double AimingRing { get; set; }

		/// <summary>
		/// Sets the default.
		/// </summary>
		private void SetDefault()
		{
			Zoom = 400.0;
			StandByShot = true;
			// Alpha 255 keeps the frame colour fully opaque.
			RahmenColor = Color.FromArgb(255, 139, 140, 111);
			BackgroundColor = Color.Beige;
			ScheibenColor = Color.White;
			TargetColor = Color.Black;

			// These are the rear and front sight dimensions, followed by arm length, barrel length
			// and aiming ring.
			RearTotalWidth = 40;
			RearTotalHeight = 5;
			RearWidth = 4;
			RearHeight = 2;
			FrontTotalWidth = 5;

			ArmLength = 550.0;
			BarrelLength = 350.0;
			AimingRing = 3.0;
		}
	}
}
