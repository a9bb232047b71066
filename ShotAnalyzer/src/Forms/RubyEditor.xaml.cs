/*
 * Small window for choosing and running a Ruby script through a RubyEngine that it creates and
 * keeps for its lifetime. The engine's ScriptUsing.ScriptFile holds the selected path, and the
 * window shows only its file name. Opening a new .rb file updates that path and saves the engine.
 * Running passes the RubyOutput control to the engine.
 */
using System.Windows;
using System.IO;
using System.Windows.Controls;
using System.Windows.Forms;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Uni;

namespace ShotAnalyzer.Forms
{
    /// <summary>
    /// Interaction logic for RubyEditor.xaml
    /// </summary>
    public partial class RubyEditor
    {
        private RubyEngine mRubyEngine;

        #region Konstruktor

        /// <summary>
        /// Konstruktor
        /// </summary>
        public RubyEditor()
        {
            this.InitializeComponent();
            this.mRubyEngine = new RubyEngine();
            RubyScriptPath.Text = Path.GetFileName(this.mRubyEngine.ScriptUsing.ScriptFile);
        }

        #endregion

        private void RunRuby_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Nothing runs while no script file is set.
            if (!string.IsNullOrEmpty(this.mRubyEngine.ScriptUsing.ScriptFile))
            {
                this.mRubyEngine.Run(RubyOutput);
            }
        }

        private void RubyOpen_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Files (*.rb)|*.rb";
            // The dialog opens in the folder of the current script.
            dlg.InitialDirectory = Path.GetDirectoryName(this.mRubyEngine.ScriptUsing.ScriptFile);
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Only a confirmed choice changes the path; on cancel the previous script stays
                // selected and nothing is saved.
                this.mRubyEngine.ScriptUsing.ScriptFile = dlg.FileName;
                RubyScriptPath.Text = Path.GetFileName(this.mRubyEngine.ScriptUsing.ScriptFile);
                this.mRubyEngine.Save();
            }
        }

        private void btn_Close_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
