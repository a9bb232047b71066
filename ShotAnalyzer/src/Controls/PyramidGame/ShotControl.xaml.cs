/*
 * Shows a single shot trace through the Treffer drawing element, which is configured from the
 * current provider settings when the control is created. Setting Shot wraps the one trace into the
 * dictionary of lists that Treffer.ShotElemente takes.
 */
using GALVATRA.ShotAnalyzer.BE;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Controls.PyramidGame
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class ShotControl : UserControl
    {
        private ElementTrace mShotResult;

        //Instanziierung des User Controls
        public ShotControl()
        {
            InitializeComponent();
            //Konfiguration vi CU bis zum Zeichenelement weitergeben
            Treffer.Kaliber = ProviderFactory.Instance.TargetProvider.ActualKaliber;
            Treffer.TargetType = ProviderFactory.Instance.TargetProvider.ActualTargetType;
            Treffer.Configuration = ProviderFactory.Instance.ConfigurationProvider.ActualConfig;
            Treffer.ZoomStep = Key.D8;
        }

        #region Properties
        public ElementTrace Shot
        {
            get { return mShotResult; }
            set
            {
                mShotResult = value;
                // A new dictionary is built on each set, holding one entry keyed by the shot's
                // ShotIndex with a one-element list. The value must not be null, because ShotIndex
                // is read from it.
                Dictionary<int, List<ElementTrace>> games = new Dictionary<int, List<ElementTrace>>();
                games.Add(mShotResult.ShotIndex, new List<ElementTrace> { mShotResult });

                Treffer.ShotElemente = games;
            }
        }
        #endregion

        #region ImageSections
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
        }
        #endregion ImageSections

    }
}
