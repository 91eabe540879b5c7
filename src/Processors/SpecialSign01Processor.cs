/*
 * Hashes and signs raw task data with the certificate chosen during authorization, and returns the
 * hash, the signature and the certificate JSON under the request id. Before signing, the
 * certificate is verified with flags picked from the document's VerifyCertificate setting. It must
 * also carry the digital-signature key usage; otherwise an InvalidOperationException stops the
 * call.
 */
using System;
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
using Lantevan.CustomBazinga.Pki.Crypt;
using Lantevan.CustomBazinga.Pki.Oid;
using Lantevan.LocalSignTray.Processors.Base;
using CertificateVerifyFlags = Lantevan.Lss.Logic.Cryptography.CertificateVerifyFlags;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;

namespace Lantevan.LocalSignTray.Processors
{
	/// <summary>
	/// Обработчик запросов на вычисление хэша и подписи документа.
	/// </summary>
	public class SpecialSign01Processor : ProcessorBase<SpecialSign01Task>
	{
		private readonly ICertificateStore certificateStore;
		private readonly ICertificateVerifier certificateVerifier;

		public SpecialSign01Processor(IAuthorizerFactory authorizerFactory, ILocker locker, IWebsiteFilter requestFilter,
			ICertificateStore certificateStore, ICertificateVerifier certificateVerifier) 
			: base(authorizerFactory, locker, requestFilter)
		{
			this.certificateStore = certificateStore;
			this.certificateVerifier = certificateVerifier;
		}

		protected override ReportBase ProcessCore(SpecialSign01Task task)
		{
			// Empty data is rejected before any document is built or authorization takes place.
			task.DataToSign.AssertNotEmpty("Не заданы данные для подписи.");

			var document = new SpecialSign01Document(task);
			AuthorizationInfo info = Authorize(document);
			HashSignResult result = HashAndSign(document, info.Certificate);

			return new SpecialSign01Report(task.RequestId, result.Hash, result.Sign)
			{
				SignCertificateJson = certificateStore.ToJson(info.Certificate)
			};
		}

		private static CertificateVerifyFlags GetCertificateVerifyFlags(SpecialSign01Document document)
		{
			// Only a value equal to false drops the revocation and extension checks, and any other
			// value gets the full set. The validity period is ignored in both cases.
			return document.VerifyCertificate == false
				? CertificateVerifyFlags.IgnoreCertificatePeriod
				: CertificateVerifyFlags.IgnoreCertificatePeriod | CertificateVerifyFlags.UseRevocationList | CertificateVerifyFlags.VerifyCertificateExtensions;
		}

		private HashSignResult HashAndSign(SpecialSign01Document document, X509Certificate2 certificate)
		{
			certificateVerifier.Verify(certificate, GetCertificateVerifyFlags(document));
			// The key-usage check comes before hashing, so a certificate without digital-signature
			// usage never reaches CryptSign.
			if (certificate.HasDigitalSignatureKeyUsage() == false)
			{
				throw new InvalidOperationException("Сертификат не предназначен для подписи документов");
			}
			return CryptSign.HashAndSign(certificate, document.GetRawData());
		}
	}
}
