/*
 * Runs the application update through the shared update provider while this window shows its
 * progress. On load it subscribes to the provider's progress and error events and then starts the
 * update. Progress values move the bar. An error shows a German message box and then closes the
 * window on the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Forms
{
	public partial class Update : Window
	{
		public Update()
		{
			InitializeComponent();

			// The bar spans 0 to 100, so reported values act as percentages. The bar coerces
			// values outside this range to its limits.
			Progress.Minimum = 0;
			Progress.Maximum = 100;
			Progress.Value = 0;
		}

		#region Sprache setzen

		private void SetLanguage()
		{
			var provider = ProviderFactory.Instance.LanguageProvider;
			Title = provider.GetText("Text271");
			UpdateInfo.Content = provider.GetText("Text272");
		}

		#endregion

		#region Eventhandling

		private void Update_OnLoaded(object sender, RoutedEventArgs e)
		{
			// Both handlers are attached before Update starts, so events raised early are not
			// missed.
			ProviderFactory.Instance.UpdateProvider.Progress += OnProgress;
			ProviderFactory.Instance.UpdateProvider.ProgressError += OnProgressError;

			ProviderFactory.Instance.UpdateProvider.Update();
		}

		private void OnProgress(object sender, int value)
		{
			Progress.Value = value;
		}

		private void OnProgressError(object sender, Exception exception)
		{
			// The dialog blocks this handler, so the window closes only after the user dismisses
			// it.
			MessageBox.Show("Es ist ein Fehler aufgetreten." +
			                "\nDas Update konnte nicht durchgeführt werden." +
			                "\n\nError:\n" + exception.Message, "Hinweis");

			//UIThread um diese Methode aufzurufen, da das Event von einem anderen Thread aufgerufen wurde
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(CloseUpdate));
		}

		private void CloseUpdate()
		{
			Close();
		}

		#endregion
	}
}
