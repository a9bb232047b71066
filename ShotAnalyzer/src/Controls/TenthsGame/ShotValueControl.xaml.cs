/*
 * Code-behind for one score-sheet symbol: it only loads the control's XAML layout.
 */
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
      InitializeComponent();
    }
  }
}
