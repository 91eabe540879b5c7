using System.Security.Cryptography.X509Certificates;
using Lantevan.Lss.Common.Extensions;
using Lantevan.Lss.Contracts.Reports.Base;
using Lantevan.Lss.Contracts.Tasks;
using Lantevan.Lss.Logic;
using Lantevan.Lss.Logic.Authorization;
using Lantevan.Lss.Logic.Authorization.ByPass;
using Lantevan.Lss.Logic.Cryptography;
using Lantevan.Lss.Logic.Implementation.Documents;
using Lantevan.Lss.Logic.Locking;
using Lantevan.LocalSignTray.Processors.Base;

namespace Lantevan.LocalSignTray.Processors
{
	/// <summary>
	/// Обработчик задачи подписи.
	/// </summary>
	public sealed class SignProcessor : ProcessorBase<SignTask>
	{
		private readonly ISignatureVerifier _signatureVerifier;
		
		private readonly ISigner _signer;

		/// <summary>
		/// Экземпляр класса <see cref="SignProcessor"/>.
		/// </summary>
		/// <param name="authorizerFactory">Фабрика объектов авторизации.</param>
		/// <param name="signer">Подписыватель.</param>
		/// <param name="signatureVerifier">Верификатор подписей.</param>
		/// <param name="locker">Механизм блокировок.</param>
		/// <param name="requestFilter">Фильтр запросов.</param>
		public SignProcessor(IAuthorizerFactory authorizerFactory, ISigner signer, ISignatureVerifier signatureVerifier, ILocker locker, IWebsiteFilter requestFilter) 
			: base(authorizerFactory, locker, requestFilter)
		{
			_signer = signer;
			_signatureVerifier = signatureVerifier;
		}

		/// <summary>
		/// Запустить обработку задачи.
		/// </summary>
		/// <param name="signTask">Задача для выполнения.</param>
		/// <returns>Отчет о выполнении задачи обработчиком.</returns>
		protected override ReportBase ProcessCore(SignTask signTask)
		{
			// Empty or badly encoded Base64 input fails here, before a document is built or the
			// user is asked.
			signTask.DataToSign.AssertNotEmpty("Данные для подписи пустые или некорректно закодированы в Base64.");
			var document = new DocumentToSign(signTask, _signatureVerifier);
			// The certificate used for signing comes only from authorization, so signing never
			// runs without it.
			AuthorizationInfo info = Authorize(document);
			return document.Sign(info.Certificate, _signer);
		}
	}
}
