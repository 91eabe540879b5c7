/*
 * Picks a signing certificate for a select-certificate task and returns it as JSON. If the store
 * has exactly one sign-applicable certificate, that one is used directly; otherwise the user
 * chooses one in a dialog. The task's DisableCertificateVerification setting is stored in a field
 * before selection, so the store query and the dialog apply the same verify flags. Having no
 * certificates raises InvalidOperationException, and dismissing the dialog raises
 * OperationCanceledException.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Lantevan.Lss.Common.Extensions;
using Lantevan.Lss.Contracts.Reports;
using Lantevan.Lss.Contracts.Reports.Base;
using Lantevan.Lss.Contracts.Tasks;
using Lantevan.Lss.Logic;
using Lantevan.Lss.Logic.Authorization;
using Lantevan.Lss.Logic.Authorization.ByPass;
using Lantevan.Lss.Logic.Cryptography;
using Lantevan.Lss.Logic.Locking;
using Lantevan.LocalSignTray.Processors.Base;

namespace Lantevan.LocalSignTray.Processors
{
	/// <summary>
	/// Обработчик задачи выбора сертификата.
	/// </summary>
	public sealed class SelectCertificateProcessor : ProcessorBase<SelectCertificateTask>
	{
		private readonly ICertificateStore _certificateStore;

		private readonly IDialogCertificateSelector _dialogCertificateSelector;

		/// <summary>
		/// Set at the start of each ProcessCore call and read by GetVerifyFlags during that call.
		/// </summary>
		private bool _verifyCertificate = true;

		/// <summary>
		/// Экземпляр класса <see cref="SelectCertificateProcessor"/>.
		/// </summary>
		/// <param name="certificateStore">Хранилище сертификатов.</param>
		/// <param name="dialogCertificateSelector">Диалог выбора сертификата.</param>
		/// <param name="authorizerFactory">Фабрика объектов авторизации.</param>
		/// <param name="locker">Механизм блокировок.</param>
		/// <param name="requestFilter">Фильтр запросов.</param>
		public SelectCertificateProcessor(ICertificateStore certificateStore,
			IDialogCertificateSelector dialogCertificateSelector,
			IAuthorizerFactory authorizerFactory,
			ILocker locker, 
			IWebsiteFilter requestFilter)
			: base(authorizerFactory, locker, requestFilter)
		{
			certificateStore.AssertNotNull("certificateStore");
			dialogCertificateSelector.AssertNotNull("certificateSelector");

			_certificateStore = certificateStore;
			_dialogCertificateSelector = dialogCertificateSelector;
		}

		/// <summary>
		/// Запустить обработку задачи.
		/// </summary>
		/// <param name="task">Задача для выполнения.</param>
		/// <returns>Отчет о выполнении задачи обработчиком.</returns>
		protected override ReportBase ProcessCore(SelectCertificateTask task)
		{
			// This must be set before SelectCertificate, because both the store query and the
			// dialog read it through GetVerifyFlags.
			_verifyCertificate = !task.DisableCertificateVerification;
			X509Certificate2 certificate = SelectCertificate();
			return CreateReport(certificate, task.RequestId);
		}

		private CertificateReport CreateReport(X509Certificate2 certificate, string requestId)
		{
			return new CertificateReport(requestId)
			{
				CertificateJson = _certificateStore.ToJson(certificate)
			};
		}

		private X509Certificate2 GetSingleCertificateIfPossible()
		{
			X509Certificate2Collection certificates =
				_certificateStore.GetSignApplicableCertificates(GetVerifyFlags());
			
			if (certificates == null || certificates.Count == 0)
			{
				throw new InvalidOperationException("У пользователя отсутствуют сертификаты для подписи.");
			}

			// For example, a single certificate is returned as is, while three give null, which
			// makes SelectCertificate fall back to the dialog.
			return certificates.Count == 1 
				? certificates[0]
				: null;
		}

		private CertificateVerifyFlags GetVerifyFlags()
		{
			// With verification on, the validity period is still ignored, but revocation and
			// extensions are checked; with it off, no checks are requested.
			return _verifyCertificate
				? CertificateVerifyFlags.IgnoreCertificatePeriod | CertificateVerifyFlags.UseRevocationList | CertificateVerifyFlags.VerifyCertificateExtensions
				: CertificateVerifyFlags.NoFlags;
		}

		private X509Certificate2 SelectCertificate()
		{
			return GetSingleCertificateIfPossible() ?? SelectCertificateByDialog();
		}

		private X509Certificate2 SelectCertificateByDialog()
		{
			// Only certificates with a private key are offered, filtered with the same flags as
			// the store query.
			X509Certificate2 certificate = _dialogCertificateSelector.SelectCertificate(needOnlyWithPrivateKey: true, verifyFlags: GetVerifyFlags());

			if (certificate == null)
			{
				throw new OperationCanceledException("Пользователь отклонил операцию.");
			}
			return certificate;
		}
	}
}
