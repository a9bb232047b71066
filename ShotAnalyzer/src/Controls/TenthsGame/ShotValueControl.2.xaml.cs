/*
 * Partial user control whose constructor only builds its XAML parts, which the tenths game shows
 * or hides for each shot.
 */
using System.Windows;
using System.Windows.Controls;

namespace ShotAnalyzer.Controls.TenthsGame
{
	/// <summary>
	/// Interaktionslogik für ShotValueControl.xaml
	/// </summary>
	public partial class ShotValueControl : UserControl
	{
		public ShotValueControl()
		{
			this.InitializeComponent();
		}
	}
}
