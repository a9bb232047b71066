/*
 * Localizes the main window's menu headers and toolbar button captions and tooltips by looking up
 * each string by key in the language provider from ProviderFactory. It also releases the
 * auto-replay object through the standard dispose pattern and handles a few small UI events. The
 * text setters only assign properties, so running them again overwrites the earlier texts, but the
 * named XAML elements must already exist. The Return key is swallowed on the start button in both
 * the tunnelling and the bubbling key event.
 */
using Autofac;
using GALVATRA.ShotAnalyzer.BE;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using ShotAnalyzer.BLL;
using ShotAnalyzer.Controls;
using ShotAnalyzer.Controls.ManualRecording;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace ShotAnalyzer.Forms
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IDisposable
    {
        /// <summary>
        /// Sets every menu item header, grouped by top-level menu, to the text stored under its
        /// key. Some keys are shared with SetButtonTexte (Text327, Text319, Text382), so editing
        /// one of those texts changes both a menu header and a tooltip.
        /// </summary>
        private void SetMenueTexte()
        {
            // The provider is fetched once and reused for every lookup in this method.
            var langProvider = ProviderFactory.Instance.LanguageProvider;

            MenueItem_Datei.Header = langProvider.GetText("Text142");
            MenuItem_Datei_Öffnen.Header = langProvider.GetText("Text143");
            MenuItem_Datei_Speichern.Header = langProvider.GetText("Text115");
            MenuItem_Datei_Drucken.Header = langProvider.GetText("Text144");
            MenuItem_Datei_Druckvorschau.Header = langProvider.GetText("Text145");
            MenuItem_Datei_Beenden.Header = langProvider.GetText("Text146");
            MenuItem_Datei_Export.Header = langProvider.GetText("Text164");
            MenuItem_Datei_ExportAsBuLi.Header = langProvider.GetText("Text258");

            MenueItem_Sichten.Header = langProvider.GetText("Text147");
            MenueItem_Sichten_Scheibe.Header = langProvider.GetText("Text105");
            MenueItem_Sichten_Schuetzensicht.Header = langProvider.GetText("Text148");
            MenueItem_Sichten_Trefferbilder.Header = langProvider.GetText("Text149");
            MenueItem_Sichten_Halteraumverteilung.Header = langProvider.GetText("Text237");
            MenueItem_Sichten_Statistik.Header = langProvider.GetText("Text319");
            MenueItem_Sichten_Tagebuch.Header = langProvider.GetText("Text327");
            MenueItem_Sichten_ManuelleErfassung.Header = langProvider.GetText("Text371");
            MenueItem_Sichten_Praesentation.Header = langProvider.GetText("Text267");

            MenueItem_Spiele.Header = langProvider.GetText("Text150");
            MenueItem_Spiele_Pyramide.Header = langProvider.GetText("Text151");
            MenueItem_Spiele_Tennis.Header = langProvider.GetText("Text152");
            MenueItem_Spiele_Bleib_Drueber.Header = langProvider.GetText("Text153");
            MenueItem_Spiele_Zehntel.Header = langProvider.GetText("Text154");
            MenueItem_Spiele_ReachTarget.Header = langProvider.GetText("Text382");
            MenueItem_Spiele_Buli.Header = langProvider.GetText("Text254");
            MenueItem_Spiele_Final.Header = langProvider.GetText("Text408");

            MenueItem_Datenverwaltung.Header = langProvider.GetText("Text155");
            MenueItem_Datenverwaltung_Schuetzen.Header = langProvider.GetText("Text156");

            MenueItem_Konfiguration.Header = langProvider.GetText("Text157");
            MenueItem_Konfiguration_Anlagen.Header = langProvider.GetText("Text158");
            MenueItem_Konfiguration_EinstellungenDiverse.Header = langProvider.GetText("Text159");
            MenueItem_Konfiguration_Munitionstest.Header = langProvider.GetText("Text395");
            
            MenueItem_Help_Handbuch.Header = langProvider.GetText("Text160");
            MenueItem_Help_Tastaturkuerzel.Header = langProvider.GetText("Text161");
            MenueItem_Help_Registrierung.Header = langProvider.GetText("Text162");
            MenueItem_Help_Über.Header = langProvider.GetText("Text163");

            MenueItem_Language.Header = langProvider.GetText("Text165");
            MenueItem_Language_German.Header = langProvider.GetText("Text166");
            MenueItem_Language_English.Header = langProvider.GetText("Text167");
            MenueItem_Language_French.Header = langProvider.GetText("Text304");
            MenueItem_Language_Italian.Header = langProvider.GetText("Text305");

        }


        /// <summary>
        /// Only StartBtn gets both Content and ToolTip here; the other buttons get just a tooltip,
        /// so their visible content stays as the XAML defines it.
        /// </summary>
        private void SetButtonTexte()
        {
            var langProvider = ProviderFactory.Instance.LanguageProvider;

            StartBtn.Content = langProvider.GetText("Text120");
            StartBtn.ToolTip = langProvider.GetText("Text172");
            TenthsGameBtn.ToolTip = langProvider.GetText("Text168");
            FallDownGameBtn.ToolTip = langProvider.GetText("Text169");
            TennisGameBtn.ToolTip = langProvider.GetText("Text170");
            PyramidGameBtn.ToolTip = langProvider.GetText("Text171");
            ScheibensichtBtn.ToolTip = langProvider.GetText("Text173");
            SchuetzenansichtBtn.ToolTip = langProvider.GetText("Text174");
            TrefferbilderBtn.ToolTip = langProvider.GetText("Text175");
            ViewDiffBtn.ToolTip = langProvider.GetText("Text236");
            BuliGameBtn.ToolTip = langProvider.GetText("Text255");
            // Uses the same key as the diary menu header, so the tooltip and the menu text always
            // match.
            Diary.ToolTip = langProvider.GetText("Text327");
            Spread.ToolTip = langProvider.GetText("Text319");
            ManualEntry.ToolTip = langProvider.GetText("Text372");
            ReachTargetGameBtn.ToolTip = langProvider.GetText("Text382");
        }

        /// <summary>
        /// Public entry of the dispose pattern; it passes true so that managed resources are
        /// released.
        /// </summary>
        public void Dispose()
        {
            //Ressourcen freigeben
            Dispose(true);
            // Tells the runtime that a finalizer no longer needs to run for this window, because
            // cleanup has already happened here.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees only managed state, and only when called from Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // A false argument means no managed object may be touched, so the method does nothing.
            if (!disposing) return;
            // Also makes repeated Dispose calls harmless, because the field is null after the
            // first release.
            if (mAutoReplay == null) return;

            mAutoReplay.Dispose();
            // Clearing the field lets the check above skip a second Dispose on the same replay
            // object.
            mAutoReplay = null;
        }



        /// <summary>
        /// Passes the PreviewTargets element to ShowControl with true as its second argument.
        /// </summary>
        private void Preview_OnClick(object sender, RoutedEventArgs e)
        {
            ShowControl(PreviewTargets, true);
        }

        /// <summary>
        /// Marks Return as handled in the bubbling KeyDown event on the start button, so outer
        /// elements do not react to it.
        /// </summary>
        private void StartBtn_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Marking Return as handled in the tunnelling preview stops the following KeyDown from
        /// reaching handlers that skip handled events, including the button's own Return handling.
        /// </summary>
        private void StartBtn_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
        }
    }
}
