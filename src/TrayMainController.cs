#define USE_INTEGRITY

using System;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using Lantevan.Lss.Integrity.Interop;
using Lantevan.Lss.Logic;
using Lantevan.Lss.Logic.Cryptography;
using Lantevan.Lss.Logic.DocumentView;
using Lantevan.LocalSignTray.Configurations;
using Lantevan.LocalSignTray.Processors;
using NLog;
using Nelibur.ServiceModel.Services;
using Nelibur.ServiceModel.Services.Default;

namespace Lantevan.LocalSignTray
{
	/// <summary>
	/// Класс управления локальным сервером подписи. Предоставляет функциональность для выбора сертификата по умолчанию, а также запуска и остановки сервера.
	/// </summary>
	public sealed class TrayMainController
	{
		/// <summary>
		/// Контейнер зависимостей
		/// </summary>
		private static readonly DIContainer container = ContainerConfigurator.GetConfiguredContainer();

		/// <summary>
		/// Логгер.
		/// </summary>
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();
		
		/// <summary>
		/// Экземпляр диалога выбора сертификата. Используется для обработки событий взаимодействия с пользователем в случае, когда приложение его скрыло.
		/// </summary>
		private IDialogCertificateSelector certificateSelectorDialog;

		/// <summary>
		/// Сервис проверки интегрльности:
		/// </summary>
		private IntegrityChecker integrityChecker;

		/// <summary>
		/// Внутренний объект: служба веб-API.
		/// </summary>
		private ServiceHost service;

		/// <summary>
		/// Сбросить сертификат по умолчанию.
		/// </summary>
		public void ResetDefaultCertificate()
		{
			IAppSettings appSettings = container.Resolve<IAppSettings>();
			appSettings.DefaultCertificate = null;
		}

		/// <summary>
		/// Запустить диалог выбора сертификата.
		/// </summary>
		public bool SelectDefaultCertificate()
		{
			// Kept in a field while the dialog is open so TryActivateCertificateSelectionDialog
			// can bring it forward; cleared in finally, even when selection throws.
			certificateSelectorDialog = container.Resolve<IDialogCertificateSelector>();
			try
			{
				// No private key is required and no checks are applied when picking the default
				// certificate.
				X509Certificate2 certificate = certificateSelectorDialog.SelectCertificate(needOnlyWithPrivateKey: false,
					verifyFlags: CertificateVerifyFlags.NoFlags);
				// A cancelled dialog leaves the current default unchanged.
				if (certificate == null)
				{
					return false;
				}

				var appSettings = container.Resolve<IAppSettings>();
				appSettings.DefaultCertificate = certificate;
				return true;
			}
			finally
			{
				certificateSelectorDialog = null;
			}
		}

		/// <summary>
		/// Активировать окно диалога выбора сертификата.
		/// </summary>
		public void TryActivateCertificateSelectionDialog()
		{
			// A null field means no dialog is open, so there is nothing to activate.
			if (certificateSelectorDialog == null)
			{
				return;
			}
			certificateSelectorDialog.TryActivate();
		}

		/// <summary>
		/// Выполняет запуск внутреннего сервера.
		/// </summary>
		public void StartServices()
		{
			// Order matters: allowed sites and service setup must be in place before the host
			// opens and starts taking requests.
			CheckIntegrity();
			InitializeAllowedHosts();
			ConfigureService();
			StartService();

			if (IsDeveloperMode())
			{
				StartFileServer();
			}
			// Temp cleanup runs last, and its errors are only logged, so a failure there never
			// stops a running server.
			ClearTempStorage();
		}

		/// <summary>
		/// Выполнить останов внутреннего сервера.
		/// </summary>
		public void StopServices()
		{
			// Abort closes the host at once without waiting for requests in progress; there is no
			// host when StartServices failed before creating it.
			service?.Abort();

			if (IsDeveloperMode())
			{
				StopFileServer();
			}
		}

		private static bool IsDeveloperMode()
		{
			var configuration = container.Resolve<StartupConfiguration>();

			return configuration.IsDeveloperMode();
		}

		private static void StartFileServer()
		{
			var fileServerStarter = container.Resolve<FileServerStarter>();
			fileServerStarter.Start();
		}

		/// <summary>
		/// Removed entirely, call included, when USE_INTEGRITY is not defined; in that case
		/// integrityChecker stays null.
		/// </summary>
		[Conditional("USE_INTEGRITY")]
		private void CheckIntegrity()
		{
			// The checker covers the application directory and is given a 12-hour interval.
			integrityChecker = new IntegrityChecker(AppDomain.CurrentDomain.BaseDirectory, TimeSpan.FromHours(12));
			integrityChecker.Start();
		}

		private void ClearTempStorage()
		{
			try
			{
				var tempStorage = container.Resolve<ITempFileStorage>();
				tempStorage.Clear();
			}
			catch(Exception e)
			{
				logger.Error(e);
			}
		}

		private void ConfigureService()
		{
			var configurator = container.Resolve<NeliburConfigurator>();
			NeliburRestService.Configure(x => configurator.Configure(x));
		}

		private void InitializeAllowedHosts()
		{
			var configurator = container.Resolve<WebsitesConfigurator>();
			configurator.InitializeAllowedWebsites();
		}

		private void StartService()
		{
			service = new ServiceHost(typeof(JsonServicePerCall));
			service.Open();
		}

		private void StopFileServer()
		{
			var fileServerStarter = container.Resolve<FileServerStarter>();
			fileServerStarter.Stop();
		}
	}
}
