/*
 * Handles a certificate-request task by building a request document from the task and authorizing
 * it. The document's key usages, subject, crypto provider and key container name become request
 * parameters. The creator's output is returned as the report's raw data under the task's request
 * id. Both collaborators are checked for null once in the constructor and reused by every call.
 */
using Lantevan.Lss.Common.Extensions;
using Lantevan.Lss.Contracts.Reports;
using Lantevan.Lss.Contracts.Reports.Base;
using Lantevan.Lss.Contracts.Tasks;
using Lantevan.Lss.Logic;
using Lantevan.Lss.Logic.Authorization;
using Lantevan.Lss.Logic.Authorization.ByPass;
using Lantevan.Lss.Logic.Implementation.CertificateCreation;
using Lantevan.Lss.Logic.Implementation.Documents;
using Lantevan.Lss.Logic.Implementation.Documents.Creators;
using Lantevan.Lss.Logic.Locking;
using Lantevan.LocalSignTray.Processors.Base;

namespace Lantevan.LocalSignTray.Processors
{
	/// <summary>
	/// Обработчик задачи создания запроса на сертификат.
	/// </summary>
	public sealed class CertificateRequestProcessor : ProcessorBase<CreateCertificateRequestTask>
	{
		private readonly CertificateRequestDocumentCreator certificateRequestDocumentCreator;
		private readonly UserCertificateRequestCreator userCertificateRequestCreator;

		/// <summary>
		/// Экземпляр класса <see cref="CertificateRequestProcessor"/>.
		/// </summary>
		/// <param name="authorizerFactory">Фабрика объектов авторизации.</param>
		/// <param name="locker">Механизм блокировок.</param>
		/// <param name="requestFilter">Фильтр запросов.</param>
		/// <param name="userCertificateRequestCreator">Класс для создания запроса на сертификат.</param>
		/// <param name="certificateRequestDocumentCreator">Фабрика документов с запросами на сертификат.</param>
		public CertificateRequestProcessor(IAuthorizerFactory authorizerFactory,
			ILocker locker, IWebsiteFilter requestFilter,
			UserCertificateRequestCreator userCertificateRequestCreator,
			CertificateRequestDocumentCreator certificateRequestDocumentCreator)
			: base(authorizerFactory, locker, requestFilter)
		{
			// Rejecting null here lets ProcessCore use both creators without further checks.
			userCertificateRequestCreator.AssertNotNull("certificateRequestCreator");
			certificateRequestDocumentCreator.AssertNotNull("certificateRequestDocumentCreator");

			this.userCertificateRequestCreator = userCertificateRequestCreator;
			this.certificateRequestDocumentCreator = certificateRequestDocumentCreator;
		}

		/// <summary>
		/// Запустить обработку запроса.
		/// </summary>
		/// <param name="task">Задача для выполнения.</param>
		/// <returns>Отчет о выполнении задачи обработчиком.</returns>
		protected override ReportBase ProcessCore(CreateCertificateRequestTask task)
		{
			// The document is authorized before any request is created, so the request text is
			// produced only after Authorize returns.
			CertificateRequestDocument certificateRequestDocument = certificateRequestDocumentCreator.Create(task);
			Authorize(certificateRequestDocument);
			
			string certRequest = CreateRequest(certificateRequestDocument);

			return CreateReport(task, certRequest);
		}

		/// <summary>
		/// The report carries only the task's request id and the request string as RawData.
		/// </summary>
		private static CertificateRequestReport CreateReport(CreateCertificateRequestTask task, string certRequest)
		{
			return new CertificateRequestReport(task.RequestId)
			{
				RawData = certRequest
			};
		}

		private string CreateRequest(CertificateRequestDocument certificateRequestDocument)
		{
			// Only these four document values reach the creator, and the key container is passed
			// in its CSP form through PrivateKeyContainerName.NameForCsp.
			var certificateRequestParameters = new CertificateRequestParameters
			{
				ExtendedKeyUsages = certificateRequestDocument.ExtendedKeyUsages,
				Subject = certificateRequestDocument.Subject,
				CryptoProvider = certificateRequestDocument.CryptoProvider,
				ContainerNameForCsp = certificateRequestDocument.PrivateKeyContainerName.NameForCsp
			};

			// The returned string goes unchanged into CreateReport as RawData.
			return userCertificateRequestCreator.Create(certificateRequestParameters);
		}
	}
}
