/*
 * A splash window whose code only loads its XAML layout and has no logic of its own.
 */
using System.Windows;
using ShotAnalyzer.BLL;
using GALVATRA.ShotAnalyzer.BLL.Provider;

namespace ShotAnalyzer.Forms
{
    /// <summary>
    /// Interaction logic for SplashScreenWindow.xaml
    /// </summary>
    public partial class SplashScreenWindow : Window
    {
        public SplashScreenWindow()
        {
            this.InitializeComponent();
        }
    }
}
