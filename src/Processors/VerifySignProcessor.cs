/*
 * Verifies a signature for a verify task and returns the verifier's report, but only after the
 * document has also gone through authorization.
 */
using Lantevan.Lss.Contracts.Reports.Base;
using Lantevan.Lss.Contracts.Tasks;
using Lantevan.Lss.Logic.Authorization;
using Lantevan.Lss.Logic.Authorization.ByPass;
using Lantevan.Lss.Logic.Cryptography;
using Lantevan.Lss.Logic.Implementation.Documents;
using Lantevan.Lss.Logic.Locking;
using Lss.Logic.Implementation.Documents;
using Lantevan.LocalSignTray.Processors.Base;

namespace Lantevan.LocalSignTray.Processors
{
	/// <summary>
	/// Обработчик запросов на проверку подписи.
	/// </summary>
	public sealed class VerifySignProcessor : ProcessorBase<VerifyTask>
	{
		private readonly ISignatureVerifier signatureVerifier;

		/// <summary>
		/// Экземпляр класса <see cref="VerifySignProcessor"/>.
		/// </summary>
		/// <param name="authorizerFactory">Фабрика объектов авторизации.</param>
		/// <param name="signatureVerifier">Верификатор подписей.</param>
		/// <param name="locker">Механизм блокировки.</param>
		/// <param name="requestFilter">Фильтр запросов.</param>
		public VerifySignProcessor(IAuthorizerFactory authorizerFactory, ISignatureVerifier signatureVerifier,
			ILocker locker, IWebsiteFilter requestFilter)
			: base(authorizerFactory, locker, requestFilter)
		{
			this.signatureVerifier = signatureVerifier;
		}

		/// <summary>
		/// A new document is created for every task, so nothing from one verification carries over
		/// to the next.
		/// </summary>
		protected override ReportBase ProcessCore(VerifyTask task)
		{
			var document = new DocumentToVerifySign(task);
			// Verification runs before Authorize, unlike in the signing processors; the report is
			// built first and returned only once Authorize has returned.
			var report = document.VerifySign(signatureVerifier);
			Authorize(document);

			return report;
		}
	}
}
