/*
 * Code-behind for a user control: the constructor only loads its XAML content, and the class holds
 * no fields and adds no behavior of its own.
 */
using ShotAnalyzer.BLL;
using System.Windows;
using System.Windows.Controls;
using GALVATRA.ShotAnalyzer.BE.Enums;
using GALVATRA.ShotAnalyzer.BE;

namespace ShotAnalyzer.Controls.ManualRecording
{
    /// <summary>
    /// Interaction logic for ShotViewControl.xaml
    /// </summary>
    public partial class ShotViewControl : UserControl
    {
        #region - Construction -
        public ShotViewControl()
        {
            InitializeComponent();
        }



        #endregion

    }
}
