using System.Windows.Controls;

namespace ShotAnalyzer.Controls.FallDownGame
{
  /// <summary>
  /// Interaction logic for DiaboloToShotValueControl.xaml
  /// </summary>
  public partial class DiaboloToShotValueControl : UserControl
  {
    /// <summary>
    /// Only loads the layout; the image and label start empty.
    /// </summary>
    public DiaboloToShotValueControl()
    {
      InitializeComponent();
    }
  }
}
