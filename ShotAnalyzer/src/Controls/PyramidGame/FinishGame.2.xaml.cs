/*
 * Holds the XAML-defined content shown when the pyramid game finishes.
 */
using System.Windows.Controls;

namespace ShotAnalyzer.Controls.PyramidGame
{    
    public partial class FinishGame : UserControl
    {
        public FinishGame()
        {
            this.InitializeComponent();
        }
    }
}
