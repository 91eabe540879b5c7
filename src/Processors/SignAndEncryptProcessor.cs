using System.Security.Cryptography.X509Certificates;
using Lantevan.Lss.Common.Extensions;
using Lantevan.Lss.Contracts.Reports;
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
	/// Обработчик задачи подписи и шифрования.
	/// </summary>
	public sealed class SignAndEncryptProcessor : ProcessorBase<SignAndEncryptTask>
	{
		private readonly IEncryptor _encryptor;
		
		private readonly ISignatureVerifier _signatureVerifier;

		private readonly ISigner _signer;

		/// <summary>
		/// Экземпляр класса <see cref="SignAndEncryptProcessor"/>.
		/// </summary>
		/// <param name="authorizerFactory">Фабрика объектов авторизации.</param>
		/// <param name="encryptor">Шифровальщик.</param>
		/// <param name="signer">Подписыватель.</param>
		/// <param name="signatureVerifier">Верификатор подписей.</param>
		/// <param name="locker">Механизм блокировок.</param>
		/// <param name="requestFilter">Фильтр запросов.</param>
		public SignAndEncryptProcessor(IAuthorizerFactory authorizerFactory, IEncryptor encryptor, ISigner signer,
			ISignatureVerifier signatureVerifier, ILocker locker, IWebsiteFilter requestFilter)
			: base(authorizerFactory, locker, requestFilter)
		{
			_encryptor = encryptor;
			_signer = signer;
			_signatureVerifier = signatureVerifier;
		}

		/// <summary>
		/// Запустить обработку задачи.
		/// </summary>
		/// <param name="task">Задача для выполнения.</param>
		/// <returns>Отчет о выполнении задачи обработчиком.</returns>
		protected override ReportBase ProcessCore(SignAndEncryptTask task)
		{
			// Empty input is rejected before authorization, so the user is never asked to approve
			// nothing.
			task.DataToSignAndEncrypt.AssertNotEmpty("Данные для подписи и шифрования пустые или некорректно закодированы в Base64.");
			var document = new DocumentToSignAndEncrypt(task, _signatureVerifier);
			// Authorization supplies the certificate; signing and encryption only run after it
			// succeeds.
			AuthorizationInfo info = Authorize(document);
			// The same certificate from authorization is used for signing, and the report carries
			// the request id back to the caller.
			return document.SignAndEncrypt(info.Certificate, _signer, _encryptor, task.RequestId);
		}
	}
}
