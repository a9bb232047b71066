using Expression.Samples.Physics;
using System.Windows;
using System.Windows.Controls;

namespace ShotAnalyzer.Controls.PyramidGame
{
    /// <summary>
    /// Logica di interazione per FinishGame.xaml
    /// </summary>
    public partial class FinishGame : UserControl
    {
        public FinishGame()
        {
            // Loads the XAML, which attaches the body behavior and creates lblText.
            InitializeComponent();
        }
    }
}
