/*
 * Signs an XML document for a sign-XML task. After the document is authorized, it is signed with
 * the authorized certificate. The signed bytes are returned as UTF-8 text together with that
 * certificate as JSON.
 */
using System.Text;
using Lantevan.Lss.Common.Extensions;
using Lantevan.Lss.Contracts.Reports.Base;
using Lantevan.Lss.Contracts.Reports.Xml;
using Lantevan.Lss.Contracts.Tasks.Xml;
using Lantevan.Lss.Logic;
using Lantevan.Lss.Logic.Authorization;
using Lantevan.Lss.Logic.Authorization.ByPass;
using Lantevan.Lss.Logic.Implementation.Documents;
using Lantevan.Lss.Logic.Locking;
using Lantevan.CustomBazinga.Xml;
using Lantevan.LocalSignTray.Processors.Base;

namespace Lantevan.LocalSignTray.Processors
{
	/// <summary>
	/// Обработчик запросов на подпись документа со структурой XML.
	/// </summary>
	public class SignXmlProcessor : ProcessorBase<SignXmlTask>
	{
		private readonly XmlSigner xmlSigner;

		public SignXmlProcessor(IAuthorizerFactory authorizerFactory, ILocker locker, IWebsiteFilter requestFilter, XmlSigner xmlSigner)
			: base(authorizerFactory, locker, requestFilter)
		{
			this.xmlSigner = xmlSigner;
		}

		protected override ReportBase ProcessCore(SignXmlTask task)
		{
			var document = new DocumentToSignXml(task);
			AuthorizationInfo info = Authorize(document);
			// The certificate comes from the authorization result, so the same certificate both
			// signs and is reported back.
			byte[] signedXml = document.Sign(info.Certificate, xmlSigner);

			// The decoding treats the signer's output as UTF-8.
			return new SignXmlReport(task.RequestId)
			{
				SignedXml = Encoding.UTF8.GetString(signedXml),
				SignCertificateJson = info.Certificate.ToJson()
			};
		}
	}
}
