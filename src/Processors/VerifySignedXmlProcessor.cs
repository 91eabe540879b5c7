/*
 * Checks the signature of an XML document with the XML signature verifier and the certificate
 * verifier, authorizes the document, and then converts the verification info into the returned
 * report.
 */
using Lantevan.Lss.Contracts.Reports.Base;
using Lantevan.Lss.Contracts.Tasks.Xml;
using Lantevan.Lss.Logic;
using Lantevan.Lss.Logic.Authorization;
using Lantevan.Lss.Logic.Authorization.ByPass;
using Lantevan.Lss.Logic.Cryptography;
using Lantevan.Lss.Logic.Implementation.Documents;
using Lantevan.Lss.Logic.Locking;
using Lantevan.CustomBazinga.Xml;
using Lantevan.LocalSignTray.Processors.Base;

namespace Lantevan.LocalSignTray.Processors
{
	/// <summary>
	/// Обработчик запросов на проверку подписи документа со структурой XML.
	/// </summary>
	public sealed class VerifySignedXmlProcessor : ProcessorBase<VerifySignedXmlTask>
	{
		/// <summary>
		/// Passed into VerifyXml rather than used directly here.
		/// </summary>
		private readonly ICertificateVerifier certificateVerifier;

		private readonly XmlSignVerifier xmlSignVerifier;

		public VerifySignedXmlProcessor(IAuthorizerFactory authorizerFactory, ILocker locker, IWebsiteFilter requestFilter, XmlSignVerifier xmlSignVerifier, ICertificateVerifier certificateVerifier)
			: base(authorizerFactory, locker, requestFilter)
		{
			this.xmlSignVerifier = xmlSignVerifier;
			this.certificateVerifier = certificateVerifier;
		}

		protected override ReportBase ProcessCore(VerifySignedXmlTask task)
		{
			var document = new DocumentToVerifySignedXml(task);
			// Both verifiers go into a single VerifyXml call, and its result is held until
			// Authorize returns before being turned into a report.
			var verificationInfo = document.VerifyXml(xmlSignVerifier, certificateVerifier);

			Authorize(document);
			return verificationInfo.ToReport();
		}
	}
}
