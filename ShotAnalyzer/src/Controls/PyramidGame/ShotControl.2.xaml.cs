/*
 * Hosts a Treffer display that shows exactly one shot. The constructor copies the current calibre,
 * target type and configuration from the provider factory into Treffer. Setting Shot wraps the
 * shot in a one-entry dictionary keyed by its ShotIndex and hands that dictionary to Treffer.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ShotAnalyzer.Anlagen.Events;
using ShotAnalyzer.BE;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Controls.PyramidGame
{
    /// <summary>
    /// Interaction logic for ShotControl.xaml
    /// </summary>
    public partial class ShotControl : UserControl
    {
        ElementTrace mShotResult;

        public ShotControl()
        {
            InitializeComponent();


            // These values are read once here; the Shot setter does not read them again.
            Treffer.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
            Treffer.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType; ;
            Treffer.Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            Treffer.ZoomStep = System.Windows.Input.Key.D8;


        }
        public ElementTrace Shot
        {
            get { return mShotResult; }
            set 
            { 
                mShotResult = value;

                // Each assignment builds a new dictionary, which replaces the shown shot instead
                // of adding to it. Assigning null throws when ShotIndex is read.
                var targetDict = new  Dictionary<int, List<ElementTrace>>();
                                targetDict.Add(mShotResult.ShotIndex,new List<ElementTrace>(){mShotResult});
                Treffer.ShotElemente = targetDict; 
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
        }


    }
}
