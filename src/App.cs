/*
 * Checks at startup whether another instance under the same application name is already running.
 * If one is, it shows an error and exits with code 1. Otherwise it sets the tray window as the
 * start URI and makes the application shut down when that window closes.
 */
using System;
using System.Windows;
using Lantevan.LocalSignTray.Properties;

namespace Lantevan.LocalSignTray
{
	/// <summary>
	/// WPF application to show in tray
	/// </summary>
	public sealed partial class App
	{
		private const int ApplicationAlreadyStartedExitCode = 1;
		private const string ApplicationName = "LanteVan.Lss.LocalSignTray";
		private const string StartWindow = "TrayMainWindow.xaml";

		protected override void OnStartup(StartupEventArgs e)
		{
			if (IsAlreadyStarted())
			{
				// Returning before StartupUri is set means no tray window is loaded for this
				// duplicate instance.
				CloseApp();
				return;
			}

			SetMainWindow();
			SetShutdownMode();
			base.OnStartup(e);
		}

		private static bool IsAlreadyStarted()
		{
			return ApplicationStartChecker.ApplicationExists(ApplicationName);
		}

		private static void ShowError()
		{
			MessageBox.Show(
				string.Format(Lantevan.LocalSignTray.Properties.Resources.ApplicationAlreadyStarted, ApplicationName),
				Lantevan.LocalSignTray.Properties.Resources.LocalSignServiceName,
				MessageBoxButton.OK,
				MessageBoxImage.Error);
		}

		private void CloseApp()
		{
			ShowError();
			Shutdown(ApplicationAlreadyStartedExitCode);
		}

		private void SetMainWindow()
		{
			StartupUri = new Uri(StartWindow, UriKind.Relative);
		}

		private void SetShutdownMode()
		{
			ShutdownMode = ShutdownMode.OnMainWindowClose;
		}
	}
}
