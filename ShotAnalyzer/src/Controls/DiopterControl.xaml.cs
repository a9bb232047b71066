/*
 * Shows a diopter view on a white background set after the XAML loads; image load failures are
 * ignored.
 */
namespace ShotAnalyzer.Controls
{
	#region Using Directives

	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Media.Animation;

	#endregion Using Directives
	public partial class DiopterControl : UserControl
	{
		public DiopterControl()
		{
			this.InitializeComponent();
			this.Background = Brushes.White;
		}

		/// <summary>
		/// Empty handler, so a failed image load raises no error and leaves the view as it is.
		/// </summary>
		private void Diopter_ImageFailed(object sender, System.Windows.ExceptionRoutedEventArgs e)
		{
				
		}
	}
}
